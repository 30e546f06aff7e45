using System.Collections;
using UnityEngine;

/// <summary>
/// Title screen transitions: fades the title, credits, welcome, login and terms panels in and out.
/// </summary>
public class TitleLevelAnimations : PanelAnimations, ITitleLevelAnimations {

    public CanvasGroup titlePanel;
    public CanvasGroup creditsPanel;
    public CanvasGroup welcomePanel;
    public CanvasGroup loginPanel;
    public CanvasGroup termsPanel;

    private bool creditsClosed;

    public IEnumerator TitleIntroAnimation() {
        yield return Fade(titlePanel, true);
    }

    /// <summary>
    /// Shows the credits until CloseCredits is called.
    /// </summary>
    public IEnumerator ShowCredits() {
        creditsClosed = false;
        yield return Fade(creditsPanel, true);
        while (!creditsClosed) {
            yield return null;
        }
        yield return Fade(creditsPanel, false);
    }

    public void CloseCredits() {
        creditsClosed = true;
    }

    public IEnumerator TitleScreenOutroAnimation() {
        yield return Fade(titlePanel, false);
        yield return Fade(loginPanel, true);
    }

    public IEnumerator WelcomeScreenIntroAnimation() {
        yield return Fade(welcomePanel, true);
    }

    public IEnumerator WelcomeScreenOutroAnimation() {
        yield return Fade(welcomePanel, false);
    }

    public IEnumerator TermsAndConditionsIntroAnimation() {
        yield return Fade(loginPanel, false);
        yield return Fade(termsPanel, true);
    }

    public IEnumerator OutroOutroAnimation() {
        yield return Fade(termsPanel, false);
    }
}
