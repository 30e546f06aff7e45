using System.Collections;
using GameCommon;
using UnityEngine;

/// <summary>
/// Game summary transitions: fades the thank-you and results panels in and out.
/// </summary>
public class GameSummaryAnimations : MonoBehaviour, IGameSummaryAnimations {

    public CanvasGroup thankYouPanel;
    public CanvasGroup resultsPanel;
    public float fadeSeconds = 0.5f;

    public IEnumerator ThankYouIntroAnimation() {
        yield return Fade(thankYouPanel, true);
    }

    public IEnumerator ThankYouOutroAnimation() {
        yield return Fade(thankYouPanel, false);
    }

    public IEnumerator ResultsIntroAnimation() {
        yield return Fade(resultsPanel, true);
    }

    public IEnumerator ResultsOutroAnimation() {
        yield return Fade(resultsPanel, false);
    }

    /// <summary>
    /// Activates and fades a panel in, or fades it out and deactivates it; a null panel is skipped.
    /// </summary>
    private IEnumerator Fade(CanvasGroup panel, bool show) {
        if (panel == null) {
            yield break;
        }

        panel.gameObject.SetActive(true);
        foreach (float t in LerpUtils.LerpOverTime(fadeSeconds)) {
            panel.alpha = show ? t : 1f - t;
            yield return null;
        }
        panel.alpha = show ? 1f : 0f;
        panel.gameObject.SetActive(show);
    }
}
