/*
 * Runs the title screen from the first fade-in through login to loading the first game scene.
 * Start sets up the animation component and both API clients, then launches TitleSequence.
 * TitleSequence plays the title audio, waits for Play in TitleScreenSequence, cross-fades to the
 * welcome audio, shows the welcome screen and runs LoginSequence. LoginSequence uploads any
 * locally saved sessions and takes credentials from a deep-link object, a saved login or the input
 * boxes. It checks them with both APIs at once and branches on the pair of returned codes. On
 * success it saves the login, then either shows terms, instructions and the honesty statement or
 * goes straight to the scene of the next or in-progress level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCommon;
using GameCommon.Dialogs;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Start fetches this component with GetComponent, and every animation step calls into it, so the
/// attribute keeps it on the same GameObject.
/// </summary>
[RequireComponent (typeof(ITitleLevelAnimations))]
public class TitleScreenController : MonoBehaviour
{
    /// <summary>
    /// Passed to AudioUtils.FadeAudioIn when TitleSequence begins; audioFadeOutSeconds goes to
    /// FadeAudioOut just before the scene change.
    /// </summary>
    [Header("Config")]
    public float audioFadeInSeconds;
    public float audioFadeOutSeconds;


    // inspector references
    [Header("Welcome screen")]
    public MessageDialog welcomeDialog;

    public Text welcomeText;

    [Header("Login references")]
    public MessageDialog loginErrorDialog;

    public YesNoDialog termsDialog;
    public YesNoDialog resumeDialog;

    public TitleScreenInputBox loginInputBox;
    public InputField pinInputBox;

    public Button loginSubmitButton;
    public Button loginReturnButton;

    [Header("Terms references")]
    public GameObject plaque;

    public Text termsText;
    public GameObject[] termsButtons;

    public MessageDialog instructionDialog;
    public MessageDialog honestyDialog;

    /// <summary>
    /// Its text fills termsText in Start and is also the body of the terms choice dialog, so it
    /// must be assigned whenever either of those is used.
    /// </summary>
    public TextAsset termsContent;

    [Header("Other References")]
    public ScreenFade screenFade;
    public GameObject loadingIndicator;

    /// <summary>
    /// Key looked up in each validation response by GetServerTime to get the session start time.
    /// </summary>
    private const string SESSION_START_TIME_KEY = "server_time";

    /// <summary>
    /// Compared against the pair of ValidateSession results in LoginSequence, where the order of
    /// the branches decides which combination of codes wins.
    /// </summary>
    private const int API_CODE_NO_USER_WITH_NAME = 1011;
    private const int API_CODE_OK = 1014;
    private const int API_CODE_OK_RESUME_SESSION = 1015;
    private const int API_CODE_ALREADY_COMPLETED = 1016;
    private const int API_CODE_UPDATE_REQUIRED = 1021;

    /// <summary>
    /// Seconds each CrossFadeLoops call takes to swap the ambient loop and the music after the
    /// menu.
    /// </summary>
    public float audioTransitionTime = 0.5f;

    [Header("Sounds")]
    [Range(0,1)]
    public float backgroundVolume;
    [Range(0,1)]
    public float titleScreenMusicVolume;
    [Range(0,1)]
    public float welcomeMusicVolume;
    public AudioClip rooftopSound;
    public AudioClip officeSound;

    public AudioClip titleBGM;
    public AudioClip welcomeBGM;
    public SimpleAudioManager audioManager;

    /// <summary>
    /// Every login step is sent to both clients, and both must return acceptable codes before a
    /// session is created.
    /// </summary>
    private GameMetricsApi.IAPI apiPrs;
    private GameMetricsApi.IAPI apiApt;

    // title screen state
    private bool playPressed;
    /// <summary>
    /// Set by CreditsPressed and cleared by TitleScreenSequence only after the credits animation
    /// ends, so a press made during the credits is dropped.
    /// </summary>
    private bool creditsPressed;
    private bool screenTapped;
    /// <summary>
    /// Becomes true only after the player accepts the terms; TitleSequence's outer loop checks it
    /// to decide whether to run the title-to-login cycle again.
    /// </summary>
    private bool termsAccepted;

    // audio state
    private SimpleAudioManager.Handle ambientSoundHandle;
    /// <summary>
    /// Both handles are replaced through the CrossFadeLoops callbacks, so later fades act on the
    /// sound that is actually playing.
    /// </summary>
    private SimpleAudioManager.Handle bgmSoundHandle;

    // deep link
    private LevelType levelOrderSelected;

    // object references
    private ITitleLevelAnimations levelAnimations;

    // login state
    private string inputPlayerKey;
    /// <summary>
    /// Seconds the success message stays up before the intro or scene change.
    /// </summary>
    public float loginResumePauseSeconds = 1.0f;
    /// <summary>
    /// Filled from a DeepLinkCredentials component found by object name, and cleared again when
    /// both APIs report an unknown user.
    /// </summary>
    private string deepLinkPlayerKey;
    private GameObject deepLinkObject;

    private DeepLinkCredentials deepLinkCredentials;

    // welcome state
    public float welcomeWait = 1.0f;

    /// <summary>
    /// Reads the welcome and terms text and fetches the animation component and both API clients
    /// before TitleSequence starts, since every later step uses them.
    /// </summary>
    public void Start()
    {
        levelAnimations = GetComponent<ITitleLevelAnimations>();

        if (termsText)
        {
            // termsContent is read without a check here, so it must be set whenever termsText is.
            termsText.text = termsContent.text;
        }

        if (welcomeText)
        {
            welcomeText.text = I18n._(GlobalConsts.WELCOME_MESSAGE_TEXT);
        }

        // Both clients are static members of SCAPI and are cached in fields for LoginSequence.
        apiPrs = SCAPI.personalityInstance;
        apiApt = SCAPI.aptitudeInstance;

        StartCoroutine(TitleSequence());
    }

    /// <summary>
    /// Starts the looping rooftop ambience and the title music, fades screen and audio in, then
    /// repeats the menu, welcome and login cycle. Each pass cross-fades to the office ambience and
    /// the welcome music after Play is pressed.
    /// </summary>
    private IEnumerator TitleSequence()
    {
        // play rooftop noise
        if (rooftopSound != null)
        {
            ambientSoundHandle = audioManager.PlayFancy(rooftopSound, loop:true, volume:backgroundVolume);
        }

        // main menu music
        if (titleBGM != null)
        {
            bgmSoundHandle = audioManager.PlayFancy(titleBGM, volume:titleScreenMusicVolume);
        }

        // Not awaited, so the audio fade-in runs alongside the screen fade that is awaited on the
        // next line.
        StartCoroutine(AudioUtils.FadeAudioIn(audioFadeInSeconds));

        yield return StartCoroutine(screenFade.FadeIn());

        // LoginSequence's own loop has no exit, so in the code here a pass ends only when it
        // raises an exception or its coroutine is stopped. Shown success paths load a new scene
        // instead of returning.
        while (!termsAccepted)
        {
            yield return StartCoroutine(TitleScreenSequence());

            if (officeSound != null)
            {
                // Not awaited: the cross-fade runs while the welcome screen plays, and the
                // callback stores the new loop's handle in ambientSoundHandle.
                StartCoroutine(AudioUtils.CrossFadeLoops(
                    ambientSoundHandle,
                    officeSound,
                    audioManager,
                    audioTransitionTime,
                    backgroundVolume,
                    (SimpleAudioManager.Handle newHandle) => { ambientSoundHandle = newHandle; }
                ));
            }

            if (welcomeBGM != null)
            {
                StartCoroutine(AudioUtils.CrossFadeLoops(
                    bgmSoundHandle,
                    welcomeBGM,
                    audioManager,
                    audioTransitionTime,
                    welcomeMusicVolume,
                    (SimpleAudioManager.Handle newHandle) => { bgmSoundHandle = newHandle; }
                ));
            }

            // The welcome screen is skipped when no welcome dialog is assigned.
            if (welcomeDialog)
            {
                yield return StartCoroutine(ShowWelcomeScreen());
            }

            // Display login on Title Screen
            loginInputBox.Reset(string.Empty, true);

            Exception exceptionThrown = null;
            // CoroutineUtils runs LoginSequence and hands any exception it raises to the callback;
            // exceptionThrown stays null otherwise.
            yield return CoroutineUtils.StartCoroutine(this, LoginSequence(), (Exception exception) =>
            {
                exceptionThrown = exception;
            });

            if (exceptionThrown != null)
            {
                string errorMessage;

                // The fixed code U001 is shown either way, and the support address is named only
                // when the session has one.
                if (string.IsNullOrEmpty(SessionInfo.instance.supportEmail))
                {
                    errorMessage = string.Format(
                        I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation."),
                        "U001"
                    );
                }
                else
                {
                    errorMessage = string.Format(
                        I18n._("msg", "An error has occurred (code {0}). Please contact support on {1}."),
                        "U001",
                        SessionInfo.instance.supportEmail
                    );
                }

                Debug.LogException(exceptionThrown);
                yield return StartCoroutine(ShowError(errorMessage));
                // After the player dismisses the error, a reload of the title screen is started
                // and the loop runs again.
                ReturnToTitleScreenPressed();
            }
        }
    }

    /// <summary>
    /// Any left click sets screenTapped. On desktop, while both login fields are empty, the
    /// username field is selected and activated again every frame, so focus keeps returning to it
    /// until something is typed.
    /// </summary>
    public void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            screenTapped = true;
        }

        // highlight login
        if (
            loginInputBox.usernameInputField.text == string.Empty &&
            loginInputBox.passwordInputField.text == string.Empty &&
            DeviceUtils.IsDesktopOS()
        )
        {
            loginInputBox.usernameInputField.Select();
            loginInputBox.usernameInputField.ActivateInputField();
        }
    }

    /// <summary>
    /// CreditsPressed and PlayPressed only set flags; TitleScreenSequence polls them.
    /// </summary>
    public void CreditsPressed()
    {
        creditsPressed = true;
    }

    public void PlayPressed()
    {
        playPressed = true;
    }

    public void QuitPressed()
    {
        Application.Quit();
    }

    /// <summary>
    /// Starts the title-screen reload as a coroutine on this object without waiting for it.
    /// </summary>
    public void ReturnToTitleScreenPressed()
    {
        StartCoroutine(LevelUtils.ReturnToTitleScreen());
    }

    public void TappedOnLogoText()
    {
        screenTapped = true;
    }

    /// <summary>
    /// Plays the intro, then checks the button flags once per fixed update until Play is pressed.
    /// Play is checked first, so if both flags are set in the same step, Play wins and the credits
    /// are skipped.
    /// </summary>
    public IEnumerator TitleScreenSequence()
    {
        yield return StartCoroutine(levelAnimations.TitleIntroAnimation());

        // handle menu here
        while (true)
        {
            if (playPressed)
            {
                // Cleared so that a later pass through this sequence waits for a new press.
                playPressed = false;
                break;
            }
            else if (creditsPressed)
            {
                // The credits animation is awaited, so Play pressed during the credits is acted on
                // at the next check.
                yield return StartCoroutine(levelAnimations.ShowCredits());
                creditsPressed = false;
            }

           yield return new WaitForFixedUpdate(); // so we don't hang the game
        }

        yield return StartCoroutine(levelAnimations.TitleScreenOutroAnimation());
    }

    /// <summary>
    /// Loops forever over one login attempt. It uploads pending sessions, picks credentials,
    /// validates both APIs together and shows a message for each failure. The loop then starts
    /// again, with typed input wanted unless a saved login or deep-link credentials remain.
    /// </summary>
    public IEnumerator LoginSequence()
    {
        // uploadSuccessful is compared with this true value, so the retry below repeats while an
        // upload has not succeeded.
        bool success = true;

        while (true)
        {
            // Upload saved sessions
            SessionUploader[] sessionUploaders = new SessionUploader[] {
                LevelUtils.PersonalitySessionUploader(),
                LevelUtils.AptitudeSessionUploader()
            };

            // Each uploader that holds saved sessions blocks login until its upload succeeds.
            // Input and buttons stay locked and the wait text is shown meanwhile.
            foreach (var sessionUploader in sessionUploaders)
            {
                if (sessionUploader.CountSavedSessions() > 0)
                {
                    loginInputBox.waitText.enabled = true;
                    loginInputBox.usernameInputField.interactable = false;
                    pinInputBox.interactable = false;
                    loginSubmitButton.interactable = false;

                    // The return button is locked and unlocked only on desktop, matching the check
                    // after the upload.
                    if (DeviceUtils.IsDesktopOS())
                    {
                        loginReturnButton.interactable = false;
                    }

                    bool shouldRetry;

                    // No attempt limit: each failure shows an error the player must dismiss, then
                    // the upload is tried again.
                    do
                    {
                        yield return StartCoroutine(sessionUploader.UploadSavedSessions());

                        if (sessionUploader.uploadSuccessful != success)
                        {
                            string message = null;

                            // A connectivity failure gets a plain message; any other failure shows
                            // the code formatted from the last failed response.
                            if (sessionUploader.uploadResult == SessionUploader.Result.ConnectivityError) {
                                message = I18n._("msg", "Please check your internet connection");
                            } else {
                                message = string.Format(
                                    I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation."),
                                    MetricsApiUtils.FormatErrorCode(sessionUploader.lastFailureResponse)
                                );
                            }

                            yield return StartCoroutine(ShowError(message));
                        }

                        shouldRetry = sessionUploader.uploadSuccessful != success;
                    } while (shouldRetry);

                    loginInputBox.waitText.enabled = false;
                    loginInputBox.usernameInputField.interactable = true;
                    pinInputBox.interactable = true;
                    loginSubmitButton.interactable = true;

                    if (DeviceUtils.IsDesktopOS())
                    {
                        loginReturnButton.interactable = true;
                    }
                }
            }

            // Check saved login
            SCSavedLogin savedLogin = SCSavedLogin.Load(DeviceUtils.GetDataDirectory());

            // get pin hash
            string pin = null;
            // A username from an earlier attempt is not taken for deep-link credentials below.
            inputPlayerKey = null;

            // Looked up by object name on every pass, and its DeepLinkCredentials component is
            // read without a null check.
            deepLinkObject = GameObject.Find("DeepLinkCredentials");

            if (deepLinkObject != null)
            {
                deepLinkCredentials = deepLinkObject.GetComponent<DeepLinkCredentials>();
                deepLinkPlayerKey = deepLinkCredentials.playerKey;

                // Deep-link credentials are used only when they carry a player key.
                if (!string.IsNullOrEmpty(deepLinkPlayerKey))
                {
                    if (savedLogin == null)
                    {
                        inputPlayerKey = deepLinkPlayerKey;
                        pin = deepLinkCredentials.passwordHash;
                    }
                    else if (savedLogin.playerKey != deepLinkPlayerKey)
                    {
                        // A deep link for a different player overrides the saved login, deleting
                        // it from disk so the resume dialog below is skipped.
                        inputPlayerKey = deepLinkPlayerKey;
                        pin = deepLinkCredentials.passwordHash;
                        SCSavedLogin.Delete(DeviceUtils.GetDataDirectory());
                        savedLogin = null;
                    }
                }
            }

            // Reached with a saved login only when there is no deep-link key or that key matches
            // the saved player.
            if (savedLogin != null)
            {
                bool resumeSave = false;

                yield return StartCoroutine(resumeDialog.DisplayChoice(
                    (bool answer) => { resumeSave = answer; },
                    String.Format(I18n._("msg", "You have a saved game with username \"{0}\".\nWould you like to resume this game, or discard it?"), savedLogin.playerKey),
                    I18n._("tsbtn", "Resume"),
                    I18n._("tsbtn", "Discard")
                ));

                if (resumeSave)
                {
                    inputPlayerKey = savedLogin.playerKey;
                    pin = savedLogin.pin;
                }
                else
                {
                    // Discarding deletes the saved login, so this pass falls through to fresh
                    // credentials.
                    SCSavedLogin.Delete(DeviceUtils.GetDataDirectory());
                    savedLogin = null;
                }
            }

            // Fresh login: either fill the locked fields from deep-link values, or wait for the
            // player to type a username.
            if (savedLogin == null)
            {
                pinInputBox.text = string.Empty;

                // The username field and the PIN box are locked so the deep-link credentials are
                // sent unchanged.
                if (!string.IsNullOrEmpty(inputPlayerKey))
                {
                    loginInputBox.usernameInputField.interactable = false;
                    loginInputBox.usernameInputField.text = inputPlayerKey;
                    pinInputBox.interactable = false;
                    pinInputBox.text = pin;
                }
                else
                {
                    loginInputBox.usernameInputField.interactable = true;
                    pinInputBox.interactable = true;

                    // Asks again until the username is non-empty after lowercasing and trimming;
                    // for example, "  Alice " becomes "alice", and "   " asks again.
                    do
                    {
                        yield return StartCoroutine(
                            loginInputBox.AwaitInput(
                                I18n._("lbl", "Enter your username"),
                                delegate(string input)
                                {
                                    inputPlayerKey = input.ToLower().Trim();
                                }
                            )
                        );
                    } while (inputPlayerKey.Length == 0);
                }

                // Read back from the box: the deep-link hash in the prefilled case, the typed PIN
                // otherwise.
                pin = pinInputBox.text;
            }

            // Cleared before validation so SessionFiller later fills it only from this attempt's
            // responses.
            SessionInfo.instance.Clear();

            loginInputBox.waitText.enabled = true;

            // prepare arguments for CreateSession
            string sessionKeyPrs, sessionKeyApt;
            // Session keys are reused only when resuming the saved login of the same player;
            // otherwise null, which is sent as an empty string below.
            if (savedLogin != null && savedLogin.playerKey == inputPlayerKey) {
                // use existing session key
                sessionKeyPrs = savedLogin.sessionKeyPrs;
                sessionKeyApt = savedLogin.sessionKeyApt;
            }
            else { // create new session key
                sessionKeyPrs = sessionKeyApt = null;
            }

            // UTC offset in hours, for example 5.5 for UTC+05:30, sent with the current locale as
            // session metadata to both APIs.
            double timezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).TotalHours;

            apiApt.AddSessionMeta(new Dictionary<string, string>
            {
                { "lang", I18n.currentLocale },
                { "tz", timezoneOffset.ToString() }
            });
            apiPrs.AddSessionMeta(new Dictionary<string, string>
            {
                { "lang", I18n.currentLocale },
                { "tz", timezoneOffset.ToString() }
            });

            // check session with server
            GameMetricsApi.INetworkResponse responsePrs = null, responseApt = null;
            // Both requests are sent before waiting; the loop below polls every 0.1 seconds until
            // both have finished.
            int[] requestOperationIdPrs = new int[] { apiPrs.GenerateRequestId(), 0 };
            int[] requestOperationIdApt = new int[] { apiApt.GenerateRequestId(), 0 };
            responsePrs = apiPrs.ValidateSession(inputPlayerKey, sessionKeyPrs != null ? sessionKeyPrs : "", pin, requestOperationIdPrs);
            responseApt = apiApt.ValidateSession(inputPlayerKey, sessionKeyApt != null ? sessionKeyApt : "", pin, requestOperationIdApt);

            // wait for server response
            while (!responsePrs.isFinished || !responseApt.isFinished) {
                yield return new WaitForSeconds(0.1f);
            }

            IDictionary dictResponsePrs = responsePrs.serverResponse;
            IDictionary dictResponseApt = responseApt.serverResponse;

            // The codes are nullable, and a response without one is handled by the second branch
            // below.
            int? apiCodePrs = MetricsApiUtils.GetApiCode(responsePrs);
            int? apiCodeApt = MetricsApiUtils.GetApiCode(responseApt);

		    // Used only by the success branch. By the time that branch is reached, the earlier
		    // branches have already taken every pair that is NO_USER on both sides, contains
		    // UPDATE_REQUIRED, or uses only ALREADY_COMPLETED and NO_USER.
		    var okApiCodes = new List<int>(){
                API_CODE_OK,
                API_CODE_OK_RESUME_SESSION,
                API_CODE_ALREADY_COMPLETED,
                API_CODE_NO_USER_WITH_NAME
            };

            // An HTTP status of zero or below from either API is treated as no network reply.
            // Connectivity checks start and a connection message is shown.
            if (responsePrs.httpStatusCode <= 0 || responseApt.httpStatusCode <= 0) {
                SCConnectivityChecker.instance.StartChecks();
                yield return StartCoroutine(ShowError(
                    I18n._("msg", "Please check your internet connection or try again later.")
                ));
            } else if (!apiCodePrs.HasValue || !apiCodeApt.HasValue) {
                SCConnectivityChecker.instance.StartChecks();
                string message = "Didn't get API code from both APIs";
                Debug.LogError(MetricsApiUtils.FormatLogError(
                    message,
                    new Dictionary<string, GameMetricsApi.INetworkResponse>() { { "Prs", responsePrs }, { "Apt", responseApt } }
                ));
                yield return StartCoroutine(ShowError(
                    string.Format(I18n._("msg", "There was an error verifying your login details (code {0}). Please contact the support email address provided in your invitation."),
                        MetricsApiUtils.FormatErrorCode(responsePrs, responseApt))
                ));
            } else if (apiCodePrs == API_CODE_NO_USER_WITH_NAME && apiCodePrs.HasValue && apiCodeApt == API_CODE_NO_USER_WITH_NAME && apiCodeApt.HasValue) {
                // Both APIs report no such user: the matching saved login and the deep-link
                // credentials are cleared, so the next pass asks for a typed username.
                if (savedLogin != null && savedLogin.playerKey == inputPlayerKey) {
                    GameCommon.SavedLogin.Delete(DeviceUtils.GetDataDirectory());
                    savedLogin = null;
                }

                if (deepLinkObject != null) {
                    deepLinkCredentials.playerKey = null;
                    deepLinkCredentials.passwordHash = null;
                    deepLinkObject = null;
                }

                yield return StartCoroutine(ShowError(I18n._("msg", "Username not recognized")));
                // Reset so that a stale key cannot carry into the next attempt.
                inputPlayerKey = null;
            } else if ((apiCodePrs == API_CODE_UPDATE_REQUIRED && apiCodePrs.HasValue) || (apiCodeApt == API_CODE_UPDATE_REQUIRED && apiCodeApt.HasValue)) {
                // Reached when either API requires an update. The download link is taken from the
                // personality response first, then from the aptitude one.
                string appDownloadUrl = null;

                if (dictResponsePrs.Contains("app_download_url")) {
                    appDownloadUrl = (string)((LitJson.JsonData)dictResponsePrs["app_download_url"]);
                } else if (dictResponseApt.Contains("app_download_url")) {
                    appDownloadUrl = (string)((LitJson.JsonData)dictResponseApt["app_download_url"]);
                }

                if (appDownloadUrl != null) {
                    string msg = (DeviceUtils.IsDesktopOS()) ?
                        I18n._("msg", "You are using an older version of the game and must update to the latest version. Press OK to be taken to our webpage where you can download the latest version.") :
                        I18n._("msg", "You are using an older version of the game and must update to the latest version. Press OK to be taken to the app store where you can download the latest version.");
                    yield return StartCoroutine(
                        ShowError(msg)
                    );
                    // Opened only after the player dismisses the message. Desktop builds then
                    // quit; on other platforms the loop goes on to another attempt.
                    Application.OpenURL(appDownloadUrl);
                    if (DeviceUtils.IsDesktopOS()) {
                        Application.Quit();
                    }
                } else {
                    yield return StartCoroutine(ShowError(
                        I18n._("msg", "You are using an older version of the game. Please download the latest version of the game from your device's app store.")
                    ));
                }
            } else if ((apiCodePrs == API_CODE_ALREADY_COMPLETED || apiCodePrs == API_CODE_NO_USER_WITH_NAME)
                && (apiCodeApt == API_CODE_ALREADY_COMPLETED || apiCodeApt == API_CODE_NO_USER_WITH_NAME)) {
                // Both codes here are ALREADY_COMPLETED or NO_USER, with at least one
                // ALREADY_COMPLETED, since both NO_USER was caught earlier.
                if (savedLogin != null && savedLogin.playerKey == inputPlayerKey) {
                    SCSavedLogin.Delete(DeviceUtils.GetDataDirectory());
                    savedLogin = null;
                }

                yield return StartCoroutine(ShowError(I18n._("msg", "You have already played this game!")));
            } else if ( okApiCodes.Contains(apiCodePrs.Value) && okApiCodes.Contains(apiCodeApt.Value) ) {
                // record session key
                if (dictResponsePrs.Contains("session_key")) {
                    // Reached with, for example, personality OK and aptitude NO_USER. Session keys
                    // from the responses replace the reused or null ones, and a missing key leaves
                    // the earlier value.
                    sessionKeyPrs = (string)((LitJson.JsonData)dictResponsePrs["session_key"]);
                }
                if (dictResponseApt.Contains("session_key")) {
                    sessionKeyApt = (string)((LitJson.JsonData)dictResponseApt["session_key"]);
                }
                // Null when the response has no server time. A time string that DateTime.Parse
                // cannot read throws, and the exception leaves LoginSequence.
                System.DateTime? prsStartTime = GetServerTime(dictResponsePrs);
                System.DateTime? aptStartTime = GetServerTime (dictResponseApt);

                // Only logged: with no server time, CreateSession receives null for the start
                // time.
                if (prsStartTime == null && aptStartTime == null) {
                    string message = "Couldn't verify server time, falling back to device time";
                    Debug.LogError(MetricsApiUtils.FormatLogError(
                        message,
                        new Dictionary<string, GameMetricsApi.INetworkResponse>() { { "Prs", responsePrs }, { "Apt", responseApt } }
                    ));
                }

                // The key is read back from each client after CreateSession, and that value is
                // what gets saved to disk and given to the error reporter.
                apiPrs.CreateSession(inputPlayerKey, sessionKeyPrs, pin, DeviceUtils.GetDeviceInfo("1.29.9"), prsStartTime);
                sessionKeyPrs = apiPrs.sessionKey;

                apiApt.CreateSession(inputPlayerKey, sessionKeyApt, pin, DeviceUtils.GetDeviceInfo("1.29.9"), aptStartTime);
                sessionKeyApt = apiApt.sessionKey;

                // fill session info
                SessionFiller.FillSessionInfo(responsePrs, responseApt, apiCodePrs.Value, apiCodeApt.Value, inputPlayerKey, sessionKeyPrs, sessionKeyApt);

                // Checked after SessionFiller runs. The fixed code L001 is shown, and the loop
                // starts another attempt.
                if (SessionInfo.instance.hasNoLevels) {
                    string message = "Server specified levels but none was valid";
                    Debug.LogError(MetricsApiUtils.FormatLogError(
                        message,
                        new Dictionary<string, GameMetricsApi.INetworkResponse>() { { "Prs", responsePrs }, { "Apt", responseApt } }
                    ));

                    string error;
                    if(string.IsNullOrEmpty(SessionInfo.instance.supportEmail))
                    {
                        error = string.Format(
                            I18n._("msg", "Error resuming game (code L{0}). Please contact the support email address provided in your invitation."),
                            "001"
                        );
                    }
                    else
                    {
                        error = string.Format(
                            I18n._("msg", "Error resuming game (code L{0}). Please contact support on {1}"),
                            "001",
                            SessionInfo.instance.supportEmail
                        );
                    }
                    yield return StartCoroutine(ShowError(error));
                } else {
                    // gamestart is logged only when neither API resumed a session.
                    if (apiCodePrs != API_CODE_OK_RESUME_SESSION && apiCodeApt != API_CODE_OK_RESUME_SESSION) {
                        SCAPI.LogBoth("gamestart");
                    }

                    // save to disk
                    SCSavedLogin.Save(DeviceUtils.GetDataDirectory(), inputPlayerKey, sessionKeyPrs, sessionKeyApt, pin);

                    // set session info for error reporter
                    SCErrorReporter.instance.SetSessionInfo(inputPlayerKey, sessionKeyPrs + "|" + sessionKeyApt);

                    // "Resuming" is shown when either API resumed, even if the other started
                    // fresh.
                    string startMessage = null;

                    if (apiCodePrs == API_CODE_OK_RESUME_SESSION || apiCodeApt == API_CODE_OK_RESUME_SESSION) {
                        startMessage = I18n._("msg", "Resuming game...");
                    } else {
                        startMessage = I18n._("msg", "Starting game...");
                    }

                    yield return StartCoroutine(loginInputBox.DisplaySuccess(startMessage, loginResumePauseSeconds));

                    // Only players who have not started the game see the terms, instructions and
                    // honesty statement.
                    if (!SessionInfo.instance.hasStartedGame) {
                        // first time logging in, run through instructions and honesty
                        yield return StartCoroutine(ShowIntroAndStartIfTermsAccepted());
                    } else {
                        // skip past instructions and honesty
                        yield return StartCoroutine(AttemptToGoToAppropriateScene());
                    }
                }
            } else {
                // Any other code combination, for example OK from one API and an unknown code from
                // the other.
                string message = "Error response from one or more APIs";
                Debug.LogError(MetricsApiUtils.FormatLogError(
                    message,
                    new Dictionary<string, GameMetricsApi.INetworkResponse>() { { "Prs", responsePrs }, { "Apt", responseApt } }
                ));
                yield return StartCoroutine(
                    ShowError(
                        string.Format(I18n._("msg", "There was an error verifying your username (Code {0}). \nPlease contact the support email address provided in your invitation."),
                            MetricsApiUtils.FormatErrorCode(responsePrs, responseApt)
                        )
                    )
                );
            }
        }
    }

    /// <summary>
    /// Plays the terms intro and asks for a choice. Accepting hides the plaque and terms buttons,
    /// then shows instructions, honesty statement and outro before the scene change. Declining
    /// deletes the saved login, fades out and reloads the title screen.
    /// </summary>
    private IEnumerator ShowIntroAndStartIfTermsAccepted()
    {
        // display "the challenge" plaque
        yield return StartCoroutine(levelAnimations.TermsAndConditionsIntroAnimation());

        bool? isAccept = null;
        yield return StartCoroutine(ShowTerms((bool choice) => { isAccept = choice; }));

        // Waits in case the choice callback has not run by the time ShowTerms finishes.
        while (isAccept == null)
        {
            yield return new WaitForFixedUpdate();
        }

        if (isAccept.Value)
        {
            // Read by TitleSequence's outer loop at its next check.
            termsAccepted = true;
            plaque.SetActive(false);

            foreach (GameObject button in termsButtons)
            {
                button.gameObject.SetActive(false);
            }

            yield return StartCoroutine(ShowInstructions());

            yield return StartCoroutine(ShowHonestyStatement());

            yield return StartCoroutine(ShowOutro());

            yield return StartCoroutine(AttemptToGoToAppropriateScene());
        }
        else
        {
            // Deleting the saved login makes the next visit ask for credentials again instead of
            // offering to resume.
            SCSavedLogin.Delete(DeviceUtils.GetDataDirectory());
            yield return StartCoroutine(screenFade.FadeOut());
            StartCoroutine(LevelUtils.ReturnToTitleScreen());
        }
    }

    /// <summary>
    /// Waits until the error dialog's coroutine finishes before the caller goes on.
    /// </summary>
    private IEnumerator ShowError(string errorMessage)
    {
        yield return StartCoroutine(loginErrorDialog.DisplayMessage(errorMessage));
    }

    private IEnumerator ShowHonestyStatement()
    {
        honestyDialog.gameObject.SetActive (true);
        yield return StartCoroutine (honestyDialog.DisplayMessage (I18n._("msg",
            GlobalConsts.HONESTY_STATEMENT_TEXT),
            I18n._("hsbtn", "Agree")
        ));
    }

    /// <summary>
    /// Sums per-level minutes plus 5 for the intro, rounds to a multiple of 5 and returns that
    /// value minus and plus 5. For example, a 10-minute personality level and a 600-second aptitude
    /// level give 10 + 11 + 5 = 26; 26 / 5 = 5.2 rounds to 5, so 25, and the range is [20, 30].
    /// </summary>
    private int[] EstimatePlayTime() {
        float mins = 0;

        foreach (var level in SessionInfo.instance.levels) {
            switch (level.type) {
                case LevelType.PERSONALITY:
                    mins += GlobalConsts.PERSONALITY_LEVEL_ESTIMATED_MINS[level.id];
                    break;
                case LevelType.APTITUDE:
                    // Aptitude levels use their time limit in minutes plus one; 600 seconds count
                    // as 11 minutes.
                    mins += ((level.totalSeconds / 60f) + 1); // +1 for time it takes to end game
                    break;
            }
        }

        mins += 5f; // 5 mins intro
        // Math.Round rounds halves to even by default: 12.5 minutes gives 2.5, which rounds to 2,
        // so the total is 10, not 15.
        int roundedMins = (int)(System.Math.Round(mins / 5f) * 5);

        // The floors keep the range at least [5, 10]; with no levels, the 5 intro minutes give
        // exactly that.
        return new int[] { Mathf.Max(roundedMins - 5, 5), Mathf.Max(roundedMins + 5, 10) };
    }

    /// <summary>
    /// Picks the desktop or other instruction text and its singular or plural form by level count.
    /// It formats in the count and the estimated minute range, waits for dismissal, and logs an
    /// event before and after.
    /// </summary>
    private IEnumerator ShowInstructions()
    {
        // log show instructions event
        SCAPI.LogBoth("show_instruction");

        int[] estimatedTimeRange = EstimatePlayTime();

        instructionDialog.gameObject.SetActive(true);
        if (DeviceUtils.IsDesktopOS())
        {
            string textToDisplay = I18n._n("msg", GlobalConsts.DESKTOP_INSTRUCTIONS_TEXT[0], GlobalConsts.DESKTOP_INSTRUCTIONS_TEXT[1], SessionInfo.instance.levels.Count);
            yield return StartCoroutine(
                instructionDialog.DisplayMessage(
                    string.Format(textToDisplay, SessionInfo.instance.levels.Count, estimatedTimeRange[0], estimatedTimeRange[1])
                )
            );
        }
        else
        {
            string textToDisplay = I18n._n("msg", GlobalConsts.INSTRUCTIONS_TEXT[0], GlobalConsts.INSTRUCTIONS_TEXT[1], SessionInfo.instance.levels.Count);
            yield return StartCoroutine(
                instructionDialog.DisplayMessage(
                    string.Format(textToDisplay, SessionInfo.instance.levels.Count, estimatedTimeRange[0], estimatedTimeRange[1])
                )
            );
        }

        // log dismiss instructions event
        SCAPI.LogBoth("dismiss_instruction");
    }

    /// <summary>
    /// The caller's callback goes straight to DisplayChoice, and the show and dismiss events are
    /// logged around the dialog.
    /// </summary>
    private IEnumerator ShowTerms(Action<bool> resultCallback)
    {
        // log show term and conditions event
        SCAPI.LogBoth("show_terms_and_conditions");

        termsDialog.gameObject.SetActive(true);

            yield return StartCoroutine(termsDialog.DisplayChoice(resultCallback, termsContent.text));

        // log dismiss terms and conditions event
        SCAPI.LogBoth("dismiss_terms_and_conditions");
    }

    /// <summary>
    /// Plays the welcome intro, pauses welcomeWait seconds, waits for the welcome dialog to be
    /// dismissed, then plays the outro.
    /// </summary>
    private IEnumerator ShowWelcomeScreen()
    {
        yield return StartCoroutine(levelAnimations.WelcomeScreenIntroAnimation());

        yield return new WaitForSeconds(welcomeWait);

        welcomeDialog.gameObject.SetActive(true);

        // Fills the first placeholder of the translated welcome text with a fixed string.
        yield return StartCoroutine(welcomeDialog.DisplayMessage(string.Format(I18n._("msg", GlobalConsts.WELCOME_MESSAGE_TEXT), "Contoso"), I18n._("btn", "OK")));

        yield return StartCoroutine(levelAnimations.WelcomeScreenOutroAnimation());
    }

    private IEnumerator ShowOutro()
    {
        yield return StartCoroutine(levelAnimations.OutroOutroAnimation());
    }

    /// <summary>
    /// Starts the audio fade-out without waiting, waits for the screen fade-out, shows the loading
    /// indicator and loads one scene in place of the current one.
    /// </summary>
    private IEnumerator AttemptToGoToAppropriateScene()
    {
        // Start fading out BGM
        StartCoroutine(AudioUtils.FadeAudioOut(audioFadeOutSeconds));

        // scene change!
        yield return StartCoroutine(screenFade.FadeOut());

        loadingIndicator.SetActive(true);

        // see if this player still has more unfinished levels
        string sceneName = null;

        // Priority: the summary scene when every level is done, then the level in progress, then
        // the next level.
        if (SessionInfo.instance.allLevelsCompleted)
        {
            sceneName = "GameSummary";
        }
        else if (SessionInfo.instance.levelInProgress != null)
        {
            SessionInfo.LevelInfo sessionInfoLevel = SessionInfo.instance.GetLevelInfo(SessionInfo.instance.levelInProgress.id);
            // The level type picks the personality or aptitude lookup, and the level id indexes
            // it.
            sceneName = (
                (sessionInfoLevel.type == LevelType.PERSONALITY) ?
                GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE : GlobalConsts.APTITUDE_LEVEL_ID_TO_SCENE
                )[sessionInfoLevel.id];
        }
        else
        {
            // Uses GetNextLevelId; the result is used without a null check.
            SessionInfo.LevelInfo sessionInfoLevel = SessionInfo.instance.GetLevelInfo(SessionInfo.instance.GetNextLevelId());

            if (sessionInfoLevel.type == LevelType.PERSONALITY)
            {
                sceneName = GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE[sessionInfoLevel.id];
            }
            else
            {
                sceneName = GlobalConsts.APTITUDE_LEVEL_ID_TO_SCENE[sessionInfoLevel.id];
            }
        }

        // asynchronously load the scene
        yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);
    }

    /// <summary>
    /// Returns the parsed server start time, or null when the key is missing or its value is null.
    /// </summary>
    private System.DateTime? GetServerTime(IDictionary dictResponse) {
        if (dictResponse.Contains(SESSION_START_TIME_KEY) && dictResponse[SESSION_START_TIME_KEY] != null) {
            string timeString = dictResponse[SESSION_START_TIME_KEY].ToString ();
            // DateTime.Parse uses the current culture and throws FormatException on text it cannot
            // read.
            return System.DateTime.Parse (timeString);
        }
        return null;
    }
}
