/// <summary>Builds the TeamTabletLevel scene as the Unity scene would be.</summary>
public static class TeamTabletLevelScene
{
    public static void Build()
    {
    }
}
