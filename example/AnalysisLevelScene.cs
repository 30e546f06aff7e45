/// <summary>Builds the AnalysisLevel scene as the Unity scene would be.</summary>
public static class AnalysisLevelScene
{
    public static void Build()
    {
    }
}
