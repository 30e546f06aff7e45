using System.Collections;

/// <summary>
/// Coroutine that takes the player back to the title screen, e.g. LevelUtils.ReturnToTitleScreen.
/// </summary>
public delegate IEnumerator TitleScreenReturner();
