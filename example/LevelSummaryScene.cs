/*
 * Builds the LevelSummary scene: a heading, the level's score items, the game score, an
 * upload-failed note and a Continue button, all placed directly on the canvas. The note and
 * Continue start hidden, and Continue calls the controller's ContinueButton. A screen fade and a
 * loading indicator are made last.
 */
using UnityEngine;
using static SceneBuilder;

/// <summary>
/// The LevelSummary scene: the level's score items, the game score, the note shown when the upload
/// failed, and Continue.
/// </summary>
public static class LevelSummaryScene
{
    public static void Build()
    {
        GameObject canvas = MakeObject("Canvas");
        LevelSummaryController controller = new GameObject("LevelSummary").AddComponent<LevelSummaryController>();

        MakeText("Heading", canvas, "Level summary");
        controller.scoreItemsText = MakeText("ScoreItems", canvas);
        MakeText("GameScoreHeading", canvas, "Game score");
        controller.gameScoreText = MakeText("GameScore", canvas);
        controller.uploadFailedText = MakeText("UploadFailed", canvas,
            "Your results could not be sent. They are kept on this device and will be sent later.").gameObject;
        // The note starts hidden at build time.
        controller.uploadFailedText.SetActive(false);
        controller.continueButton = MakeButton("Continue", canvas, "Continue", controller.ContinueButton).gameObject;
        // Continue also starts hidden at build time.
        controller.continueButton.SetActive(false);

        controller.screenFade = MakeScreenFade(canvas);
        controller.loadingIndicator = MakeLoadingIndicator(canvas);
    }
}
