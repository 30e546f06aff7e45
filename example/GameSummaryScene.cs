/// <summary>Builds the GameSummary scene as the Unity scene would be.</summary>
public static class GameSummaryScene
{
    public static void Build()
    {
    }
}
