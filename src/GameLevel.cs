/*
 * Base for level scenes. Start stores the current level id. DoLevelStart makes sure a metrics
 * session exists and then calls the subclass's LogLevelStart. DoLevelEnd records completion and
 * score, uploads the session and loads the LevelSummary scene. Subclasses supply the API, the
 * uploader and the log hooks, and an overriding Start must call base.Start so that levelId is set
 * before anything logs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameMetricsApi;
using GameCommon;
using GameCommon.Dialogs;
using UnityEngine;
using UnityEngine.SceneManagement;

// ReSharper disable once CheckNamespace

public abstract class GameLevel : MonoBehaviour {

    public MessageDialog LevelErrorDialog;

    protected string levelId;

    #region Unity Event Functions

    public virtual void Start() {
        levelId = LevelUtils.GetCurrentLevelId();
    }

    #endregion Unity Event Functions

    #region Coroutines and other private methods

    protected IEnumerator DoLevelStart() {
        IAPI api = GetApi();

        if (!api.gameStarted) {
            // Runs only when no game has started yet; the request's completion is then polled
            // every 0.1 seconds.
            INetworkResponse response = api.ValidateSession("hello", String.Empty, String.Empty);

            while (!response.isFinished) {
                yield return new WaitForSeconds(0.1f);
            }

            // If validation fails, no session is created and the level still continues to
            // LogLevelStart.
            if (response.ok) {
                api.CreateSession("hello", (string)response.serverResponse["session_key"],
                                  string.Empty, null, null);
            }
        }

        LogLevelStart();

        yield return null;
    }

    protected abstract IAPI GetApi();

    abstract protected SessionUploader GetSessionUploader();

    abstract protected void LogLevelStart();

    protected IEnumerator DoLevelEnd(GameObject loadingIndicator, List<SessionInfo.LevelScoreItem> levelScoreItems) {
        IAPI api = GetApi();

        loadingIndicator.SetActive(true);

        LogLevelEnd();

        SessionInfo.instance.RecordLevelCompleted(levelId);
        SessionInfo.instance.currentLevelScoreItems = levelScoreItems;

        int levelScore = 0;

        // Sums the item scores; FocusGroupLevelController's single item gives 1000.
        foreach (SessionInfo.LevelScoreItem item in levelScoreItems) {
            levelScore += item.score;
        }

        // The running game total persists in SessionInfo across levels.
        SessionInfo.instance.gameScore += levelScore;

        api.Log("level_score", levelId, levelScore);
        api.Log("game_score", levelId, SessionInfo.instance.gameScore);

        SessionUploader sessionUploader = GetSessionUploader();

        Exception exceptionThrown = null;

        // CoroutineUtils runs the upload and hands any exception to the callback, so the failure
        // can be handled below.
        yield return CoroutineUtils.StartCoroutine(this, sessionUploader.UploadSession(), exception => {
            exceptionThrown = exception;
        });

        if (exceptionThrown != null) {
            Debug.LogException(exceptionThrown);

            string errorMessage;
            if (String.IsNullOrEmpty(SessionInfo.instance.supportEmail)) {
                errorMessage = String.Format(I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation."), "U001");
            } else {
                errorMessage = String.Format(I18n._("msg", "An error has occurred (code {0}). Please contact support on {1}."), "U001", SessionInfo.instance.supportEmail);
            }
            // The error path returns to the title, and the level ends there.
            yield return StartCoroutine(DisplayErrorAndReturnToTitleScreen(errorMessage));
            yield break;
        }

        // Tells the summary scene whether the upload worked.
        SessionInfo.instance.lastSessionUploadSuccessful = sessionUploader.uploadSuccessful;

        // Yielding the async load resumes only after the LevelSummary scene has loaded.
        yield return (SceneManager.LoadSceneAsync("LevelSummary"));
    }

    protected abstract void LogLevelEnd();

    protected IEnumerator DisplayErrorAndReturnToTitleScreen(string errorMessage) {
        if (LevelErrorDialog != null) {
            yield return (StartCoroutine(LevelErrorDialog.DisplayMessage(errorMessage)));
        }

        yield return (StartCoroutine(LevelUtils.ReturnToTitleScreen()));
    }

    #endregion Coroutines and other private methods

}
