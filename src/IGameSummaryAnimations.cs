using System.Collections;

/// <summary>
/// The game summary's transitions, each a coroutine that ends when its animation has finished.
/// </summary>
public interface IGameSummaryAnimations {
    IEnumerator ThankYouIntroAnimation();
    IEnumerator ThankYouOutroAnimation();
    IEnumerator ResultsIntroAnimation();
    IEnumerator ResultsOutroAnimation();
}
