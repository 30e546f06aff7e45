using System.Collections.Generic;

/// <summary>
/// Level tables and the English source texts that the scripts pass through I18n.
/// </summary>
public static class GlobalConsts {

    public static readonly Dictionary<string, string> PERSONALITY_LEVEL_ID_TO_SCENE = new Dictionary<string, string> {
        { "focus_group", "FocusGroupLevel" },
        { "team_tablet", "TeamTabletLevel" },
        { "ticket_master", "TicketMasterLevel" }
    };

    public static readonly Dictionary<string, string> APTITUDE_LEVEL_ID_TO_SCENE = new Dictionary<string, string> {
        { "sticky_notes", "StickyNotesLevel" },
        { "analysis", "AnalysisLevel" }
    };

    /// <summary>
    /// Minutes a personality level usually takes, used for the play time estimate.
    /// </summary>
    public static readonly Dictionary<string, float> PERSONALITY_LEVEL_ESTIMATED_MINS = new Dictionary<string, float> {
        { "focus_group", 5f },
        { "team_tablet", 8f },
        { "ticket_master", 7f }
    };

    /// <summary>
    /// {0}: company name.
    /// </summary>
    public const string WELCOME_MESSAGE_TEXT =
        "Welcome to {0}! Today you will help our teams with a few tasks. Please log in to begin.";

    public const string HONESTY_STATEMENT_TEXT =
        "I agree to complete this game by myself, without help from anyone else, and to do my best in every task.";

    /// <summary>
    /// Singular and plural forms. {0}: number of levels, {1} and {2}: estimated minutes (low, high).
    /// </summary>
    public static readonly string[] INSTRUCTIONS_TEXT = {
        "You will play {0} level. It takes about {1} to {2} minutes.\nPlease find a quiet place and make sure your device is charged. Tap OK to continue.",
        "You will play {0} levels. They take about {1} to {2} minutes.\nPlease find a quiet place and make sure your device is charged. Tap OK to continue."
    };

    /// <summary>
    /// Desktop wording of INSTRUCTIONS_TEXT, with the same placeholders.
    /// </summary>
    public static readonly string[] DESKTOP_INSTRUCTIONS_TEXT = {
        "You will play {0} level. It takes about {1} to {2} minutes.\nPlease find a quiet place where you will not be interrupted. Click OK to continue.",
        "You will play {0} levels. They take about {1} to {2} minutes.\nPlease find a quiet place where you will not be interrupted. Click OK to continue."
    };

    /// <summary>
    /// {0}: company name.
    /// </summary>
    public const string ENDING_GAME_TEXT =
        "Thank you for your help today! Everyone at {0} appreciates your hard work.";
}
