/*
 * Builds the AnalysisLevel scene in code and wires every object into one AnalysisLevelController.
 * The question, timer and answer controls are children of the question panel. The answer Modal's
 * four option buttons are also handed to the controller as its answerButtons. Background and chart
 * become the dimmed instructionsBackground and the panel becomes instructionsGui. The two practice
 * questions get negative ids and their own explanation boxes. Help runs a coroutine on the
 * controller that wraps the platform's instructions in OnHelpStarted and OnHelpFinished.
 */
using System.Collections;
using System.Collections.Generic;
using GameCommon;
using GameCommon.Aptitude;
using UnityEngine;
using UnityEngine.UI;
using static SceneBuilder;

/// <summary>
/// The AnalysisLevel scene: a chart, a question about it, an answer menu with Confirm, timer and
/// question number, download progress, instructions, two practice questions, dialogs.
/// </summary>
public static class AnalysisLevelScene
{
    public static void Build()
    {
        GameObject canvas = MakeObject("Canvas");
        // The controller sits on its own GameObject outside the canvas; the assignments below are
        // how it reaches the scene objects.
        AnalysisLevelController controller = new GameObject("AnalysisLevel").AddComponent<AnalysisLevelController>();

        Image background = MakeImage("Background", canvas);
        controller.chartImage = MakeImage("Chart", canvas);
        Image panel = MakeImage("QuestionPanel", canvas);
        // The panel's GameObject is the parent for the question number, question, timer and answer
        // controls created next.
        GameObject gui = panel.gameObject;
        controller.itemNumberText = MakeText("QuestionNumber", gui);
        controller.itemNumberProgress = MakeProgress("QuestionProgress", gui);
        controller.questionText = MakeText("Question", gui);
        controller.timerText = MakeText("Timer", gui);
        // The throb starts disabled and pulses the timer text's alpha down to 0.2. Program.Look
        // skips graphics carrying UIAlphaThrob, so this pulse does not stop Settle from going
        // quiet.
        controller.timerAnim = controller.timerText.gameObject.AddComponent<UIAlphaThrob>();
        controller.timerAnim.frequency = 2f;
        controller.timerAnim.minAlpha = 0.2f;
        controller.timerAnim.enabled = false;
        controller.timerProgress = MakeProgress("TimerBar", gui);

        // Answer menu: the trigger opens the option window; Confirm commits the chosen option
        Modal modal = MakeObject("AnswerModal", gui).AddComponent<Modal>();
        modal.triggerButton = MakeButton("Answer", modal.gameObject, "Choose an answer", modal.ToggleModalWindow);
        modal.triggerLabel = modal.triggerButton.GetComponentInChildren<Text>();
        // Passing false makes the option window start hidden until the trigger toggles it.
        modal.modalWindow = MakeObject("AnswerMenu", modal.gameObject, false);
        modal.options = new Button[4];
        controller.answerButtons = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            // The copy is needed because the lambda captures a variable and the for loop's i is
            // shared by every iteration. Without it, every option would call SelectOption(4) once
            // the loop ends.
            int index = i;
            modal.options[i] = MakeButton("Option" + (i + 1), modal.modalWindow, "", () => modal.SelectOption(index));
            // The controller's answerButtons are the very GameObjects the Modal holds as options,
            // so both refer to the same four buttons.
            controller.answerButtons[i] = modal.options[i].gameObject;
        }
        controller.answerModal = modal;
        // Confirm and Help get no callback here. Help's listener is added on the next line;
        // Confirm gets none in this builder.
        controller.confirmButton = MakeButton("Confirm", gui, "Confirm");
        controller.helpButton = MakeButton("Help", gui, "Help");
        // ShowHelp runs as a coroutine on the controller, so it lives on the controller's
        // MonoBehaviour.
        controller.helpButton.onClick.AddListener(() => controller.StartCoroutine(ShowHelp(controller)));

        controller.imageDownloadProgress = MakeProgress("DownloadProgress", canvas);
        // The label is a child of the progress bar, so hiding the bar on the next line hides the
        // label too.
        MakeText("Text", controller.imageDownloadProgress.gameObject, "Downloading charts...");
        controller.imageDownloadProgress.gameObject.SetActive(false);

        // UIDimmable components go on the background and chart in one array and on the panel in
        // another, so the controller can treat the two groups separately.
        controller.instructionsBackground = new[] { Dimmable(background), Dimmable(controller.chartImage) };
        controller.instructionsGui = new[] { Dimmable(panel) };
        // The desktop and mobile sets differ only in Click versus Tap. ShowHelp picks one at run
        // time with DeviceUtils.IsDesktopOS.
        controller.desktopInstructions = MakeInstructions("DesktopInstructions", canvas, "Next",
            "Analysis\nEach question is about the chart above it. Read the chart carefully.",
            "Click Choose an answer to open the answer menu, pick an option, then click Confirm.",
            "The timed questions share one time limit. Answer as many as you can; Help shows these instructions again.");
        controller.mobileInstructions = MakeInstructions("MobileInstructions", canvas, "Next",
            "Analysis\nEach question is about the chart above it. Read the chart carefully.",
            "Tap Choose an answer to open the answer menu, pick an option, then tap Confirm.",
            "The timed questions share one time limit. Answer as many as you can; Help shows these instructions again.");

        Sprite practiceChart = Resources.Load<Sprite>("Common/AnalysisLevel/PracticeChart");
        // Both practice questions share one chart sprite. Their ids -1 and -2 become the
        // explanation names PracticeAnswer1 and PracticeAnswer2 inside Practice.
        controller.practiceQuestions = new[] {
            Practice(canvas, practiceChart, -1, "Practice: which month had the most website visitors?",
                new List<string> { "January", "February", "March", "April" },
                "The tallest bar is March, so the answer is March."),
            Practice(canvas, practiceChart, -2, "Practice: how many visitors were there in January?",
                new List<string> { "1,000", "1,500", "2,000", "2,500" },
                "The January bar reaches 1,500, so the answer is 1,500."),
        };

        controller.screenFade = MakeScreenFade(canvas);
        controller.messageDialog = MakeMessageDialog("MessageDialog", canvas);
        controller.startPracticeDialog = MakeMessageDialog("StartPracticeDialog", canvas,
            "Now try two practice questions. They are not timed.", "Start", "Start");
        controller.repeatPracticeDialog = MakeYesNoDialog("RepeatPracticeDialog", canvas,
            "Would you like to see the instructions and practice questions again?");
        controller.LevelErrorDialog = MakeMessageDialog("ErrorDialog", canvas);
        // Two separate indicators are made, one for loading an item and one for loading a scene.
        controller.itemLoadingIndicator = MakeLoadingIndicator(canvas);
        controller.sceneLoadingIndicator = MakeLoadingIndicator(canvas);

        // These are fixed tuning values that the controller reads; this builder sets nothing else
        // that depends on them.
        controller.introFadeTime = 1f;
        controller.outroFadeTime = 1f;
        controller.itemTransitionTime = 0.5f;
        controller.chartTransitionTime = 0.5f;
        controller.englishOnlyMessage = "Please note, this part of the assessment is only available in English.";
        controller.practiceTimerLabel = "(No time limit)";
        controller.audioFadeInSec = 1f;
        controller.audioFadeOutSec = 1f;
        controller.backgroundVolume = 0.5f;
        controller.audioManager = MakeAudioManager();
        controller.backgroundSound = MakeClip("analysis_bgm");
    }

    /// <summary>An Image filled by a ProgressIndicator.</summary>
    static ProgressIndicator MakeProgress(string name, GameObject parent)
    {
        Image image = MakeImage(name, parent);
        ProgressIndicator progress = image.gameObject.AddComponent<ProgressIndicator>();
        // fillImage is the same Image the indicator sits on, so the progress fills the object
        // itself.
        progress.fillImage = image;
        return progress;
    }

    /// <summary>
    /// Adds a UIDimmable to the graphic's own GameObject and points it back at that graphic.
    /// </summary>
    static UIDimmable Dimmable(Graphic graphic)
    {
        UIDimmable dim = graphic.gameObject.AddComponent<UIDimmable>();
        dim.graphic = graphic;
        return dim;
    }

    /// <summary>A practice question on the placeholder chart; its answer is explained on either platform.</summary>
    static AnalysisExampleQuestion Practice(GameObject parent, Sprite chart, int id, string question, List<string> options, string answer)
    {
        // One InstructionController serves as both the desktop and the mobile answer, with a
        // Continue button. For id -2 its name is PracticeAnswer2.
        InstructionController explanation = MakeInstructions("PracticeAnswer" + (-id), parent, "Continue", answer);
        return new AnalysisExampleQuestion {
            item = new NumericalReasoningChartQuestion(id, -1, question, options),
            chartImage = chart,
            answerDesktopInstructions = explanation,
            answerMobileInstructions = explanation,
        };
    }

    /// <summary>Help shows this platform's instructions again; answers wait until they are dismissed.</summary>
    static IEnumerator ShowHelp(AnalysisLevelController controller)
    {
        // OnHelpStarted runs before the instructions are shown and OnHelpFinished only after they
        // end. Swapping or dropping either call would leave answers unblocked or blocked for good.
        controller.OnHelpStarted();
        // The platform is checked on each press, not once at build time.
        InstructionController instructions = DeviceUtils.IsDesktopOS() ? controller.desktopInstructions : controller.mobileInstructions;
        // Yielding on StartCoroutine suspends ShowHelp until the instructions' own coroutine has
        // finished.
        yield return controller.StartCoroutine(instructions.ShowInstructions(LevelUtils.GetCurrentLevelId()));
        controller.OnHelpFinished();
    }
}
