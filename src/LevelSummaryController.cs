using System.Collections;
using System.Text;
using GameCommon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace

/// <summary>
/// Shown after each level: the level's score items and the game score, and a note when the
/// session upload failed. Continue goes on to the next level, or to GameSummary after the last.
/// </summary>
public class LevelSummaryController : MonoBehaviour {

    [Header("Object References")]
    public ScreenFade screenFade;
    public Text scoreItemsText;
    public Text gameScoreText;
    public GameObject uploadFailedText;
    public GameObject continueButton;
    public GameObject loadingIndicator;

    bool continueButtonPressed;

    #region Unity Event Functions

    public void Start() {
        StartCoroutine(Sequence());
    }

    #endregion Unity Event Functions

    #region Public Functions

    public void ContinueButton() {
        continueButtonPressed = true;
    }

    #endregion Public Functions

    #region Sequences and other private methods

    /// <summary>
    /// Shows one line per score item (name, quantity where it has one, score) and the game score,
    /// waits for Continue, then loads the next scene.
    /// </summary>
    IEnumerator Sequence() {
        StringBuilder lines = new StringBuilder();

        foreach (SessionInfo.LevelScoreItem item in SessionInfo.instance.currentLevelScoreItems) {
            if (item.quantityHundredths.HasValue) {
                lines.AppendLine(string.Format("{0} ({1:0.##}): {2}", item.name, item.quantityHundredths.Value / 100f, item.score));
            } else {
                lines.AppendLine(string.Format("{0}: {1}", item.name, item.score));
            }
        }

        scoreItemsText.text = lines.ToString();
        gameScoreText.text = string.Format("{0}", SessionInfo.instance.gameScore);

        // The session stays saved on the device; the next login or GameSummary uploads it.
        uploadFailedText.SetActive(SessionInfo.instance.lastSessionUploadSuccessful == false);

        yield return (StartCoroutine(screenFade.FadeIn()));

        continueButtonPressed = false;
        continueButton.SetActive(true);

        while (!continueButtonPressed) {
            yield return new WaitForFixedUpdate();
        }

        continueButton.SetActive(false);

        yield return (StartCoroutine(screenFade.FadeOut()));

        loadingIndicator.SetActive(true);
        yield return (SceneManager.LoadSceneAsync(NextSceneName()));
    }

    /// <summary>
    /// GameSummary once every level is completed, else the level in progress, else the next level.
    /// </summary>
    static string NextSceneName() {
        if (SessionInfo.instance.allLevelsCompleted) {
            return "GameSummary";
        }

        SessionInfo.LevelInfo level = SessionInfo.instance.levelInProgress ?? SessionInfo.instance.GetLevelInfo(SessionInfo.instance.GetNextLevelId());

        return ((level.type == LevelType.PERSONALITY) ?
            GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE : GlobalConsts.APTITUDE_LEVEL_ID_TO_SCENE
            )[level.id];
    }

    #endregion Sequences and other private methods
}
