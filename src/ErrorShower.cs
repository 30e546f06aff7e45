using System.Collections;

/// <summary>
/// Coroutine that shows an error message and finishes once the player has dismissed it.
/// </summary>
public delegate IEnumerator ErrorShower(string message);
