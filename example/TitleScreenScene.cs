/*
 * Builds the title screen in code. It first makes a canvas and a TitleScreen object carrying the
 * controller and animations components, then adds panels for the title menu, credits, welcome,
 * login and terms, plus standalone dialogs on the canvas. Buttons are wired straight to
 * controller, animations and login box methods. Each panel's CanvasGroup goes to the animations
 * component, while the dialogs, fields, clips and timings go to the controller. The
 * DeepLinkCredentials object is added last.
 */
using GameCommon.Dialogs;
using UnityEngine;
using UnityEngine.UI;
using static SceneBuilder;

/// <summary>The TitleScreen scene: menu, credits, welcome, login box, terms, dialogs.</summary>
public static class TitleScreenScene
{
    public static void Build()
    {
        GameObject canvas = MakeObject("Canvas");
        GameObject screen = new GameObject("TitleScreen");
        // The controller and animations are added before any button because MakeButton is handed
        // their methods as delegates, and those need the instances to exist.
        TitleScreenController controller = screen.AddComponent<TitleScreenController>();
        TitleLevelAnimations animations = screen.AddComponent<TitleLevelAnimations>();

        // Title menu and credits
        CanvasGroup titlePanel = MakePanel("TitlePanel", canvas, false);
        MakeText("Title", titlePanel.gameObject, Application.productName);
        MakeButton("Play", titlePanel.gameObject, "Play", controller.PlayPressed);
        MakeButton("Credits", titlePanel.gameObject, "Credits", controller.CreditsPressed);
        MakeButton("Quit", titlePanel.gameObject, "Quit", controller.QuitPressed);

        CanvasGroup creditsPanel = MakePanel("CreditsPanel", canvas, false);
        MakeText("CreditsText", creditsPanel.gameObject, "Credits\nDesign, code, art and sound: the studio team.");
        MakeButton("Close", creditsPanel.gameObject, "Close", animations.CloseCredits);

        // Welcome: its dialog's message Text is the welcome text
        CanvasGroup welcomePanel = MakePanel("WelcomePanel", canvas, false);
        MessageDialog welcomeDialog = MakeMessageDialog("WelcomeDialog", welcomePanel.gameObject);

        // Login box; its password field is the pin box
        CanvasGroup loginPanel = MakePanel("LoginPanel", canvas, false);
        TitleScreenInputBox loginBox = MakeObject("LoginBox", loginPanel.gameObject).AddComponent<TitleScreenInputBox>();
        loginBox.promptText = MakeText("Prompt", loginBox.gameObject);
        loginBox.usernameInputField = MakeInputField("Username", loginBox.gameObject);
        // The pin field is stored as the box's passwordInputField, and the controller later gets
        // this same field as pinInputBox.
        loginBox.passwordInputField = MakeInputField("Pin", loginBox.gameObject);
        loginBox.waitText = MakeText("Wait", loginBox.gameObject, "Please wait...");
        loginBox.successText = MakeText("Success", loginBox.gameObject);
        // The wait and success texts start hidden, so the box first shows only its prompt, fields
        // and buttons.
        loginBox.waitText.enabled = false;
        loginBox.successText.enabled = false;
        Button submit = MakeButton("Submit", loginBox.gameObject, "Submit", loginBox.Submit);
        Button back = MakeButton("Return", loginBox.gameObject, "Return", controller.ReturnToTitleScreenPressed);

        // Terms plaque: the terms dialog's message Text shows the terms
        CanvasGroup termsPanel = MakePanel("TermsPlaque", canvas, false);
        MakeText("Heading", termsPanel.gameObject, "The Challenge");
        // The terms dialog starts with an empty message; the controller receives its messageText
        // as termsText and the loaded "Terms" text asset as termsContent.
        YesNoDialog termsDialog = MakeYesNoDialog("TermsDialog", termsPanel.gameObject, "", "Accept", "Decline");

        // These dialogs sit directly on the canvas, outside every panel, so fading a panel's
        // CanvasGroup alpha leaves them unaffected.
        YesNoDialog resumeDialog = MakeYesNoDialog("ResumeDialog", canvas, "", "Resume", "Discard");
        MessageDialog instructionDialog = MakeMessageDialog("InstructionDialog", canvas);
        MessageDialog honestyDialog = MakeMessageDialog("HonestyDialog", canvas, "", "Agree", "Agree");
        MessageDialog errorDialog = MakeMessageDialog("ErrorDialog", canvas);
        GameObject loadingIndicator = MakeLoadingIndicator(canvas);

        // All five panels' CanvasGroups go to the animations component, while the controller gets
        // the terms panel only as the plaque GameObject.
        animations.titlePanel = titlePanel;
        animations.creditsPanel = creditsPanel;
        animations.welcomePanel = welcomePanel;
        animations.loginPanel = loginPanel;
        animations.termsPanel = termsPanel;
        animations.fadeSeconds = 0.5f;

        controller.audioFadeInSeconds = 1f;
        controller.audioFadeOutSeconds = 1f;
        controller.welcomeDialog = welcomeDialog;
        // This relies on the dialog's first child carrying the message Text; if it does not,
        // GetComponent gives no Text and welcomeText stays unset.
        controller.welcomeText = welcomeDialog.transform.GetChild(0).GetComponent<Text>();
        controller.loginErrorDialog = errorDialog;
        controller.termsDialog = termsDialog;
        controller.resumeDialog = resumeDialog;
        controller.loginInputBox = loginBox;
        controller.pinInputBox = loginBox.passwordInputField;
        controller.loginSubmitButton = submit;
        controller.loginReturnButton = back;
        controller.plaque = termsPanel.gameObject;
        controller.termsText = termsDialog.messageText;
        // termsButtons holds the GameObjects of both terms buttons, yes first and then no.
        controller.termsButtons = new[] { termsDialog.yesButton.gameObject, termsDialog.noButton.gameObject };
        controller.instructionDialog = instructionDialog;
        controller.honestyDialog = honestyDialog;
        controller.termsContent = LoadTextAsset("Terms");
        controller.screenFade = MakeScreenFade(canvas);
        controller.loadingIndicator = loadingIndicator;
        controller.audioTransitionTime = 0.5f;
        controller.backgroundVolume = 0.5f;
        controller.titleScreenMusicVolume = 0.8f;
        controller.welcomeMusicVolume = 0.6f;
        controller.rooftopSound = MakeClip("rooftop");
        controller.officeSound = MakeClip("office");
        controller.titleBGM = MakeClip("title_bgm");
        controller.welcomeBGM = MakeClip("welcome_bgm");
        controller.audioManager = MakeAudioManager();
        controller.loginResumePauseSeconds = 1f;
        controller.welcomeWait = 1f;

        // The object keeps the name "DeepLinkCredentials", which the title screen uses to find it;
        // its Awake reads the player key and hash from the launch URL's query.
        new GameObject("DeepLinkCredentials").AddComponent<DeepLinkCredentials>();
    }
}
