using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Ticket master animations: fades the level panel in and out, shows the trial's item and moves the
/// correct / incorrect / error feedback onto it.
/// </summary>
public class TicketMasterLevelAnimations : PanelAnimations, ITicketMasterLevelAnimations {

    public CanvasGroup levelPanel;
    public GameObject topItem;
    public GameObject bottomItem;
    public GameObject correct;
    public GameObject incorrect;
    public GameObject error;
    public Text errorText;
    public float feedbackSeconds = 0.3f;

    public IEnumerator LevelIntro() {
        yield return Fade(levelPanel, true);
    }

    public IEnumerator LevelOutro() {
        yield return Fade(levelPanel, false);
    }

    public IEnumerator ShowSymbol(TicketMasterTrial.Position position) {
        Item(position).SetActive(true);
        yield return null;
    }

    /// <summary>
    /// Hides the item and any feedback shown on it.
    /// </summary>
    public IEnumerator HideSymbol(TicketMasterTrial.Position position) {
        Item(position).SetActive(false);
        correct.SetActive(false);
        incorrect.SetActive(false);
        error.SetActive(false);
        yield return null;
    }

    public IEnumerator ShowCorrect(TicketMasterTrial.Position position) {
        yield return ShowFeedback(correct, position);
    }

    public IEnumerator ShowIncorrect(TicketMasterTrial.Position position) {
        yield return ShowFeedback(incorrect, position);
    }

    public IEnumerator ShowError(string message, TicketMasterTrial.Position position) {
        errorText.text = message;
        yield return ShowFeedback(error, position);
    }

    private GameObject Item(TicketMasterTrial.Position position) {
        return position == TicketMasterTrial.Position.TOP ? topItem : bottomItem;
    }

    private IEnumerator ShowFeedback(GameObject feedback, TicketMasterTrial.Position position) {
        feedback.transform.position = Item(position).transform.position;
        feedback.SetActive(true);
        yield return new WaitForSeconds(feedbackSeconds);
    }
}
