/*
 * Registers the build method for every scene the scripts can load with EngineHost, keyed by scene
 * name.
 */
using UnityEngine;

/// <summary>The scene loaders the host registers: one per scene the scripts load, by scene name.</summary>
public static class Scenes
{
    /// <summary>
    /// Nine scenes are registered. Each name string has to match the name that scene is loaded by,
    /// or that load finds no builder here.
    /// </summary>
    public static void RegisterAll()
    {
        EngineHost.RegisterScene("TitleScreen", TitleScreenScene.Build);
        EngineHost.RegisterScene("FocusGroupLevel", FocusGroupLevelScene.Build);
        EngineHost.RegisterScene("TeamTabletLevel", TeamTabletLevelScene.Build);
        EngineHost.RegisterScene("TicketMasterLevel", TicketMasterLevelScene.Build);
        EngineHost.RegisterScene("StickyNotesLevel", StickyNotesLevelScene.Build);
        EngineHost.RegisterScene("AnalysisLevel", AnalysisLevelScene.Build);
        EngineHost.RegisterScene("LevelSummary", LevelSummaryScene.Build);
        EngineHost.RegisterScene("GameSummary", GameSummaryScene.Build);
        EngineHost.RegisterScene("Dialogs", DialogsScene.Build);
    }
}
