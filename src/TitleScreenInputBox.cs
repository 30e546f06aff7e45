using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The login box of the title screen: username and password fields, a prompt, a "please wait"
/// text and a success message.
/// </summary>
public class TitleScreenInputBox : MonoBehaviour {

    public InputField usernameInputField;
    public InputField passwordInputField;
    public Text promptText;
    public Text waitText;
    public Text successText;

    private bool awaitingInput;
    private bool submitted;

    public void Update() {
        if (awaitingInput && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))) {
            Submit();
        }
    }

    /// <summary>
    /// Puts the box back to its start state with the given username.
    /// </summary>
    public void Reset(string username, bool interactable) {
        usernameInputField.text = username;
        usernameInputField.interactable = interactable;
        passwordInputField.text = string.Empty;
        passwordInputField.interactable = interactable;
        waitText.enabled = false;
        if (successText != null) {
            successText.enabled = false;
        }
        awaitingInput = false;
    }

    /// <summary>
    /// Shows the prompt and finishes once the input is submitted, passing the username text on.
    /// </summary>
    public IEnumerator AwaitInput(string prompt, Action<string> onInput) {
        if (promptText != null) {
            promptText.text = prompt;
        }

        submitted = false;
        awaitingInput = true;
        while (!submitted) {
            yield return null;
        }
        awaitingInput = false;

        onInput(usernameInputField.text);
    }

    /// <summary>
    /// The submit button's action; ignored unless input is awaited.
    /// </summary>
    public void Submit() {
        if (awaitingInput) {
            submitted = true;
        }
    }

    public IEnumerator DisplaySuccess(string message, float seconds) {
        waitText.enabled = false;
        if (successText != null) {
            successText.text = message;
            successText.enabled = true;
        }

        yield return new WaitForSeconds(seconds);

        if (successText != null) {
            successText.enabled = false;
        }
    }
}
