/// <summary>
/// The two kinds of level; each is served by its own metrics API.
/// </summary>
public enum LevelType {
    PERSONALITY,
    APTITUDE
}
