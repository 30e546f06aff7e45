/// <summary>Builds the StickyNotesLevel scene as the Unity scene would be.</summary>
public static class StickyNotesLevelScene
{
    public static void Build()
    {
    }
}
