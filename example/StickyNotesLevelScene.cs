/*
 * Builds the Sticky Notes level in one pass. It makes a root canvas and a separate level object
 * that holds the level controller and the tutorial actions. It then makes each UI piece through
 * SceneBuilder and stores it in a field of one or both of them. The example item is written
 * straight into the Text of the notes and answer buttons. The tutorial's four triangles go on the
 * three notes and on the correct answer. Help runs the help boxes as a coroutine on the
 * controller. LevelInstructions makes the ten tutorial boxes, with the same actions object for
 * both wordings.
 */
using System.Collections;
using GameCommon;
using UnityEngine;
using UnityEngine.UI;
using static SceneBuilder;

/// <summary>
/// The StickyNotesLevel scene: three sticky notes make a pattern, the player picks the note that
/// comes next from four answers and confirms with OK, against the clock. The tutorial's example
/// item is the one the notes and answers hold when the scene opens.
/// </summary>
public static class StickyNotesLevelScene
{
    /// <summary>
    /// The three notes, top to bottom. The note loop reads ExampleNotes by the index of noteNames,
    /// so this array needs at least three entries.
    /// </summary>
    static readonly string[] ExampleNotes = { "triangle", "triangle triangle", "triangle triangle triangle" };
    /// <summary>
    /// The length of this array sets how many answer buttons exist (four, named Answer1 to
    /// Answer4), and entry i becomes the label of button i.
    /// </summary>
    static readonly string[] ExampleAnswers = { "triangle triangle", "triangle triangle triangle triangle", "square square square square", "triangle triangle triangle" };
    /// <summary>
    /// Zero-based index into ExampleAnswers. The notes have 1, 2 and 3 triangles, so the answer
    /// with four triangles, at index 1 (button Answer2), is the next note.
    /// </summary>
    const int ExampleCorrectAnswer = 1;

    public static void Build()
    {
        GameObject canvas = MakeObject("Canvas");
        // Made with new GameObject rather than MakeObject, so it is a root object with a plain
        // Transform and not part of the canvas.
        GameObject level = new GameObject("StickyNotesLevel");
        StickyNotesLevelController controller = level.AddComponent<StickyNotesLevelController>();
        StickyNotesInstructionsActions tutorial = level.AddComponent<StickyNotesInstructionsActions>();

        controller.introImage = MakeImage("Intro", canvas);
        MakeText("Title", controller.introImage.gameObject, "Sticky Notes\nFind the note that comes next in the pattern.");

        // Top bar: question number, timer (flashes when time is up), help
        controller.itemNumberText = MakeText("QuestionNumber", canvas);
        controller.timerText = MakeText("Timer", canvas);
        // The flash cycles red and white at 2 frames per second. It starts disabled and is also
        // handed to the tutorial as its timer animation.
        controller.timerTextFlash = controller.timerText.gameObject.AddComponent<UIAnimateGraphicColor>();
        controller.timerTextFlash.colors = new[] { Color.red, Color.white };
        controller.timerTextFlash.framesPerSecond = 2f;
        controller.timerTextFlash.enabled = false;
        controller.helpButton = MakeButton("Help", canvas, "?");
        // The help button starts non-interactable here. The Help coroutine turns it back on when
        // it finishes.
        controller.helpButton.gameObject.AddComponent<Animator>();
        controller.helpButton.interactable = false;

        // The item: three notes, four answers, OK; each holds a triangle the tutorial lights up
        controller.itemGroup = MakePanel("ItemGroup", canvas);
        GameObject items = controller.itemGroup.gameObject;
        string[] noteNames = { "TopNote", "MiddleNote", "BottomNote" };
        controller.questionScreens = new GameObject[noteNames.Length];
        // Four slots: the note loop fills 0 to 2, and the triangle under the correct answer fills
        // 3.
        tutorial.wanderingTriangles = new Image[4];
        for (int i = 0; i < noteNames.Length; i++)
        {
            GameObject note = MakeImage(noteNames[i], items).gameObject;
            note.AddComponent<AbstractItemDisplay>().symbolsText = MakeText("Symbols", note, ExampleNotes[i]);
            tutorial.wanderingTriangles[i] = MakeImage("Triangle", note);
            controller.questionScreens[i] = note;
        }
        controller.answerButtons = new GameObject[ExampleAnswers.Length];
        for (int i = 0; i < ExampleAnswers.Length; i++)
        {
            // The lambda captures this per-pass copy. The for variable itself is shared by all
            // passes, so capturing it would make every button report 4.
            int answer = i;
            Button button = MakeButton("Answer" + (i + 1), items, ExampleAnswers[i], () => controller.AnswerSelected(answer));
            StickyNotesAnswerButton look = button.gameObject.AddComponent<StickyNotesAnswerButton>();
            look.background = button.image;
            // GetComponentInChildren searches the button's own object first. That object has an
            // Image but no Text, so it returns the "Label" Text, which then serves as the answer's
            // symbols.
            button.gameObject.AddComponent<AbstractItemDisplay>().symbolsText = button.GetComponentInChildren<Text>();
            controller.answerButtons[i] = button.gameObject;
        }
        // This triangle sits under Answer2, the correct example answer, and is shared with the
        // tutorial as both a wandering triangle and the answer triangle.
        Image answerTriangle = MakeImage("Triangle", controller.answerButtons[ExampleCorrectAnswer]);
        tutorial.wanderingTriangles[3] = answerTriangle;
        controller.okButton = MakeButton("OK", items, "OK", controller.AnswerConfirmed).gameObject;

        // Tutorial: desktop or mobile wording, both run the same actions
        controller.instructionsController = LevelInstructions("Instructions", canvas, "Tap", tutorial);
        controller.desktopInstructionsController = LevelInstructions("DesktopInstructions", canvas, "Click", tutorial);
        tutorial.itemContainer = controller.itemGroup;
        tutorial.itemFadeTime = 0.5f;
        tutorial.correctAnswerButton = controller.answerButtons[ExampleCorrectAnswer].GetComponent<StickyNotesAnswerButton>();
        tutorial.answerTriangleImage = answerTriangle;
        tutorial.helpButton = controller.helpButton;
        tutorial.timerTextAnimation = controller.timerTextFlash;
        tutorial.exampleColour = new Color(1f, 0.5f, 0f, 1f);
        tutorial.timerTextFlashColour = Color.yellow;
        tutorial.okButton = controller.okButton;

        InstructionController help = MakeInstructions("HelpInstructions", canvas, "Next", new[] {
            "Find the note that comes next in the pattern. Choose it, then press OK. Press the answer again to clear it.",
            "The timer shows the time left. Press Next to go back to the question."
        });
        // The coroutine is started on the controller, so it runs on the level's own MonoBehaviour.
        controller.helpButton.onClick.AddListener(() => controller.StartCoroutine(Help(controller, help)));

        controller.outroImage = MakeImage("Outro", canvas);
        MakeText("Message", controller.outroImage.gameObject, "Well done! You have finished Sticky Notes.");
        // Hidden only after its message Text is added, so the whole outro stays out of view until
        // it is switched on.
        controller.outroImage.gameObject.SetActive(false);

        controller.messageDialog = MakeMessageDialog("MessageDialog", canvas);
        controller.LevelErrorDialog = MakeMessageDialog("LevelErrorDialog", canvas);
        // Built by hand, unlike the scene loading indicator, so that it can carry its own "Loading
        // question..." text.
        controller.itemLoadingIndicators = MakeObject("ItemLoading", canvas, false);
        MakeText("Text", controller.itemLoadingIndicators, "Loading question...");
        controller.sceneLoadingIndicator = MakeLoadingIndicator(canvas);
        controller.screenFade = MakeScreenFade(canvas);
        controller.audioManager = MakeAudioManager();
        controller.backgroundSound = MakeClip("sticky_notes_bgm");
        controller.backgroundVolume = 0.5f;
        controller.audioFadeOutSecs = 1f;
        controller.itemFadeTime = 0.5f;
        controller.introFadeTime = 1f;
        controller.outroFadeTime = 1f;
    }

    /// <summary>The help button: input off while the help boxes show.</summary>
    static IEnumerator Help(StickyNotesLevelController controller, InstructionController help)
    {
        // Input is turned off first, and OnHelpEnd runs before the button is turned back on, so a
        // second Help cannot start while the boxes are showing.
        controller.helpButton.interactable = false;
        controller.OnHelpStart();
        yield return help.ShowInstructions(LevelUtils.GetCurrentLevelId());
        controller.OnHelpEnd();
        controller.helpButton.interactable = true;
    }

    /// <summary>The ten tutorial boxes; the actions change the scene at boxes 5, 6, 9 and 10.</summary>
    static InstructionController LevelInstructions(string name, GameObject parent, string press, InstructionActions actions)
    {
        // The lowercase form is for use mid-sentence. For example, "Tap" gives box 6 as "Tap an
        // answer to choose it, then tap OK to confirm."
        string p = press.ToLower();
        InstructionController controller = MakeInstructions(name, parent, "Next", new[] {
            "Welcome to Sticky Notes! Each question shows three sticky notes that make a pattern.",
            "Your job is to work out which note comes next in the pattern.",
            "Below the notes are four answers. Only one of them continues the pattern.",
            "Let's try an example. Look at how the triangles change from note to note.",
            "Each note has one more triangle than the one before, so the next note has four triangles.",
            "That answer is highlighted. " + press + " an answer to choose it, then " + p + " OK to confirm.",
            "To change your mind, " + p + " the answer again to clear it, or choose another one.",
            "The questions get harder as you go. If you are not sure, make your best guess.",
            "The timer at the top shows how much time you have left. When it reaches 00:00 the level ends.",
            "If you need a reminder, " + p + " the help button. " + press + " Next to begin!"
        });
        // Set after the boxes exist. The same actions object may be shared by several controllers.
        controller.instructionActions = actions;
        return controller;
    }
}
