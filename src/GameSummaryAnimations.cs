using System.Collections;
using UnityEngine;

/// <summary>
/// Game summary transitions: fades the thank-you and results panels in and out.
/// </summary>
public class GameSummaryAnimations : PanelAnimations, IGameSummaryAnimations {

    public CanvasGroup thankYouPanel;
    public CanvasGroup resultsPanel;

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
}
