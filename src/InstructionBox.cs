/*
 * Displays a panel, keeps a coroutine waiting until its button or Enter dismisses it, then hides
 * it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One instruction panel, shown until its continue button (or Enter) is pressed.
/// </summary>
public class InstructionBox : MonoBehaviour {

    public Text messageText;
    public Button continueButton;

    private bool dismissed;

    public void Awake() {
        if (continueButton != null) {
            continueButton.onClick.AddListener(Continue);
        }
    }

    public void Update() {
        // Update runs only while the box is active, so Enter dismisses just a shown box.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
            Continue();
        }
    }

    public IEnumerator Show() {
        // Reset so the box can be shown again.
        dismissed = false;
        gameObject.SetActive(true);

        while (!dismissed) {
            yield return null;
        }

        gameObject.SetActive(false);
    }

    public void Continue() {
        dismissed = true;
    }
}
