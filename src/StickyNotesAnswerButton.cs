using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colours a sticky notes answer button to show whether it is the selected answer.
/// </summary>
public class StickyNotesAnswerButton : MonoBehaviour {

    public Image background;
    public Color normalColour = Color.white;
    public Color highlightedColour = new Color(1f, 0.9f, 0.3f, 1f);

    public void SetHighlighted() {
        GetBackground().color = highlightedColour;
    }

    public void SetNormal() {
        GetBackground().color = normalColour;
    }

    private Image GetBackground() {
        if (background == null) {
            background = GetComponent<Image>();
        }
        return background;
    }
}
