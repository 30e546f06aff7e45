/// <summary>Builds the FocusGroupLevel scene as the Unity scene would be.</summary>
public static class FocusGroupLevelScene
{
    public static void Build()
    {
    }
}
