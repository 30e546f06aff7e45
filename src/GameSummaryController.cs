/*
 * Runs the end-of-game summary scene. It uploads each pending session (personality and/or
 * aptitude) and, until that succeeds, keeps showing an error dialog and retrying the saved
 * sessions. After that it deletes the saved login and the aptitude image directory. It then plays
 * the thank-you animations through IGameSummaryAnimations, shows the total score, rotates two
 * messages, waits for Continue, optionally shows the survey dialog, fades out and loads
 * TitleScreen. The button callbacks only set flags that Sequence polls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameMetricsApi;
using GameCommon;
using GameCommon.Dialogs;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace

[RequireComponent(typeof(IGameSummaryAnimations))]
public class GameSummaryController : MonoBehaviour {

    [Header("Object References")]
    public ScreenFade screenFade;
    public MessageDialog messageDialog;
    public GameObject sceneElements;
    public Text scoreText;
    public GameObject savingIndicator;
    public GameObject scoreObjects;
    public GameObject continueButton;
    public GameObject SurveyDialog;
    public MessageDialog thankYouDialog;
    public GameObject loadingIndicator;
    public GameObject resultsSavedText;
    public GameObject thankYouForPlayingText;
    public GameObject thankYouScreen;
    public float receptionWaitTime;

    [Header("Sounds")]
    [Range(0.0f, 1.0f)] public float backgroundVolume;
    public AudioClip officeSound;
    public AudioClip rooftopSound;

    [Header("Settings")]
    public float surveyDialogFadeTime = 1.0f;
    public float endMessageReadTime = 2.5f;
    public float endMessageFadeTime = 2.0f;

    public SimpleAudioManager audioManager;
    public AudioClip bgmSound;

    IAPI apiPrs;
    IAPI apiApt;

    bool doSurvey;
    bool continueButtonPressed;
    bool surveyContinueButtonPressed;

    SimpleAudioManager.Handle bgSoundHandle;

    IGameSummaryAnimations levelAnimator;

    #region Unity Event Functions

    public void Start() {
        levelAnimator = GetComponent<IGameSummaryAnimations>();

        apiPrs = SCAPI.personalityInstance;
        apiApt = SCAPI.aptitudeInstance;

        // When neither API has a started game, empty sessions are created for both so that later
        // logging has a session.
        if (!apiPrs.gameStarted && !apiApt.gameStarted) {
            apiPrs.CreateSession(String.Empty, String.Empty, String.Empty);
            apiApt.CreateSession(String.Empty, String.Empty, String.Empty);
        }

        StartCoroutine(Sequence());
    }

    #endregion Unity Event Functions

    #region Public Functions

    public void ContinueButton() {
        // Logs to both the personality and the aptitude API.
        SCAPI.LogBoth("continue_pressed");
        continueButtonPressed = true;
    }

    /// <summary>
    /// Opens the survey only when Sequence has decided to show it, but always releases the survey
    /// wait.
    /// </summary>
    public void SurveyContinueButton() {
        if (doSurvey) {
            Application.OpenURL(SessionInfo.instance.surveyUrl);
        }

        surveyContinueButtonPressed = true;
    }

    #endregion Public Functions

    #region Sequences and other private methods

    IEnumerator Sequence() {
        // uploadSuccessful is compared against this value.
        const bool success = true;

        yield return new WaitForSeconds(0.2f);

        savingIndicator.SetActive(true);

        apiPrs.Log("gameend");

        List<SessionUploader> sessionUploaders = new List<SessionUploader>();

        if (SessionInfo.instance.hasPersonalityLevels) {
            sessionUploaders.Add(LevelUtils.PersonalitySessionUploader());
        }

        if (SessionInfo.instance.hasAptitudeLevels) {
            sessionUploaders.Add(LevelUtils.AptitudeSessionUploader());
        }

        foreach (SessionUploader sessionUploader in sessionUploaders) {
            yield return StartCoroutine(sessionUploader.UploadSession());

            // The loop has no retry limit: each failure shows a dialog, waits for it to be
            // dismissed, and retries with UploadSavedSessions.
            while (sessionUploader.uploadSuccessful != success) {
                string message = null;

                // Connectivity errors get a generic message; any other result shows a formatted
                // code built from the last failure response.
                switch (sessionUploader.uploadResult) {
                    case SessionUploader.Result.ConnectivityError:
                        message = I18n._("msg", "There was a problem sending your results. Please check your internet connection.");
                        break;

                    default:
                        if (!string.IsNullOrEmpty(SessionInfo.instance.supportEmail)) {
                            message = string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact support on {1}."),
                                                    MetricsApiUtils.FormatErrorCode(sessionUploader.lastFailureResponse), SessionInfo.instance.supportEmail);
                        } else {
                            message = string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation."), MetricsApiUtils.FormatErrorCode(sessionUploader.lastFailureResponse));
                        }

                        break;
                }

                yield return StartCoroutine(messageDialog.DisplayMessage(message));

                yield return StartCoroutine(sessionUploader.UploadSavedSessions());
            }

            // Reached only after every required uploader has succeeded.
            SessionInfo.instance.lastSessionUploadSuccessful = true;
        }

        // Successfully saved, delete saved login and sessions
        SavedLogin.Delete(DeviceUtils.GetDataDirectory());

        // Delete aptitude images
        System.IO.Directory.Delete(DeviceUtils.GetDataDirectory("aptitude_images"), true);

        // Local data is deleted before this point, so the summary runs only after all results are
        // saved.
        savingIndicator.SetActive(false);

        // Sets y to 0 and keeps the current x and z.
        sceneElements.transform.localPosition =  new Vector3 (sceneElements.transform.localPosition.x, 0.0f, sceneElements.transform.localPosition.z);

        bgSoundHandle = audioManager.PlayFancy(officeSound, backgroundVolume, true);
        if (bgmSound != null) {
            audioManager.Play(bgmSound);
        }

        StartCoroutine(AudioUtils.FadeAudioIn(1f));

        thankYouScreen.SetActive (true);

        yield return (StartCoroutine(screenFade.FadeIn()));

        yield return (StartCoroutine(levelAnimator.ThankYouIntroAnimation()));

        // The ending text's {0} receives a fixed organisation name.
        yield return (StartCoroutine(thankYouDialog.DisplayMessage(string.Format(I18n._("msg", GlobalConsts.ENDING_GAME_TEXT), "Northgate Lending"))));

        // The callback stores the new loop's handle, so bgSoundHandle keeps pointing at the sound
        // that is playing.
        StartCoroutine(AudioUtils.CrossFadeLoops(bgSoundHandle, rooftopSound, audioManager, receptionWaitTime, backgroundVolume, newBgHandle => bgSoundHandle = newBgHandle));

        yield return (StartCoroutine(levelAnimator.ThankYouOutroAnimation()));

        scoreText.text = string.Format("{0}", SessionInfo.instance.gameScore);
        scoreObjects.SetActive(true);

        yield return (StartCoroutine(levelAnimator.ResultsIntroAnimation()));

        // Not awaited; it loops forever and stops only when this component is destroyed along with
        // the scene.
        StartCoroutine(RotateMessages());

        continueButtonPressed = false;
        continueButton.SetActive(true);

        while (!continueButtonPressed) {
            yield return new WaitForFixedUpdate();
        }

        yield return (StartCoroutine(levelAnimator.ResultsOutroAnimation()));

        // The survey step runs only when a survey URL is set; SurveyContinueButton also depends on
        // this flag.
        doSurvey = !String.IsNullOrEmpty(SessionInfo.instance.surveyUrl);

        if (doSurvey) {
            // Fade in the dialog
            SurveyDialog.SetActive (true);
            // Starts transparent so the fade below begins from nothing.
            SurveyDialog.GetComponent <CanvasGroup> ().alpha = 0.0f;

            foreach (float t in LerpUtils.LerpOverTime(surveyDialogFadeTime)) {
                SurveyDialog.GetComponent <CanvasGroup> ().alpha = Mathf.Lerp (0.0f, 1.0f, t);
                yield return new WaitForFixedUpdate();
            }

            surveyContinueButtonPressed = false;

            while (!surveyContinueButtonPressed) {
                yield return new WaitForFixedUpdate();
            }

            // Fade out the dialog
            foreach (float t in LerpUtils.LerpOverTime(surveyDialogFadeTime)) {
                SurveyDialog.GetComponent <CanvasGroup> ().alpha = Mathf.Lerp (1.0f, 0.0f, t);
                yield return new WaitForFixedUpdate();
            }
        }

        StartCoroutine(AudioUtils.FadeAudioOut(1f));

        yield return (StartCoroutine(screenFade.FadeOut()));

        loadingIndicator.SetActive(true);
        yield return (SceneManager.LoadSceneAsync("TitleScreen"));
    }

    /// <summary>
    /// Cross-fades two texts indefinitely. "Results saved" starts opaque and "thank you"
    /// transparent. After each endMessageReadTime pause they swap over endMessageFadeTime, so a
    /// full cycle takes twice the sum of the two times.
    /// </summary>
    public IEnumerator RotateMessages() {
        var resultsSavedComp = resultsSavedText.GetComponent<Text>();
        var thankYouComp = thankYouForPlayingText.GetComponent<Text>();

        resultsSavedText.SetActive (true);
        thankYouForPlayingText.SetActive (true);

        resultsSavedComp.color = new Vector4 (1.0f, 1.0f, 1.0f, 1.0f);
        thankYouComp.color = new Vector4 (1.0f, 1.0f, 1.0f, 0.0f);

        while (true) {
            yield return new WaitForSeconds (endMessageReadTime);

            foreach (float t in LerpUtils.LerpOverTime(endMessageFadeTime)) {
                resultsSavedComp.color = new Vector4 (1.0f, 1.0f, 1.0f, Mathf.Lerp(1.0f, 0.0f, t));
                thankYouComp.color = new Vector4 (1.0f, 1.0f, 1.0f, Mathf.Lerp(0.0f, 1.0f, t));
                yield return new WaitForFixedUpdate();
            }

            yield return new WaitForSeconds (endMessageReadTime);

            foreach (float t in LerpUtils.LerpOverTime(endMessageFadeTime)) {
                resultsSavedComp.color = new Vector4 (1.0f, 1.0f, 1.0f, Mathf.Lerp(0.0f, 1.0f, t));
                thankYouComp.color = new Vector4 (1.0f, 1.0f, 1.0f, Mathf.Lerp(1.0f, 0.0f, t));
                yield return new WaitForFixedUpdate();
            }
        }
    }

    #endregion Sequences and other private methods
}
