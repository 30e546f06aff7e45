/*
 * Runs a repeated pricing game in which the player and a scripted opposing team each pick a high
 * or low price over numTrials rounds, then turn both picks into scores. Start prepares state and
 * launches DoGame, which fills the payoff labels, fades in, plays any intro and instructions, runs
 * GameSequence, then fades out and hands gamification score items to DoLevelEnd. In each round
 * GameSequence waits on two flags set elsewhere: confirmed, from ConfirmClicked, and
 * opponentDecided, from the OpponentThink coroutine. The opponent's move is fixed at the end of
 * the previous round according to opponentStrategy, so the thinking animation is only a delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameCommon;
using GameCommon.Dialogs;
using GameMetricsApi;

public class TeamTabletLevelController : PersonalityGameLevel
{
    [Header("Psychology stuff")]
    public OpponentStrategy opponentStrategy;
    public int numTrials;
    /// <summary>
    /// Zero-based round index before which midGameDialog is shown, so the default 9 shows it before
    /// the tenth round; a value at or above numTrials means it never appears.
    /// </summary>
    public int midGamePopup = 9;
    public int competeSuccessResult;
    public int competeFailResult;
    public int cooperateSuccessResult;
    public int cooperateFailResult;
    public string midGameDialogText;
    public bool doInstructions;
    /// <summary>
    /// Upper bound, with opponentMinThinkTime as the lower bound, of the random delay drawn in
    /// OpponentThink before the opponent shows as decided.
    /// </summary>
    public float opponentMaxThinkTime;
    public float opponentMinThinkTime;

    [Header("Object References")]
    public InstructionController instructions;
    public InstructionController desktopInstructions;
    public Button helpButton;
    public ScreenFade screenFade;
    public Button highButton;
    public Button lowButton;
    public Button confirmButton;
    public CanvasGroup playerHighOppHighBox;
    public CanvasGroup playerLowOppHighBox;
    public CanvasGroup playerLowOppLowBox;
    public CanvasGroup playerHighOppLowBox;
    public Text[] competeSuccessLabels;
    public Text[] competeFailLabels;
    public Text[] cooperateSuccessLabels;
    public Text[] cooperateFailLabels;
    public GameObject loadingIndicator;
    public MessageDialog midGameDialog;
    public MessageDialog outcomeDialog;
    public Sprite pressedButtonSprite;
    public Sprite buttonSprite;
    public Text totalScoreText;
    public Text playerScoreText;
    public Text opponentScoreText;
    public Text playerThoughtBubbleText;
    public Text opponentThoughtBubbleText;
    public Text companyLabel;

    [Header("Audio")]
    [Range(0f,1f)]
    public float backgroundVolume;
    public AudioClip backgroundSound;
    public SimpleAudioManager audioManager;

    // private members
    private int playerScore;
    private int opponentScore;
    /// <summary>
    /// Low is 0 and High is 1, and OnButtonClick casts its int argument straight to this enum, so
    /// the buttons must pass those values.
    /// </summary>
    private enum Choice {Low, High};
    /// <summary>
    /// Null means the player has not picked this round; ConfirmClicked does nothing until it is
    /// set, and GameSequence clears it after each round.
    /// </summary>
    private Choice? choice;
    /// <summary>
    /// Holds the move prepared for the coming round; it is still null in the first round, so that
    /// round copies the player's choice.
    /// </summary>
    private Choice? opponentChoice;
    private IAPI api;
    private bool allowInput;
    private bool confirmed; // whether the player has pressed confirm
    /// <summary>
    /// Built only for EqualShuffle and consumed from the front, one entry per finished round.
    /// </summary>
    private List<Choice> opponentMoves;
    private Color defaultButtonTextColour;
    /// <summary>
    /// Set by OpponentThink and cleared by GameSequence once the round's result is shown.
    /// </summary>
    private bool opponentDecided;

    // other
    public enum OpponentStrategy {Tit4Tat, Random, EqualShuffle};

    // game settings
    [Header("Game settings")]
    public float uiFadeAmount = 0.3f;
    public string thoughtBubbleUnknownText = "?";
    /// <summary>
    /// Shown in turn every 0.2 seconds while the opponent thinks, wrapping back to the first entry.
    /// </summary>
    public string[] thoughtBubbleThinkingText = new string[] { "Thinking.", "Thinking..", "Thinking..." };
    public string thoughtBubbleDecisionMadeText = "Decision made";
    public string thoughtBubbleHighChoiceText = "High price";
    public string thoughtBubbleLowChoiceText = "Low price";
    public int thoughtBubbleLargeFont = 60;
    public int thoughtBubbleSmallFont = 35;
    public int thoughtBubbleThinkingFontSize = 25;
    /// <summary>
    /// The {0} slot takes an int score, so 30 becomes "$30"; every score label and outcome message
    /// goes through this format.
    /// </summary>
    public string scoreFormat = "${0}";
    [Multiline] public string playerHighOpponentHighText = "Team Jupiter also set a high retail price.\nYou both made a profit of {0}.";
    [Multiline] public string playerHighOpponentLowText  = "Team Jupiter set a low retail price.\nYou made {0}, while the other team made {1}.";
    [Multiline] public string playerLowOpponentHighText = "Team Jupiter set a high retail price.\nYou made {0}, while the other team made {1}.";
    [Multiline] public string playerLowOpponentLowText = "Team Jupiter also set a low retail price.\nBoth teams made a profit of {0}.";
    [Multiline] public string levelSummaryProfitText = "Profit Earned";

    public override void Start()
    {
        base.Start();
        // The help button is not covered by Enable/DisableInput, so it is switched off separately
        // until DoGame finishes the intro and instructions.
        DisableInput();
        helpButton.interactable = false;

        // Adds numTrials/2 pairs, so numTrials 10 gives five Low and five High in random order; an
        // odd 11 still gives only ten moves.
        if (opponentStrategy == OpponentStrategy.EqualShuffle)
        {
            opponentMoves = new List<Choice>();
            for (int i=0; i < numTrials/2; ++i)
            {
                opponentMoves.Add(Choice.Low);
                opponentMoves.Add(Choice.High);
            }
            RandomUtils.ShuffleList(opponentMoves);
        }
        // Read before any press recolours the text, so ResetButtons and OnButtonClick can restore
        // the unpressed colour.
        defaultButtonTextColour = lowButton.GetComponentInChildren<Text>().color;
        opponentThoughtBubbleText.text = String.Empty;
        playerThoughtBubbleText.text = String.Empty;
        api = SCAPI.personalityInstance;
        if (companyLabel != null)
        {
            // The label's own text is used as the format string, and a fixed name fills its {0}
            // placeholder.
            companyLabel.text = string.Format(companyLabel.text, "Harbor Lending");
        }
        // Everything after setup, including all rounds, runs inside this coroutine.
        StartCoroutine(DoGame());
    }

    public void EnableInput()
    {
        allowInput = true;
        lowButton.interactable = true;
        highButton.interactable = true;
        confirmButton.interactable = true;
    }

    public void DisableInput()
    {
        allowInput = false;
        lowButton.interactable = false;
        highButton.interactable = false;
        confirmButton.interactable = false;
    }

    public void OnHelpStarted()
    {
        DisableInput();
    }

    public void OnHelpEnded()
    {
        EnableInput();
    }

    /// <summary>
    /// Only updates the selection and highlight; the choice is locked in by ConfirmClicked, and any
    /// value other than 0 takes the High styling branch.
    /// </summary>
    public void OnButtonClick(int val)
    {
        if (allowInput)
        {
            choice = (Choice)val;

            if (choice == Choice.Low)
            {
                lowButton.image.sprite = pressedButtonSprite;
                lowButton.GetComponentInChildren<Text>().color = Color.white;
                highButton.image.sprite = buttonSprite;
                highButton.GetComponentInChildren<Text>().color = defaultButtonTextColour;
            }
            else
            {
                highButton.image.sprite = pressedButtonSprite;
                highButton.GetComponentInChildren<Text>().color = Color.white;
                lowButton.image.sprite = buttonSprite;
                lowButton.GetComponentInChildren<Text>().color = defaultButtonTextColour;
            }

            // Once the round is confirmed the confirm button stays hidden, so later clicks only
            // restyle the buttons.
            if (!confirmed)
            {
                confirmButton.GetComponentInChildren<UIButton>().ShowPressUp();
                confirmButton.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Setting confirmed is what releases the wait loop in GameSequence; the unchosen button is
    /// hidden so the player's pick stays on screen.
    /// </summary>
    public void ConfirmClicked()
    {
        if (allowInput && choice != null)
        {
            confirmed = true;
            playerThoughtBubbleText.fontSize = thoughtBubbleSmallFont;
            if (choice == Choice.Low)
            {
                highButton.gameObject.SetActive(false);
                playerThoughtBubbleText.text = thoughtBubbleLowChoiceText;
            }
            else
            {
                lowButton.gameObject.SetActive(false);
                playerThoughtBubbleText.text = thoughtBubbleHighChoiceText;
            }
            helpButton.interactable = false;
            confirmButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Undoes both the pressed styling from OnButtonClick and the hiding done by ConfirmClicked,
    /// ready for the next round.
    /// </summary>
    void ResetButtons()
    {
        lowButton.GetComponentInChildren<Text>().color = defaultButtonTextColour;
        highButton.GetComponentInChildren<Text>().color = defaultButtonTextColour;
        lowButton.image.sprite = buttonSprite;
        highButton.image.sprite = buttonSprite;
        lowButton.gameObject.SetActive(true);
        highButton.gameObject.SetActive(true);
    }

    void UpdateScoreText()
    {
        playerScoreText.text = string.Format(scoreFormat, playerScore);
        opponentScoreText.text = string.Format(scoreFormat, opponentScore);
        // The total is the sum of both teams' running scores.
        totalScoreText.text = string.Format(scoreFormat, playerScore + opponentScore);
    }

    /// <summary>
    /// Only animates and raises opponentDecided; it never sets opponentChoice.
    /// </summary>
    IEnumerator OpponentThink()
    {
        float timeToThink = UnityEngine.Random.Range(opponentMinThinkTime, opponentMaxThinkTime);
        float startTime = Time.time;
        opponentThoughtBubbleText.alignment = TextAnchor.MiddleLeft;
        opponentThoughtBubbleText.fontSize = thoughtBubbleThinkingFontSize;

        int animCount = 0;
        // The time check runs only every 0.2 seconds, so the real wait is rounded up to the next
        // step; a 0.5 second draw ends after 0.6 seconds.
        while (Time.time - startTime < timeToThink)
        {
            opponentThoughtBubbleText.text = thoughtBubbleThinkingText[animCount];
            // With three strings the index runs 0, 1, 2, 0, and so on.
            animCount = (animCount + 1)%thoughtBubbleThinkingText.Length;
            yield return new WaitForSeconds(0.2f);
        }

        opponentThoughtBubbleText.alignment = TextAnchor.MiddleCenter;
        opponentThoughtBubbleText.text = thoughtBubbleDecisionMadeText;
        opponentDecided = true;
        // Makes the "decision made" text pulse; GameSequence later raises minAlpha to 1 to stop
        // the fade once the move is revealed.
        opponentThoughtBubbleText.GetComponent<UIAlphaThrob>().frequency = 1.5f;
        opponentThoughtBubbleText.GetComponent<UIAlphaThrob>().minAlpha = 0.3f;
    }

    IEnumerator GameSequence()
    {
        CanvasGroup boxToShow = null;

        if (opponentStrategy == OpponentStrategy.Random)
        {
            api.Log("mode_random", levelId);
        }
        else if (opponentStrategy == OpponentStrategy.Tit4Tat)
        {
            api.Log("mode_t4t", levelId);
        }
        else if (opponentStrategy == OpponentStrategy.EqualShuffle)
        {
            api.Log("mode_shuffle", levelId);
        }

        // Each pass is one round: wait for both sides, score, show the outcome, then prepare the
        // opponent's next move.
        for (int curTrial=0; curTrial < numTrials; ++curTrial)
        {
            api.Log("new_trial", levelId, curTrial);

            if (curTrial == midGamePopup)
            {
                DisableInput();
                helpButton.interactable = false;
                yield return StartCoroutine(midGameDialog.DisplayMessage(midGameDialogText));
                EnableInput();
                helpButton.interactable = true;
            }

            // wait until the player chooses something and pressed confirm
            playerThoughtBubbleText.fontSize = thoughtBubbleLargeFont;
            playerThoughtBubbleText.text = thoughtBubbleUnknownText;
            // Started without yield so the opponent animation runs while the player is still
            // choosing.
            StartCoroutine(OpponentThink());
            // determine opponent's move
            while (!confirmed || !opponentDecided)
            {
                // Polls once per physics step until both the player has confirmed and the opponent
                // animation has finished, whichever comes last.
                yield return new WaitForFixedUpdate();
            }
            helpButton.interactable = false;
            yield return new WaitForSeconds(0.3f);

            // Only the first round finds opponentChoice null, so there the opponent mirrors the
            // player.
            opponentChoice = opponentChoice ?? choice;
            opponentThoughtBubbleText.fontSize = thoughtBubbleSmallFont;
            opponentThoughtBubbleText.text = (opponentChoice == Choice.High)?thoughtBubbleHighChoiceText:thoughtBubbleLowChoiceText;
            opponentThoughtBubbleText.GetComponent<UIAlphaThrob>().minAlpha = 1.0f;
            // Both flags are cleared here so the next round's wait loop blocks again.
            opponentDecided = confirmed = false;
            // remove help button and disable input while playing the outcome
            DisableInput();

            // determine outcome
            string messageToShow = string.Empty;
            // Payoff table: both Low gives each team competeFailResult; Low against High gives the
            // low team competeSuccessResult and the high team cooperateFailResult; both High gives
            // each cooperateSuccessResult. With competeSuccessResult 5 and cooperateFailResult 0,
            // player Low and opponent High adds 5 to the player and 0 to the opponent.
            if (choice == Choice.Low)
            {
                api.Log("player_low", levelId);
                if (opponentChoice == Choice.Low) // C, C
                {
                    api.Log("opponent_low", levelId);
                    playerScore += competeFailResult;
                    opponentScore += competeFailResult;
                    messageToShow = string.Format(playerLowOpponentLowText, string.Format(scoreFormat, competeFailResult));
                    boxToShow = playerLowOppLowBox;
                }
                else
                {
                    api.Log("opponent_high", levelId);
                    playerScore += competeSuccessResult;
                    opponentScore += cooperateFailResult;
                    messageToShow = string.Format(playerLowOpponentHighText, string.Format(scoreFormat, competeSuccessResult), string.Format(scoreFormat, cooperateFailResult));
                    boxToShow = playerLowOppHighBox;
                }
            }
            else if (choice == Choice.High)
            {
                api.Log("player_high", levelId);
                if (opponentChoice == Choice.Low)
                {
                    api.Log("opponent_low", levelId);
                    playerScore += cooperateFailResult;
                    opponentScore += competeSuccessResult;
                    messageToShow = string.Format(playerHighOpponentLowText, string.Format(scoreFormat, cooperateFailResult), string.Format(scoreFormat, competeSuccessResult));
                    boxToShow = playerHighOppLowBox;
                }
                else
                {
                    api.Log("opponent_high", levelId);
                    playerScore += cooperateSuccessResult;
                    opponentScore += cooperateSuccessResult;
                    messageToShow = string.Format(playerHighOpponentHighText, string.Format(scoreFormat, cooperateSuccessResult));
                    boxToShow = playerHighOppHighBox;
                }
            }

            // fade non-active boxes
            playerHighOppLowBox.alpha = uiFadeAmount;
            playerHighOppHighBox.alpha = uiFadeAmount;
            playerLowOppLowBox.alpha = uiFadeAmount;
            playerLowOppHighBox.alpha = uiFadeAmount;
            if (boxToShow != null)
                boxToShow.alpha = 1f;

            // show outcome
            UpdateScoreText();
            DisableInput();
            helpButton.interactable = false;
            if (choice == Choice.Low)
            {
                // Places the dialog toward the side of the chosen button; Screen.width is an int,
                // so 1920/3 is integer division giving 640, while 1920/1.5f gives 1280.
                outcomeDialog.transform.position = new Vector3(Screen.width/3, outcomeDialog.transform.position.y, 1f);
            }
            else
            {
                outcomeDialog.transform.position = new Vector3(Screen.width/1.5f, outcomeDialog.transform.position.y, 1f);
            }
            // The round does not move on until the outcome dialog's coroutine ends.
            yield return StartCoroutine(outcomeDialog.DisplayMessage(messageToShow));
            EnableInput();
            helpButton.interactable = true;

            // setup for next trial
            if (opponentStrategy == OpponentStrategy.Tit4Tat)
            {
                opponentChoice = choice;
            }
            else if (opponentStrategy == OpponentStrategy.Random)
            {
                opponentChoice = (Choice)UnityEngine.Random.Range(0, 2);
            }
            else if (opponentStrategy == OpponentStrategy.EqualShuffle && opponentMoves.Count > 0)
            {
                // Start builds numTrials/2 pairs, so an odd numTrials leaves one move short; the
                // move after the last round is never used, so with an odd numTrials none is left
                // to take then.
                opponentChoice = opponentMoves[0];
                opponentMoves.RemoveAt(0);
            }

            // Cleared so ConfirmClicked refuses the next round until a new button is pressed.
            choice = null;
            ResetButtons();
            // Restores full opacity on every box after the dimming above.
            playerHighOppLowBox.GetComponent<CanvasGroup>().alpha = 1f;
            playerHighOppHighBox.GetComponent<CanvasGroup>().alpha = 1f;
            playerLowOppLowBox.GetComponent<CanvasGroup>().alpha = 1f;
            playerLowOppHighBox.GetComponent<CanvasGroup>().alpha = 1f;

            EnableInput();
            helpButton.interactable = true;
        }

        DisableInput();
        helpButton.interactable = false;
        // Final totals are logged only after every round has run.
        api.Log("player_score", levelId, playerScore);
        api.Log("opponent_score", levelId, opponentScore);
    }

    IEnumerator DoGame()
    {
        // Waits one physics step before filling labels and starting audio.
        yield return new WaitForFixedUpdate();

        // Each payoff label array shows its configured result through scoreFormat before the first
        // round.
        foreach (Text text in competeSuccessLabels)
        {
            text.text = string.Format(scoreFormat, competeSuccessResult);
        }

        foreach (Text text in competeFailLabels)
        {
            text.text =  string.Format(scoreFormat, competeFailResult);
        }

        foreach (Text text in cooperateSuccessLabels)
        {
            text.text = string.Format(scoreFormat, cooperateSuccessResult);
        }

        foreach (Text text in cooperateFailLabels)
        {
            text.text = string.Format(scoreFormat, cooperateFailResult);
        }

        UpdateScoreText();
        audioManager.PlayFancy(backgroundSound, backgroundVolume, true);
        loadingIndicator.SetActive(false);
        StartCoroutine(AudioUtils.FadeAudioIn());
        yield return StartCoroutine(screenFade.FadeIn());
        // The level-start step runs before the optional intro and instructions.
        yield return StartCoroutine(DoLevelStart());

        // One TeamTabletIntro component drives both the intro here and the outro after the rounds,
        // and each runs only when the component is present and enabled.
        TeamTabletIntro intro = this.GetComponent<TeamTabletIntro>();
        if (intro != null && intro.enabled)
        {
            yield return StartCoroutine(intro.Intro());
        }

        if (doInstructions)
        {
            // Desktop systems get a separate instructions controller from other devices.
            if (DeviceUtils.IsDesktopOS()) {
                yield return StartCoroutine(desktopInstructions.ShowInstructions(levelId));
            }
            else {
                yield return StartCoroutine(instructions.ShowInstructions(levelId));
            }
        }

        helpButton.interactable = true;
        EnableInput();

        // Control returns here only after every round has ended.
        yield return StartCoroutine(GameSequence());

        TeamTabletIntro outro = this.GetComponent<TeamTabletIntro>();
        if (outro != null && outro.enabled)
        {
            yield return StartCoroutine(outro.Outro());
        }

        StartCoroutine(AudioUtils.FadeAudioOut());
        yield return StartCoroutine(screenFade.FadeOut());

        // Calculate score for gamification
        int maxScore = numTrials * competeSuccessResult;
        float pointsPerDollar = 500.0f / maxScore;
        // A flat 500 is given for completing the level. Profit is reported in hundredths, so 30
        // becomes 3000, and it scores (int)(30 * 10) = 300 with the figures above, the cast
        // dropping any fraction.
        List<SessionInfo.LevelScoreItem> scoreItems = new List<SessionInfo.LevelScoreItem>()
        {
            new SessionInfo.LevelScoreItem()
            {
                name = I18n._("lbl", "Level Completed"),
                quantityHundredths = null,
                score = 500,
            },
            new SessionInfo.LevelScoreItem()
            {
                name = levelSummaryProfitText,
                quantityHundredths = playerScore * 100,
                score = (int) (playerScore * pointsPerDollar),
            },
        };

        // Passes loadingIndicator along with the score items for the level-end step.
        yield return StartCoroutine(DoLevelEnd(loadingIndicator, scoreItems));
    }
}
