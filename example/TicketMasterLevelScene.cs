/// <summary>Builds the TicketMasterLevel scene as the Unity scene would be.</summary>
public static class TicketMasterLevelScene
{
    public static void Build()
    {
    }
}
