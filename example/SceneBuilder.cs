using System.IO;
using GameCommon;
using GameCommon.Animations;
using GameCommon.Dialogs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the UI pieces a scene is made of, as the Unity editor would have laid them out. Object
/// names are what the player types (click/type), so give them readable ones.
/// </summary>
public static class SceneBuilder
{
    /// <summary>A UI object (RectTransform) under parent; a root object when parent is null.</summary>
    public static GameObject MakeObject(string name, GameObject parent = null, bool active = true)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null)
        {
            go.transform.SetParent(parent.transform, false);
        }
        go.SetActive(active);
        return go;
    }

    /// <summary>An object with a CanvasGroup, faded and toggled as a whole by the animation components.</summary>
    public static CanvasGroup MakePanel(string name, GameObject parent = null, bool active = true)
    {
        return MakeObject(name, parent, active).AddComponent<CanvasGroup>();
    }

    public static Text MakeText(string name, GameObject parent, string text = "")
    {
        Text t = MakeObject(name, parent).AddComponent<Text>();
        t.text = text;
        return t;
    }

    public static Image MakeImage(string name, GameObject parent, Sprite sprite = null)
    {
        Image image = MakeObject(name, parent).AddComponent<Image>();
        image.sprite = sprite;
        return image;
    }

    /// <summary>A Button with its Image and a child Text "Label"; onClick is wired when given.</summary>
    public static Button MakeButton(string name, GameObject parent, string label, UnityAction onClick = null)
    {
        GameObject go = MakeObject(name, parent);
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        MakeText("Label", go, label);
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    /// <summary>
    /// An InputField with its Image, printed by the host as &lt;name: text&gt;; with a placeholder, a
    /// child Text "Placeholder" shown only while the field is empty, as Unity's InputField does.
    /// </summary>
    public static InputField MakeInputField(string name, GameObject parent, string placeholder = null)
    {
        GameObject go = MakeObject(name, parent);
        go.AddComponent<Image>();
        InputField field = go.AddComponent<InputField>();
        if (placeholder != null)
        {
            Text placeholderText = MakeText("Placeholder", go, placeholder);
            field.onValueChanged.AddListener((string text) => placeholderText.enabled = text.Length == 0);
        }
        return field;
    }

    /// <summary>Fade-in and fade-out animations (AnimFade on the object's CanvasGroup), as dialogs use.</summary>
    public static void AddFades(GameObject go, out AnimBase fadeIn, out AnimBase fadeOut, float seconds = 0.25f)
    {
        if (go.GetComponent<CanvasGroup>() == null)
        {
            go.AddComponent<CanvasGroup>();
        }
        AnimFade inFade = go.AddComponent<AnimFade>();
        inFade.fromAlpha = 0f;
        inFade.toAlpha = 1f;
        inFade.duration = seconds;
        AnimFade outFade = go.AddComponent<AnimFade>();
        outFade.fromAlpha = 1f;
        outFade.toAlpha = 0f;
        outFade.duration = seconds;
        fadeIn = inFade;
        fadeOut = outFade;
    }

    /// <summary>
    /// A MessageDialog (inactive): a message Text directly under it and one button with its label,
    /// the hierarchy its Awake reads; the button calls OkPressed.
    /// </summary>
    public static MessageDialog MakeMessageDialog(string name, GameObject parent, string message = "", string buttonName = "OK", string buttonLabel = "OK")
    {
        GameObject go = MakeObject(name, parent, false);
        MakeText("Message", go, message);
        MessageDialog dialog = go.AddComponent<MessageDialog>();
        MakeButton(buttonName, go, buttonLabel, dialog.OkPressed);
        AddFades(go, out dialog.inAnimation, out dialog.outAnimation);
        return dialog;
    }

    /// <summary>A YesNoDialog (inactive) with message, yes and no buttons wired to ButtonPressed.</summary>
    public static YesNoDialog MakeYesNoDialog(string name, GameObject parent, string message = "", string yesName = "Yes", string noName = "No", string yesLabel = null, string noLabel = null)
    {
        GameObject go = MakeObject(name, parent, false);
        YesNoDialog dialog = go.AddComponent<YesNoDialog>();
        dialog.messageText = MakeText("Message", go, message);
        dialog.yesButton = MakeButton(yesName, go, yesLabel ?? yesName, () => dialog.ButtonPressed(true));
        dialog.noButton = MakeButton(noName, go, noLabel ?? noName, () => dialog.ButtonPressed(false));
        AddFades(go, out dialog.inAnimation, out dialog.outAnimation);
        return dialog;
    }

    /// <summary>A full-screen black Image with ScreenFade, covering the scene until FadeIn.</summary>
    public static ScreenFade MakeScreenFade(GameObject parent, float seconds = 1f)
    {
        Image cover = MakeImage("ScreenFade", parent);
        cover.color = Color.black;
        ScreenFade fade = cover.gameObject.AddComponent<ScreenFade>();
        fade.fadeGraphic = cover;
        fade.fadeSeconds = seconds;
        return fade;
    }

    /// <summary>An inactive InstructionController with one box per text, each with its continue button.</summary>
    public static InstructionController MakeInstructions(string name, GameObject parent, string buttonName, params string[] texts)
    {
        InstructionController instructions = MakeObject(name, parent, false).AddComponent<InstructionController>();
        instructions.instructionBoxes = new InstructionBox[texts.Length];
        for (int i = 0; i < texts.Length; i++)
        {
            InstructionBox box = MakeObject("Box" + (i + 1), instructions.gameObject, false).AddComponent<InstructionBox>();
            box.messageText = MakeText("Text", box.gameObject, texts[i]);
            box.continueButton = MakeButton(buttonName, box.gameObject, buttonName);
            instructions.instructionBoxes[i] = box;
        }
        return instructions;
    }

    /// <summary>An inactive "LoadingIndicator" object showing "Loading...".</summary>
    public static GameObject MakeLoadingIndicator(GameObject parent)
    {
        GameObject go = MakeObject("LoadingIndicator", parent, false);
        MakeText("Text", go, "Loading...");
        return go;
    }

    public static SimpleAudioManager MakeAudioManager()
    {
        return MakeObject("AudioManager").AddComponent<SimpleAudioManager>();
    }

    /// <summary>A silent clip standing for an imported sound asset.</summary>
    public static AudioClip MakeClip(string name)
    {
        return new AudioClip(name, 1f);
    }

    /// <summary>A TextAsset from src/Resources (copied next to the game's assembly), as Unity imports one.</summary>
    public static TextAsset LoadTextAsset(string resourcePath)
    {
        TextAsset asset = Resources.Load<TextAsset>(resourcePath);
        if (asset == null)
        {
            Debug.LogError("missing resource " + resourcePath);
        }
        return asset;
    }
}
