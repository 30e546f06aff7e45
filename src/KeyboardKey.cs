using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On-screen picture of a keyboard key that lights up while its key is held, or by itself during
/// a demo.
/// </summary>
public class KeyboardKey : MonoBehaviour {

    public KeyCode key;
    public Image keyImage;
    public Color normalColour = Color.white;
    public Color pressedColour = new Color(0.6f, 0.6f, 0.6f, 1f);
    public Color disabledColour = new Color(1f, 1f, 1f, 0.5f);

    /// <summary>
    /// A disabled key ignores the keyboard and shows disabledColour (except during a demo).
    /// </summary>
    public bool Disabled { get; set; }

    private bool demoRunning;
    private bool demoPressed;

    public void Awake() {
        if (keyImage == null) {
            keyImage = GetComponent<Image>();
        }
    }

    public void Update() {
        bool pressed = demoRunning ? demoPressed : (!Disabled && Input.GetKey(key));
        keyImage.color = (Disabled && !demoRunning) ? disabledColour : (pressed ? pressedColour : normalColour);
    }

    /// <summary>
    /// Toggles the key between pressed and released every interval seconds until StopDemo.
    /// </summary>
    public IEnumerator StartDemo(float interval) {
        demoRunning = true;
        while (demoRunning) {
            demoPressed = !demoPressed;
            yield return new WaitForSeconds(interval);
        }
    }

    public void StopDemo() {
        demoRunning = false;
        demoPressed = false;
    }
}
