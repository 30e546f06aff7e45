using System.Collections;
using GameCommon;
using UnityEngine;

/// <summary>
/// What the scenes' animation components share: fading their panels in and out.
/// </summary>
public abstract class PanelAnimations : MonoBehaviour {

    public float fadeSeconds = 0.5f;

    /// <summary>
    /// Activates and fades a panel in, or fades it out and deactivates it; a null panel is skipped.
    /// </summary>
    protected IEnumerator Fade(CanvasGroup panel, bool show) {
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
