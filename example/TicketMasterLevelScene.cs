/*
 * PictureCaption copies an Image's sprite name into a Text every frame, so a ticket's picture
 * reads as a word. TicketMasterLevelScene.Build creates a level object with a controller and an
 * animations component. It lays out an inactive panel with two tickets, hints, feedback, Yes and
 * No buttons, and hidden Q and P key visuals for desktop. It sets up both instruction sets and a
 * dialog asking for both keys to be pressed. It then sets the trial counts, timings, image and
 * number groups and sounds. The animations component is given the same panel, ticket and feedback
 * objects as the controller.
 */
using System.Collections.Generic;
using GameCommon.Dialogs;
using UnityEngine;
using UnityEngine.UI;
using static SceneBuilder;

/// <summary>What Unity would draw for a picture, as text: the name of the Image's sprite.</summary>
public class PictureCaption : MonoBehaviour
{
    /// <summary>
    /// Both fields must be set before the first Update, since Update reads them without a null
    /// check.
    /// </summary>
    public Image picture;
    public Text caption;

    public void Update()
    {
        // A ticket showing the "Apple" sprite reads "Apple"; with no sprite the caption is empty.
        caption.text = picture.sprite != null ? picture.sprite.name : "";
    }
}

/// <summary>
/// The TicketMasterLevel scene: a ticket shows at the top (judge its number: even Q / odd P) or at
/// the bottom (judge its picture: fruit Q / vegetable P); on desktop the Q and P keys answer.
/// </summary>
public static class TicketMasterLevelScene
{
    public static void Build()
    {
        GameObject canvas = MakeObject("Canvas");
        GameObject level = new GameObject("TicketMasterLevel");
        TicketMasterLevelController controller = level.AddComponent<TicketMasterLevelController>();
        TicketMasterLevelAnimations animations = level.AddComponent<TicketMasterLevelAnimations>();

        // The whole level panel starts inactive.
        CanvasGroup panel = MakePanel("LevelPanel", canvas, false);
        GameObject p = panel.gameObject;
        controller.remainingText = MakeText("Remaining", p);
        controller.topInstruction = MakeText("TopHint", p, "Top ticket: Q for an even number, P for an odd number").gameObject;
        // The ticket's Image object is what is stored, and its number Text goes straight into the
        // controller field through out.
        controller.topItem = MakeTicket("TopTicket", "Top ticket", p, out controller.topItemText);
        controller.bottomItem = MakeTicket("BottomTicket", "Bottom ticket", p, out controller.bottomItemText);
        controller.bottomInstruction = MakeText("BottomHint", p, "Bottom ticket: Q for a fruit, P for a vegetable").gameObject;
        controller.correct = MakeText("Correct", p, "Correct!").gameObject;
        controller.incorrect = MakeText("Incorrect", p, "Incorrect").gameObject;
        controller.error = MakeObject("Error", p);
        Text errorText = MakeText("ErrorText", controller.error);
        // All feedback starts hidden; only one is meant to show at a time.
        foreach (GameObject feedback in new[] { controller.correct, controller.incorrect, controller.error })
        {
            feedback.SetActive(false);
        }

        // Mobile answers; the desktop keys replace them
        controller.yesButton = MakeButton("Yes", p, "Yes", () => controller.AnswerSelected(1));
        controller.noButton = MakeButton("No", p, "No", () => controller.AnswerSelected(0));
        // Both answer buttons start non-interactable.
        controller.yesButton.interactable = false;
        controller.noButton.interactable = false;
        // The desktop group starts inactive, and MakeKey also hides each key inside it.
        controller.desktopObjects = MakeObject("DesktopObjects", p, false);
        controller.leftKeyboardUIKey = MakeKey(KeyCode.Q, controller.desktopObjects);
        controller.rightKeyboardUIKey = MakeKey(KeyCode.P, controller.desktopObjects);
        Text countdown = MakeText("Countdown", controller.desktopObjects);
        countdown.gameObject.SetActive(false);
        // One Countdown Text, hidden at the start.
        controller.countdownTexts = new[] { countdown };
        controller.desktopYesKey = KeyCode.Q;
        controller.desktopNoKey = KeyCode.P;

        controller.instructions = LevelInstructions("Instructions", canvas, "Tap Yes", "tap No");
        controller.desktopInstructions = LevelInstructions("DesktopInstructions", canvas, "Press Q", "press P");

        // Built like MakeMessageDialog, but with PressKeysToContinueDialog, no button, and the
        // keys Q and P.
        GameObject dialog = MakeObject("PressKeysDialog", canvas, false);
        MakeText("Message", dialog, "Put your fingers on Q and P, then press both keys together to start.");
        PressKeysToContinueDialog pressKeys = dialog.AddComponent<PressKeysToContinueDialog>();
        pressKeys.keys = new[] { KeyCode.Q, KeyCode.P };
        AddFades(dialog, out pressKeys.inAnimation, out pressKeys.outAnimation);
        controller.desktopStartGameDialog = pressKeys;

        controller.LevelErrorDialog = MakeMessageDialog("LevelErrorDialog", canvas);
        controller.pleaseWaitText = MakeLoadingIndicator(canvas);
        controller.screenFade = MakeScreenFade(canvas);

        // Psych and trial factory settings: 15 top and 15 bottom intro trials, then 50 mixed trials
        // of which 10 single switches and 5 runs of two switches.
        controller.numIntroTrialsPerPos = 15;
        controller.numMixedTrials = 50;
        controller.hideInstructionsAfterSwitches = 3;
        controller.switchTrials = new List<TicketMasterLevelController.SwitchTrialSpec> {
            new TicketMasterLevelController.SwitchTrialSpec { runLength = 1, quantity = 10 },
            new TicketMasterLevelController.SwitchTrialSpec { runLength = 2, quantity = 5 },
        };
        // Times in seconds: 0.5 per trial wait, 0.9 between trials, and up to 3 for an intro
        // trial.
        controller.trialWaitTime = 0.5f;
        controller.betweenTrialsWaitTime = 0.9f;
        controller.maxIntroWaitTime = 3f;
        controller.preventButtonMashing = true;
        // Group A holds fruits and even numbers, which the hints pair with Q, the yes key. Group B
        // holds vegetables and odd numbers, paired with P.
        controller.imageGroupA = MakeSprites("Apple", "Banana", "Cherry", "Grape");
        controller.imageGroupB = MakeSprites("Carrot", "Onion", "Potato", "Pepper");
        controller.numberGroupA = new[] { "2", "4", "6", "8" };
        controller.numberGroupB = new[] { "3", "5", "7", "9" };

        controller.backgroundVolume = 0.5f;
        controller.backgroundSound = MakeClip("ticket_master_bgm");
        controller.successSound = MakeClip("success");
        controller.errorSound = MakeClip("error");
        controller.slowSound = MakeClip("slow");
        controller.desktopCountdownSound = MakeClip("countdown_beep");
        controller.audioManager = MakeAudioManager();

        // The same objects the controller drives are handed over here for fading and feedback.
        animations.levelPanel = panel;
        animations.topItem = controller.topItem;
        animations.bottomItem = controller.bottomItem;
        animations.correct = controller.correct;
        animations.incorrect = controller.incorrect;
        animations.error = controller.error;
        animations.errorText = errorText;
        animations.fadeSeconds = 0.5f;
        animations.feedbackSeconds = 0.3f;
    }

    /// <summary>A ticket: its picture is the object's Image; its position and number are child Texts.</summary>
    private static GameObject MakeTicket(string name, string position, GameObject parent, out Text number)
    {
        // The ticket's picture is its own Image, with all the Texts as its children.
        Image picture = MakeImage(name, parent);
        // where the ticket stands on screen, which the console cannot show otherwise
        MakeText("Position", picture.gameObject, position);
        // The "Picture" Text follows the sprite on every frame, so swapping the sprite updates the
        // text.
        PictureCaption caption = picture.gameObject.AddComponent<PictureCaption>();
        caption.picture = picture;
        caption.caption = MakeText("Picture", picture.gameObject);
        number = MakeText("Number", picture.gameObject);
        return picture.gameObject;
    }

    private static KeyboardKey MakeKey(KeyCode code, GameObject parent)
    {
        // KeyCode.Q gives the name "KeyQ" and a "Q" label.
        Image image = MakeImage("Key" + code, parent);
        MakeText("Label", image.gameObject, code.ToString());
        KeyboardKey key = image.gameObject.AddComponent<KeyboardKey>();
        key.key = code;
        key.keyImage = image;
        // The key stays hidden until something switches it on.
        image.gameObject.SetActive(false);
        return key;
    }

    private static Sprite[] MakeSprites(params string[] names)
    {
        Sprite[] sprites = new Sprite[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            // Blank 128 by 128 sprites. The names are what PictureCaption prints.
            sprites[i] = Sprite.Create(new Texture2D(128, 128), new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f));
            sprites[i].name = names[i];
        }
        return sprites;
    }

    /// <summary>Two boxes: what the level asks, then the answer controls ("Tap Yes"/"tap No" or keys).</summary>
    private static InstructionController LevelInstructions(string name, GameObject parent, string yes, string no)
    {
        // Each phrase is used twice. For example, the desktop version reads "Press Q if it is
        // even, press P if it is odd."
        return MakeInstructions(name, parent, "Continue",
            "Welcome to the ticket office! Tickets will appear at the top or at the bottom of the counter. Check each one as fast as you can.",
            string.Format("Top ticket: look at its number. {0} if it is even, {1} if it is odd.\nBottom ticket: look at its picture. {0} for a fruit, {1} for a vegetable.\nWait for the ticket before answering!", yes, no));
    }
}
