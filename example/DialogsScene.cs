/*
 * Shows six GameCommon.Dialogs dialogs one after another and logs each answer through its
 * callback. DialogsExample.Start launches a single coroutine that waits on each dialog's coroutine
 * in turn. DialogsScene.Build creates each dialog inactive under the canvas, fills its fields,
 * hooks its buttons to the dialog's own handlers, and hands it to the example. The option spinner
 * also gets a separate yes/no dialog to confirm its choice.
 */
using System.Collections;
using System.Collections.Generic;
using GameCommon.Dialogs;
using UnityEngine;
using UnityEngine.UI;
using static SceneBuilder;

/// <summary>The library's example: shows each GameCommon.Dialogs dialog once in a row and logs each answer.</summary>
public class DialogsExample : MonoBehaviour
{
    /// <summary>
    /// Build assigns these after AddComponent. That works because Unity calls Start later, before
    /// the component's first Update, by which time all six are set.
    /// </summary>
    public InputDialog inputDialog;
    public BinaryChoiceDialog binaryChoiceDialog;
    public OptionSpinnerDialog optionSpinnerDialog;
    public PressKeysToContinueDialog pressKeysDialog;
    public YesNoDialog yesNoDialog;
    public MessageDialog messageDialog;

    public void Start()
    {
        StartCoroutine(ShowAll());
    }

    /// <summary>
    /// Each yield on StartCoroutine waits for that dialog to finish. So the order is input, binary
    /// choice, spinner, press keys, yes/no, then message.
    /// </summary>
    private IEnumerator ShowAll()
    {
        yield return StartCoroutine(inputDialog.DisplayInput(
            (string name) => Debug.Log("InputDialog: " + name)));
        yield return StartCoroutine(binaryChoiceDialog.DisplayChoice(
            (int side) => Debug.Log("BinaryChoiceDialog: " + side)));
        // Three key/value pairs are passed to the spinner as its options.
        var colours = new List<KeyValuePair<string, string>> {
            new KeyValuePair<string, string>("red", "Red"),
            new KeyValuePair<string, string>("green", "Green"),
            new KeyValuePair<string, string>("blue", "Blue"),
        };
        yield return StartCoroutine(optionSpinnerDialog.DisplayChoice(
            (string colour) => Debug.Log("OptionSpinnerDialog: " + colour), colours));
        // These two dialogs take no callback, so completion is logged after their coroutine
        // returns.
        yield return StartCoroutine(pressKeysDialog.DisplayMessage());
        Debug.Log("PressKeysToContinueDialog: continued");
        yield return StartCoroutine(yesNoDialog.DisplayChoice(
            (bool yes) => Debug.Log("YesNoDialog: " + (yes ? "yes" : "no"))));
        yield return StartCoroutine(messageDialog.DisplayMessage());
        Debug.Log("MessageDialog: OK");
    }
}

/// <summary>The Dialogs scene: one of each dialog, laid out as each one's Awake expects.</summary>
public static class DialogsScene
{
    public static void Build()
    {
        GameObject canvas = MakeObject("Canvas");
        DialogsExample example = new GameObject("DialogsExample").AddComponent<DialogsExample>();

        GameObject go = MakeObject("InputDialog", canvas, false);
        InputDialog input = go.AddComponent<InputDialog>();
        input.messageText = MakeText("Message", go, "What is your name?");
        input.inputField = MakeInputField("Name", go, "Type a name");
        // Passing true lets the search include inactive children; the first Text found under the
        // field becomes the placeholder.
        input.placeholderText = input.inputField.GetComponentInChildren<Text>(true);
        input.button = MakeButton("Submit", go, "Submit", input.ButtonCallback);
        // The dialog's OnTextEdit is called on every change to the field's value.
        input.inputField.onValueChanged.AddListener(input.OnTextEdit);
        example.inputDialog = input;

        go = MakeObject("BinaryChoiceDialog", canvas, false);
        BinaryChoiceDialog binary = go.AddComponent<BinaryChoiceDialog>();
        binary.messageText = MakeText("Message", go, "Tea or coffee?");
        binary.leftButton = MakeButton("Tea", go, "Tea", binary.LeftButtonPressed);
        binary.rightButton = MakeButton("Coffee", go, "Coffee", binary.RightButtonPressed);
        binary.confirmButton = MakeButton("Confirm", go, "Confirm", binary.OkPressed);
        // A 4×4 blank texture with a centred pivot gives the pressed state a sprite without
        // loading an asset.
        binary.pressedSprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        // AddFades fills both animation fields directly through out parameters.
        AddFades(go, out binary.inAnimation, out binary.outAnimation);
        example.binaryChoiceDialog = binary;

        // The confirmation dialog is built first so it can be linked into the spinner dialog
        // below.
        YesNoDialog confirm = MakeYesNoDialog("ConfirmDialog", canvas, "Are you sure?");
        go = MakeObject("OptionSpinnerDialog", canvas, false);
        OptionSpinnerDialog spinnerDialog = go.AddComponent<OptionSpinnerDialog>();
        spinnerDialog.messageText = MakeText("Message", go, "Pick a colour (arrow keys turn the spinner)");
        spinnerDialog.spinner = MakeSpinner(go);
        spinnerDialog.okButton = MakeButton("OK", go, "OK", spinnerDialog.OkPressed);
        spinnerDialog.confirmDialog = confirm;
        // {0} is filled in with the option the player picked.
        spinnerDialog.confirmMessage = "You picked {0}. Is that right?";
        spinnerDialog.messageEmphasisColour = Color.red;
        AddFades(go, out spinnerDialog.inAnimation, out spinnerDialog.outAnimation);
        example.optionSpinnerDialog = spinnerDialog;

        go = MakeObject("PressKeysDialog", canvas, false);
        // The message text is created before the component is added. Both keys in the array are
        // listed for the dialog.
        MakeText("Message", go, "Hold LeftShift and Space together to continue");
        PressKeysToContinueDialog keys = go.AddComponent<PressKeysToContinueDialog>();
        keys.keys = new[] { KeyCode.LeftShift, KeyCode.Space };
        AddFades(go, out keys.inAnimation, out keys.outAnimation);
        example.pressKeysDialog = keys;

        example.yesNoDialog = MakeYesNoDialog("YesNoDialog", canvas, "Enter answers yes, Escape no. Carry on?");
        example.messageDialog = MakeMessageDialog("MessageDialog", canvas, "That was every dialog.");
    }

    /// <summary>
    /// A vertical OptionSpinner whose viewport is one line high: it shows only the centred option.
    /// The option template lies outside the container, which the spinner refills.
    /// </summary>
    private static OptionSpinner MakeSpinner(GameObject parent)
    {
        // The viewport is 200 wide. The option container sits inside the viewport, while the
        // inactive template hangs directly off the spinner object.
        GameObject go = MakeObject("Spinner", parent);
        OptionSpinner spinner = go.AddComponent<OptionSpinner>();
        spinner.viewport = (RectTransform)MakeObject("Viewport", go).transform;
        spinner.viewport.sizeDelta = new Vector2(200f, 0f);
        spinner.optionContainer = (RectTransform)MakeObject("Options", spinner.viewport.gameObject).transform;
        spinner.optionTemplate = (RectTransform)MakeObject("OptionTemplate", go, false).transform;
        // Each option copied from the template is 200 by 40, with a Label Text child.
        spinner.optionTemplate.sizeDelta = new Vector2(200f, 40f);
        MakeText("Label", spinner.optionTemplate.gameObject);
        return spinner;
    }
}
