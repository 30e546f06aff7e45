using GameMetricsApi;
using UnityEngine;

/// <summary>
/// The game's two metrics API instances, built on first use against serverUrl.
/// </summary>
public static class SCAPI {

    /// <summary>
    /// Metrics server base url; set it before the first use of an instance (or call Reset).
    /// </summary>
    public static string serverUrl = "https://metrics.studio.example";

    private static IAPI personality;
    private static IAPI aptitude;

    public static IAPI personalityInstance {
        get { return personality ?? (personality = new MetricsAPI(serverUrl, "prs", Application.version)); }
    }

    public static IAPI aptitudeInstance {
        get { return aptitude ?? (aptitude = new MetricsAPI(serverUrl, "apt", Application.version)); }
    }

    /// <summary>
    /// Logs the same event to both APIs.
    /// </summary>
    public static void LogBoth(string eventType, string level = null, int? value = null) {
        personalityInstance.Log(eventType, level, value);
        aptitudeInstance.Log(eventType, level, value);
    }

    /// <summary>
    /// Drops both instances, so the next use builds new ones (tests, server url changes).
    /// </summary>
    public static void Reset() {
        personality = null;
        aptitude = null;
    }
}
