/*
 * Runs a face-emotion rating level: it picks one random sequence of image ids from a JSON asset,
 * loads each face sprite, then shows the faces one at a time and waits for an emotion button press
 * for each. Start records each button's starting slot and position, then launches GameSequence,
 * which drives the whole level: intro fade, instructions, the trial loop, outro and the hand-off
 * to DoLevelEnd. Button callbacks talk to the coroutine only through selectedEmotion and
 * emotionConfirmed, which the loop polls on each fixed update. Before every trial the buttons
 * shrink to zero, move to shuffled and jittered slots, then grow back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameMetricsApi;
using GameCommon;
using GameCommon.Dialogs;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

// ReSharper disable once CheckNamespace

public class FocusGroupLevelController : PersonalityGameLevel {

    /// <summary>
    /// Concrete, serializable closed form of InspectorDict, so the emotion-to-button map can be
    /// declared as the emotionButtons field.
    /// </summary>
    [Serializable] public class EmotionButtonDict : InspectorDict<Emotion, UIButton> { }

    /// <summary>
    /// These values are cast to int when logged in answer_pressed and image_response, so changing a
    /// number changes the logged data; Neutral logs as -1.
    /// </summary>
    public enum Emotion {
      Neutral = -1,
      Angry = 0,
      Disgusted = 1,
      Fearful = 2,
      Happy = 3,
      Sad = 4,
      Surprised = 5
    }

    struct Trial {  // Struct so that it's a copy instead of a shallow copy
        public int imageId;
        public Sprite sprite;
    }

    [Header("Object References")]
    [Dict] public EmotionButtonDict emotionButtons;
    public GameObject pleaseWaitText;
    public GameObject mainObjects;
    public Image faceDisplay;
    public InstructionController instructionController;
    public InstructionController desktopInstructionController;
    public ScreenFade screenFade;
    public GameObject intro;
    public GameObject outro;
    public GameObject helpButton;
    public MessageDialog errorDialog;
    public Text remainingText;

    [Header("List of sequences")]
    public TextAsset sequencesJson;

    public float buttonScaleSpeed = 0.1f;
    public float betweenTrialsWait = 0.05f;
    public float fadeInSeconds = 2.0f;
    public float fadeOutSeconds = 2.0f;
    public float introWaitTime = 4.5f;
    public string faceImageDirectory = "Common/FocusGroupLevel/Faces";
    [Header("Configuration")]
    public RectTransform buttonShiftBounds;

    [Header("Sounds")]
    [Range(0.0f, 1.0f)] public float backgroundVolume;
    public AudioClip backgroundSound;
    public AudioClip confirmSound;

    public SimpleAudioManager audioManager;

    IAPI api;
    /// <summary>
    /// Null until a press in the current round; it is always set together with emotionConfirmed.
    /// </summary>
    Emotion? selectedEmotion;
    /// <summary>
    /// Latch: once true, further presses are ignored until GameSequence or ResetSelection clears
    /// it, giving one answer per trial.
    /// </summary>
    bool emotionConfirmed;
    /// <summary>
    /// Queue of remaining trials; GameSequence removes from the front, so Count is the number still
    /// to show.
    /// </summary>
    List<Trial> trials;

    /// <summary>
    /// Slot positions indexed by slot number, in the order emotionButtons enumerated at Start.
    /// </summary>
    List<Vector3> emotionButtonBasePositions;
    /// <summary>
    /// Slot each emotion's button held at Start, reused to restore the original layout.
    /// </summary>
    Dictionary<Emotion, int> emotionButtonOrigPositions;

    #region Unity Event Functions

    public override void Start() {
        base.Start();
        // Enabled once the instructions are done, and disabled again when the trials finish.
        helpButton.GetComponent<Button>().interactable = false; // Reenabled later

        emotionButtonBasePositions = new List<Vector3>();
        emotionButtonOrigPositions = new Dictionary<Emotion, int>();

        foreach (KeyValuePair<Emotion, UIButton> kvp in emotionButtons) {
            emotionButtonBasePositions.Add(kvp.Value.transform.localPosition);
            // Count - 1 is the index just appended, so the third button enumerated gets slot 2.
            emotionButtonOrigPositions[kvp.Key] = emotionButtonBasePositions.Count - 1;
        }

        if (intro != null) {
            intro.SetActive(true);
        }

        StartCoroutine(GameSequence());
    }

    #endregion Unity Event Functions

    #region Public Functions

    public void EmotionSelected(string emotionName) {
        if (emotionConfirmed) {
            return;
        }

        audioManager.Play(confirmSound, 1);
        // emotionName must exactly match an Emotion member name such as "Happy"; otherwise
        // Enum.Parse throws and nothing is selected.
        Emotion emotion = (Emotion)Enum.Parse(typeof(Emotion), emotionName);
        api.Log("answer_pressed", levelId, (int?)emotion);
        selectedEmotion = emotion;
        // Set last, because it releases the wait loop in GameSequence, which then reads
        // selectedEmotion.
        emotionConfirmed = true;
    }

    void ResetSelection() {
        emotionConfirmed = false;
        selectedEmotion = null;
    }

    /// <summary>
    /// Gives each emotion a slot, then puts its button at that slot's base position plus a random
    /// offset. With originalLocation true, the Start mapping is reused. Otherwise all enum values
    /// are shuffled and only the first emotionButtons.Count get slots 0..Count-1. The random offset
    /// is applied in both cases.
    /// </summary>
    public void ShuffleButtonPositions(bool originalLocation=false) {
        // Store shuffled emotions mapped to location index
        Dictionary<Emotion, int> shuffledEmotions = new Dictionary<Emotion, int>();

        if (originalLocation) {
            // Place the buttons back in their original positions
            shuffledEmotions = new Dictionary<Emotion, int>(emotionButtonOrigPositions);
        } else {
            // Shuffle button positions
            List<Emotion> allEmotions = new List<Emotion>((Emotion[]) Enum.GetValues(typeof(Emotion)));
            RandomUtils.ShuffleList(allEmotions);

            shuffledEmotions = new Dictionary<Emotion, int>();
            // Slots are dealt from the front of the shuffled list, so a different emotion can land
            // in each slot every round.
            for (int i=0; i < emotionButtons.Count; i++) {
                shuffledEmotions[allEmotions[i]] = i;
            }
        }

        // Get some size and bounds values ...
        // Button size
        Vector2 buttonSize = emotionButtons.values[0].gameObject.GetComponent<RectTransform>().rect.size;

        // Allowed button shift boundaries within parent element
        Vector2 buttonShiftRange = buttonShiftBounds.rect.size - buttonSize;

        // Place the buttons
        foreach (Emotion emotion in shuffledEmotions.Keys) {
            // The slot index picks the base position recorded at Start for that slot.
            int positionIndex = shuffledEmotions[emotion];

            // Where the button would end up if not shifted randomly
            Vector3 originalPosLocal = emotionButtonBasePositions[positionIndex];

            // Shift the button in a random direction ...
            // The direction to shift
            Vector3 shiftDirection = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.forward) * Vector3.right;
            // How far to shift it in the direction
            Vector3 shiftLocal = Matrix4x4.Scale(buttonShiftRange / 2f) * shiftDirection;
            // The unit direction is scaled per axis by half the free space, so the offset lies on
            // an ellipse with those radii. For example, 300x200 bounds and a 100x50 button give a
            // 200x150 range, so at 90 degrees the shift is (0, 75). Integer Random.Range gives
            // whole degrees from 0 to 359.
            Vector3 newPositionLocal = originalPosLocal + shiftLocal;

            // Move the button
            emotionButtons[emotion].gameObject.transform.localPosition = newPositionLocal;
        }
    }

    void UpdateRemainingText(int remaining) {
        // The translated template's {0} is filled with the count, e.g. "Remaining: 5".
        remainingText.text = string.Format(I18n._("lbl", "Remaining: {0}"), remaining);
    }

    #endregion Public functions

    #region Coroutines and other private methods

    IEnumerator GameSequence() {
        // sequencesJson must be a JSON array of arrays of integer image ids, e.g.
        // [[3,7,12],[5,1,9]]; one inner array becomes the trial list.
        IList sequenceList = JsonMapper.ToObject(sequencesJson.text);
        // Each sequence is equally likely.
        int seqNum = Random.Range(0, sequenceList.Count);
        // Integer Random.Range excludes its upper bound, so seqNum is in 0..Count-1.
        IList sequence = (JsonData)sequenceList[seqNum];
        int[] imageIds = new int[sequence.Count];
        for (int i = 0; i < sequence.Count; i++) {
            // Each entry goes through LitJson's explicit conversion to int, so the entries are
            // expected to be JSON integers.
            imageIds[i] = (int)(JsonData)sequence[i];
        }

        trials = new List<Trial>();

        // Load images
        List<String> failedImages = new List<string>();
        for (int i = 0; i < imageIds.Length; i++) {
            // Each sprite loads from Resources at faceImageDirectory/<id>, so id 12 becomes
            // "Common/FocusGroupLevel/Faces/12"; a missing asset yields null.
            trials.Add(new Trial {
                imageId = imageIds[i],
                sprite = Resources.Load<Sprite>(faceImageDirectory + "/" + imageIds[i]),
            });

            // trials[i] matches imageIds[i] because exactly one trial is appended per iteration.
            if (trials[i].sprite == null) {
                failedImages.Add(imageIds[i].ToString());
            }
        }

        // Shows the full count before the first face appears.
        UpdateRemainingText(trials.Count);

        // Failed ids are logged together, and the player sees error code L100.
        if (failedImages.Count > 0) {
            Debug.LogErrorFormat("Failed to load one or more face images: {0}",
                                 String.Join(", ", failedImages.ToArray()));

            string errorMessage;
            if (string.IsNullOrEmpty(SessionInfo.instance.supportEmail)) {
                errorMessage = string.Format(I18n._("msg", "An error has occurred (code L{0}). Please contact the support email address provided in your invitation."), "100");
            } else {
                errorMessage = string.Format(I18n._("msg", "An error has occurred (code L{0}). Please contact support on {1}."), "100", SessionInfo.instance.supportEmail);
            }
            yield return (StartCoroutine(errorDialog.DisplayMessage(errorMessage)));

            yield return (StartCoroutine(LevelUtils.ReturnToTitleScreen()));
        }

        // Starts from the layout recorded at Start; later rounds shuffle.
        ShuffleButtonPositions(true);

        // Answers stay blocked through the fade, intro and instructions.
        foreach (UIButton btn in emotionButtons.values) {
            btn.gameObject.GetComponent<Button>().interactable = false;
        }

        audioManager.PlayFancy(backgroundSound, backgroundVolume, true);

        // Makes sure a metrics session exists and logs the level start before anything is shown.
        yield return (StartCoroutine(DoLevelStart()));

        // Fade In

        StartCoroutine(AudioUtils.FadeAudioIn(1f));
        yield return (StartCoroutine(screenFade.FadeIn()));

        // api is first assigned here and is used by EmotionSelected, which is why the buttons stay
        // disabled until after this point.
        api = SCAPI.personalityInstance;

        // Show cold open (intro image), fade out and unload before continuing
        if (intro != null) {
            yield return new WaitForSeconds(introWaitTime);

            // The intro fades from opaque to transparent (alpha 1 - t) over fadeInSeconds.
            foreach (float t in LerpUtils.LerpOverTime(fadeInSeconds)) {
                intro.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f - t);
                yield return new WaitForFixedUpdate();
            }

            intro.SetActive(false);
        }

        if (DeviceUtils.IsDesktopOS()) {
            yield return (StartCoroutine(desktopInstructionController.ShowInstructions(levelId, 0)));
        } else {
            yield return (StartCoroutine(instructionController.ShowInstructions(levelId, 0)));
        }

        // Show buttons
        helpButton.GetComponent<Button>().interactable = true;

        // Clears any stale selection before the buttons become pressable.
        ResetSelection();
        foreach (UIButton btn in emotionButtons.values) {
            btn.gameObject.GetComponent<Button>().interactable = true;
        }

        helpButton.SetActive(true);

        int roundNumber = 1;

        // Each pass logs the round and image, shows the face, shrinks the buttons, reshuffles
        // them, waits, grows them back, waits for an answer and logs it.
        while (trials.Count > 0) {
            Trial trial = trials[0];
            trials.RemoveAt(0);

            // roundNumber starts at 1 and increases after each answer.
            api.Log("new_round", levelId, roundNumber);
            api.Log("image", levelId, trial.imageId);

            // Display image
            faceDisplay.sprite = trial.sprite;

            // Scale buttons to minimal
            foreach (float t in LerpUtils.LerpOverTime(buttonScaleSpeed)) {
                // The scale goes from 1 down to 0 as t rises.
                float scale = 1f * (1f - t);

                foreach (UIButton btn in emotionButtons.values) {
                    btn.gameObject.transform.localScale = new Vector2(scale, scale);
                }

                yield return new WaitForFixedUpdate();
            }

            // Moved while shrunk, so the player does not see the buttons jump.
            ShuffleButtonPositions();

            // Wait a bit to ensure any mouse movement doesn't hover over a button
            yield return new WaitForSeconds(betweenTrialsWait);

            // Scale buttons back up
            foreach (float t in LerpUtils.LerpOverTime(buttonScaleSpeed)) {
                // The scale goes back up from 0 to 1.
                float scale = 1f * (t);

                foreach (UIButton btn in emotionButtons.values) {
                    btn.gameObject.transform.localScale = new Vector2(scale, scale);
                }

                yield return new WaitForFixedUpdate();
            }

            // Wait for selection
            emotionConfirmed = false;
            // Polled on each fixed update until EmotionSelected sets the flag.
            while (!emotionConfirmed) {
                yield return new WaitForFixedUpdate();
            }

            // The current trial was already removed, so the label reads 0 after the last answer.
            UpdateRemainingText(trials.Count);

            // selectedEmotion is non-null here, because EmotionSelected sets it before
            // emotionConfirmed.
            api.Log("image_response", levelId, (int)selectedEmotion.Value);

            ResetSelection();

            roundNumber++;
        }

        helpButton.GetComponent<Button>().interactable = false; // Finished

        if (outro != null) {
            outro.SetActive(true);

            // The outro fades in (alpha t) over fadeOutSeconds, then holds for 1.5 seconds.
            foreach (float t in LerpUtils.LerpOverTime(fadeOutSeconds)) {
                outro.GetComponent<Image>().color = new Color(1f, 1f, 1f, t);
                yield return new WaitForFixedUpdate();
            }

            yield return new WaitForSeconds(1.5f);
        }

        // Asks Unity to unload assets that nothing references any longer, such as the face sprites
        // from finished trials.
        Resources.UnloadUnusedAssets();

        // Fade out
        StartCoroutine(AudioUtils.FadeAudioOut(1f));
        yield return (new WaitForSeconds(0.5f));
        yield return (StartCoroutine(screenFade.FadeOut()));

        // Finish level
        var scoreItems = new List<SessionInfo.LevelScoreItem> {
            new SessionInfo.LevelScoreItem {
                // A fixed 1000 points, whatever the answers were.
                name = GameCommon.I18n._("lbl", "Level Complete"),
                quantityHundredths = null,
                score = 1000
            },
        };

        yield return (StartCoroutine(DoLevelEnd(pleaseWaitText, scoreItems)));
    }

    /// <summary>
    /// The emotion buttons are blocked while help is open; HelpDismissed turns them back on.
    /// </summary>
    public void HelpButtonPressed() {
        foreach (UIButton btn in emotionButtons.values) {
            btn.gameObject.GetComponent<Button>().interactable = false;
        }
    }

    public void HelpDismissed() {
        foreach (UIButton btn in emotionButtons.values) {
            btn.gameObject.GetComponent<Button>().interactable = true;
        }
    }

    #endregion Coroutines and other private methods

}
