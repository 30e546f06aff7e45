/*
 * Builds the FocusGroupLevel scene and wires it into one FocusGroupLevelController. One button per
 * Emotion value is placed evenly on a circle of radius 300 around the face. Each button gets a
 * UIButton look, stored in the controller's dictionary under that emotion. A click reports the
 * emotion's name as a string. The intro, outro and Help button start hidden, and Help runs
 * ShowHelp. The sequence data comes from a text asset.
 */
using System.Collections;
using GameCommon;
using GameCommon.Dialogs;
using UnityEngine;
using UnityEngine.UI;
using static SceneBuilder;
using Emotion = FocusGroupLevelController.Emotion;

/// <summary>
/// The FocusGroupLevel scene: a face in the middle, one button per emotion in a ring around it,
/// intro and outro covers, mobile and desktop instructions, help, error dialog.
/// </summary>
public static class FocusGroupLevelScene
{
    public static void Build()
    {
        GameObject canvas = MakeObject("Canvas");
        FocusGroupLevelController controller = new GameObject("FocusGroupLevel").AddComponent<FocusGroupLevelController>();

        GameObject main = MakeObject("MainObjects", canvas);
        controller.mainObjects = main;
        controller.faceDisplay = MakeImage("Face", main);
        controller.remainingText = MakeText("RemainingText", main);
        // A 180 by 90 rectangle under the main objects, handed to the controller as the bounds for
        // shifting buttons.
        controller.buttonShiftBounds = (RectTransform)MakeObject("ButtonShiftBounds", main).transform;
        controller.buttonShiftBounds.sizeDelta = new Vector2(180f, 90f);

        // One button per Emotion, Neutral included: the shuffle places every value
        Sprite up = BlankSprite(), down = BlankSprite();
        controller.emotionButtons = new FocusGroupLevelController.EmotionButtonDict();
        // Enum.GetValues returns every Emotion value, so the count of buttons follows the enum.
        Emotion[] emotions = (Emotion[])System.Enum.GetValues(typeof(Emotion));
        for (int i = 0; i < emotions.Length; i++)
        {
            string name = emotions[i].ToString();
            // name is declared inside the loop, so each lambda keeps its own emotion name. The
            // controller receives the string, not the enum value.
            Button button = MakeButton(name, main, name, () => controller.EmotionSelected(name));
            // The buttons are spaced evenly by angle. With six values, for example, i = 1 gives
            // 60°, placing the button at about (150, 259.8).
            float angle = i * 2f * Mathf.PI / emotions.Length;
            button.transform.localPosition = new Vector3(Mathf.Cos(angle) * 300f, Mathf.Sin(angle) * 300f, 0f);
            ((RectTransform)button.transform).sizeDelta = new Vector2(120f, 48f);
            // All buttons share the same up and down sprites created above.
            UIButton look = button.gameObject.AddComponent<UIButton>();
            look.image = button.image;
            look.upSprite = up;
            look.downSprite = down;
            controller.emotionButtons[emotions[i]] = look;
        }

        Image intro = MakeImage("Intro", canvas);
        // The text is added before the cover is deactivated, so it is hidden with it.
        MakeText("Text", intro.gameObject, "Focus Group\nOur marketing team is testing a new advert. Watch each viewer's face and tell us how they feel.");
        intro.gameObject.SetActive(false);
        controller.intro = intro.gameObject;
        Image outro = MakeImage("Outro", canvas);
        MakeText("Text", outro.gameObject, "Thank you! The marketing team has everything it needs.");
        outro.gameObject.SetActive(false);
        controller.outro = outro.gameObject;

        // The non-desktop set says Tap and the desktop set says Click; ShowHelp chooses between
        // them.
        controller.instructionController = LevelInstructions("Instructions", canvas, "Tap");
        controller.desktopInstructionController = LevelInstructions("DesktopInstructions", canvas, "Click");

        // Help shows this platform's instructions again; answers are blocked until they are dismissed
        Button help = MakeButton("Help", main, "Help");
        // The button starts hidden; the controller receives its GameObject.
        help.gameObject.SetActive(false);
        help.onClick.AddListener(() => controller.StartCoroutine(ShowHelp(controller, help)));
        controller.helpButton = help.gameObject;

        // The same dialog is assigned to both error fields.
        MessageDialog errorDialog = MakeMessageDialog("ErrorDialog", canvas);
        controller.errorDialog = errorDialog;
        controller.LevelErrorDialog = errorDialog;
        controller.pleaseWaitText = MakeLoadingIndicator(canvas);
        controller.screenFade = MakeScreenFade(canvas);
        controller.audioManager = MakeAudioManager();

        controller.sequencesJson = LoadTextAsset("Common/FocusGroupLevel/Sequences");
        controller.backgroundVolume = 0.5f;
        controller.backgroundSound = MakeClip("focus_group_bgm");
        controller.confirmSound = MakeClip("confirm");
    }

    static IEnumerator ShowHelp(FocusGroupLevelController controller, Button help)
    {
        // The button is disabled for the whole help sequence, so it cannot be pressed again while
        // the instructions are showing. Program's click command only accepts interactable buttons.
        InstructionController instructions = DeviceUtils.IsDesktopOS() ? controller.desktopInstructionController : controller.instructionController;
        help.interactable = false;
        controller.HelpButtonPressed();
        // Waits for the instructions to finish before HelpDismissed runs and the button is
        // re-enabled.
        yield return instructions.ShowInstructions(LevelUtils.GetCurrentLevelId());
        controller.HelpDismissed();
        help.interactable = true;
    }

    /// <summary>An inactive InstructionController with two boxes, each dismissed by its Continue button.</summary>
    static InstructionController LevelInstructions(string name, GameObject parent, string verb)
    {
        // Both boxes use the given verb and are dismissed with Continue.
        return MakeInstructions(name, parent, "Continue",
            "Each viewer's face appears in the middle. " + verb + " the emotion that best matches their expression.",
            "The buttons move between faces, so read them each time. There is no time limit. " + verb + " Help to see this again.");
    }

    static Sprite BlankSprite()
    {
        // Each call makes a new 4×4 texture, so the up and down sprites are separate objects.
        return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
    }
}
