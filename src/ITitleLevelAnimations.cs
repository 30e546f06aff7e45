using System.Collections;

/// <summary>
/// The title screen's transitions, each a coroutine that ends when its animation has finished.
/// </summary>
public interface ITitleLevelAnimations {
    IEnumerator TitleIntroAnimation();
    IEnumerator ShowCredits();
    IEnumerator TitleScreenOutroAnimation();
    IEnumerator WelcomeScreenIntroAnimation();
    IEnumerator WelcomeScreenOutroAnimation();
    IEnumerator TermsAndConditionsIntroAnimation();
    IEnumerator OutroOutroAnimation();
}
