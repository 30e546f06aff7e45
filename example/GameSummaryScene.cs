using GameCommon.Dialogs;
using UnityEngine;
using static SceneBuilder;

/// <summary>
/// The GameSummary scene: saving indicator and upload message, then (slid into view once saved) the
/// thank-you screen, the results with the score and the two end messages, Continue, and the survey dialog.
/// </summary>
public static class GameSummaryScene
{
    public static void Build()
    {
        GameObject canvas = MakeObject("Canvas");
        GameObject summary = new GameObject("GameSummary");
        GameSummaryAnimations animations = summary.AddComponent<GameSummaryAnimations>();
        GameSummaryController controller = summary.AddComponent<GameSummaryController>();

        // Everything below sceneElements starts out of view; the controller moves it to y = 0 once saved.
        GameObject sceneElements = MakeObject("SceneElements", canvas);
        sceneElements.transform.localPosition = new Vector3(0f, 1200f, 0f);

        GameObject thankYouScreen = MakeObject("ThankYouScreen", sceneElements, false);
        CanvasGroup thankYouPanel = MakePanel("ThankYouPanel", thankYouScreen, false);
        MessageDialog thankYouDialog = MakeMessageDialog("ThankYouDialog", thankYouPanel.gameObject, "", "OK", "Continue");

        CanvasGroup resultsPanel = MakePanel("ResultsPanel", sceneElements, false);
        GameObject scoreObjects = MakeObject("ScoreObjects", resultsPanel.gameObject, false);
        MakeText("ScoreHeading", scoreObjects, "Your score");
        controller.scoreText = MakeText("Score", scoreObjects);
        controller.resultsSavedText = MakeText("ResultsSaved", resultsPanel.gameObject, "Your results have been saved.").gameObject;
        controller.thankYouForPlayingText = MakeText("ThankYouForPlaying", resultsPanel.gameObject, "Thank you for playing!").gameObject;
        controller.resultsSavedText.SetActive(false);
        controller.thankYouForPlayingText.SetActive(false);
        controller.continueButton = MakeButton("Continue", resultsPanel.gameObject, "Continue", controller.ContinueButton).gameObject;
        controller.continueButton.SetActive(false);

        // Survey dialog, faded in through its CanvasGroup
        CanvasGroup survey = MakePanel("SurveyDialog", canvas, false);
        MakeText("Message", survey.gameObject, "Please tell us what you thought of the game in a short survey.");
        MakeButton("Survey", survey.gameObject, "Go to the survey", controller.SurveyContinueButton);

        // Drawn above the black cover: the saving indicator, the upload message and the loading indicator
        controller.screenFade = MakeScreenFade(canvas);
        GameObject saving = MakeObject("SavingIndicator", canvas, false);
        MakeText("Text", saving, "Saving your results...");

        animations.thankYouPanel = thankYouPanel;
        animations.resultsPanel = resultsPanel;
        animations.fadeSeconds = 0.5f;

        controller.messageDialog = MakeMessageDialog("MessageDialog", canvas, "", "Retry", "Try again");
        controller.sceneElements = sceneElements;
        controller.savingIndicator = saving;
        controller.scoreObjects = scoreObjects;
        controller.SurveyDialog = survey.gameObject;
        controller.thankYouDialog = thankYouDialog;
        controller.loadingIndicator = MakeLoadingIndicator(canvas);
        controller.thankYouScreen = thankYouScreen;
        controller.receptionWaitTime = 2f;
        controller.backgroundVolume = 0.5f;
        controller.officeSound = MakeClip("office");
        controller.rooftopSound = MakeClip("rooftop");
        controller.surveyDialogFadeTime = 1f;
        controller.endMessageReadTime = 2.5f;
        controller.endMessageFadeTime = 2f;
        controller.audioManager = MakeAudioManager();
        controller.bgmSound = MakeClip("summary_bgm");
    }
}
