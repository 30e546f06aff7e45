/*
 * Maps the active scene back to a level id, builds a session uploader for each metrics API over
 * its own data subdirectory, and loads the title screen.
 */
using System.Collections;
using System.Collections.Generic;
using GameCommon;
using UnityEngine.SceneManagement;

public static class LevelUtils {

    private const string PERSONALITY_SESSIONS_SUB_DIRECTORY = "sessions_prs";
    private const string APTITUDE_SESSIONS_SUB_DIRECTORY = "sessions_apt";

    /// <summary>
    /// The level id whose scene is active, from the GlobalConsts tables; null outside a level.
    /// </summary>
    public static string GetCurrentLevelId() {
        string sceneName = SceneManager.GetActiveScene().name;

        // Personality ids are searched first, and the first scene name match wins.
        foreach (var table in new[] { GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE, GlobalConsts.APTITUDE_LEVEL_ID_TO_SCENE }) {
            foreach (KeyValuePair<string, string> entry in table) {
                if (entry.Value == sceneName) {
                    return entry.Key;
                }
            }
        }

        return null;
    }

    public static SessionUploader PersonalitySessionUploader() {
        // Differs from the aptitude uploader only in the API instance and the subdirectory name it
        // passes to DeviceUtils.GetDataDirectory.
        return new SessionUploader(SCAPI.personalityInstance, DeviceUtils.GetDataDirectory(PERSONALITY_SESSIONS_SUB_DIRECTORY),
                                   null, SCConnectivityChecker.instance.StartChecks);
    }

    public static SessionUploader AptitudeSessionUploader() {
        return new SessionUploader(SCAPI.aptitudeInstance, DeviceUtils.GetDataDirectory(APTITUDE_SESSIONS_SUB_DIRECTORY),
                                   null, SCConnectivityChecker.instance.StartChecks);
    }

    public static IEnumerator ReturnToTitleScreen() {
        // Yields the async load, so a caller's coroutine resumes once TitleScreen has loaded.
        yield return SceneManager.LoadSceneAsync("TitleScreen");
    }
}
