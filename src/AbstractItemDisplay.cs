using GameCommon.Aptitude;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one step of an abstract reasoning sequence as the names of its symbols.
/// </summary>
public class AbstractItemDisplay : MonoBehaviour {

    public Text symbolsText;

    public void ShowSymbols(AbstractReasoningStep step) {
        if (symbolsText == null) {
            symbolsText = GetComponentInChildren<Text>();
        }
        symbolsText.text = string.Join(" ", step.symbols);
    }
}
