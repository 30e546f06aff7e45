/*
 * Builds the Team Tablet level. It places the scenery that the intro pans, then a UI panel of
 * score texts, four payoff boxes, price buttons and dialogs. These are handed to a controller and
 * an intro component on one root level object. The payoff texts are regrouped by outcome into four
 * arrays. Fixed settings follow: a tit-for-tat opponent, ten rounds, a halfway popup and the four
 * profit values. Help shows the desktop or mobile instructions again.
 */
using System.Collections;
using GameCommon;
using UnityEngine;
using UnityEngine.UI;
using static SceneBuilder;

/// <summary>
/// The TeamTabletLevel scene: the office pans into view, then each round the player and Team Jupiter
/// set a Low or High price for the tablet and earn the profits of the payoff table.
/// </summary>
public static class TeamTabletLevelScene
{
    public static void Build()
    {
        GameObject canvas = MakeObject("Canvas");
        // A root object outside the canvas; its two components share it.
        GameObject level = new GameObject("TeamTabletLevel");
        // The controller comes first: its Start reads the button labels before the intro hides the UI.
        TeamTabletLevelController controller = level.AddComponent<TeamTabletLevelController>();
        TeamTabletIntro intro = level.AddComponent<TeamTabletIntro>();

        // Scenery: the intro pans it up to where it is placed here
        GameObject clouds = MakeImage("Clouds", canvas).gameObject;
        clouds.AddComponent<AutoScrolling>();
        GameObject office = MakeObject("Office", canvas);
        office.transform.localPosition = new Vector3(0f, 540f, 0f);
        MakeImage("Tablet", office);

        // Game UI, hidden until the intro fades it in
        CanvasGroup ui = MakePanel("UI", canvas);
        // The label text is a format pattern with one {0} slot.
        controller.companyLabel = MakeText("Company", ui.gameObject, "{0}: tablet pricing");
        MakeText("YouLabel", ui.gameObject, "Your profit");
        controller.playerScoreText = MakeText("PlayerScore", ui.gameObject);
        MakeText("JupiterLabel", ui.gameObject, "Team Jupiter's profit");
        controller.opponentScoreText = MakeText("OpponentScore", ui.gameObject);
        MakeText("TotalLabel", ui.gameObject, "Total profit");
        controller.totalScoreText = MakeText("TotalScore", ui.gameObject);

        // Payoff table: one box per pair of prices, your profit then Team Jupiter's
        Text hhYou, hhThem, lhYou, lhThem, llYou, llThem, hlYou, hlThem;
        controller.playerHighOppHighBox = PayoffBox(ui.gameObject, "HighHigh", "You High, Jupiter High", out hhYou, out hhThem);
        controller.playerLowOppHighBox = PayoffBox(ui.gameObject, "LowHigh", "You Low, Jupiter High", out lhYou, out lhThem);
        controller.playerLowOppLowBox = PayoffBox(ui.gameObject, "LowLow", "You Low, Jupiter Low", out llYou, out llThem);
        controller.playerHighOppLowBox = PayoffBox(ui.gameObject, "HighLow", "You High, Jupiter Low", out hlYou, out hlThem);
        // Both teams price High, so both profit Texts of that box show the cooperate-success
        // value.
        controller.cooperateSuccessLabels = new[] { hhYou, hhThem };
        // The Low pricer against a High one: your Text when you are Low, and Jupiter's Text when
        // Jupiter is Low.
        controller.competeSuccessLabels = new[] { lhYou, hlThem };
        // The High pricer against a Low one: the mirror of the line above.
        controller.cooperateFailLabels = new[] { lhThem, hlYou };
        // Both teams price Low.
        controller.competeFailLabels = new[] { llYou, llThem };

        controller.playerThoughtBubbleText = MakeText("PlayerThought", ui.gameObject);
        controller.opponentThoughtBubbleText = MakeText("OpponentThought", ui.gameObject);
        controller.opponentThoughtBubbleText.gameObject.AddComponent<UIAlphaThrob>();

        // Blank 64 by 32 sprites, named so that the current button look can be read as text.
        controller.buttonSprite = MakeSprite("button");
        controller.pressedButtonSprite = MakeSprite("button_pressed");
        // Index 0 stands for Low and 1 for High in OnButtonClick.
        controller.lowButton = MakeButton("Low", ui.gameObject, "Low", () => controller.OnButtonClick(0));
        controller.highButton = MakeButton("High", ui.gameObject, "High", () => controller.OnButtonClick(1));
        controller.confirmButton = MakeButton("Confirm", ui.gameObject, "Confirm", controller.ConfirmClicked);
        // UIButton switches the Confirm image between the up and down sprites. The button then
        // stays hidden until something activates it.
        UIButton confirmLook = controller.confirmButton.gameObject.AddComponent<UIButton>();
        confirmLook.image = controller.confirmButton.image;
        confirmLook.upSprite = controller.buttonSprite;
        confirmLook.downSprite = controller.pressedButtonSprite;
        controller.confirmButton.gameObject.SetActive(false);
        // All three buttons, including the hidden Confirm, start on the up sprite.
        foreach (Button button in new[] { controller.lowButton, controller.highButton, controller.confirmButton })
        {
            button.image.sprite = controller.buttonSprite;
        }

        controller.midGameDialog = MakeMessageDialog("MidGameDialog", canvas);
        controller.outcomeDialog = MakeMessageDialog("OutcomeDialog", canvas);
        controller.instructions = LevelInstructions("Instructions", canvas, "Tap");
        controller.desktopInstructions = LevelInstructions("DesktopInstructions", canvas, "Click");
        controller.helpButton = MakeButton("Help", ui.gameObject, "Help", () => controller.StartCoroutine(Help(controller)));
        controller.LevelErrorDialog = MakeMessageDialog("ErrorDialog", canvas);
        controller.loadingIndicator = MakeLoadingIndicator(canvas);
        // MakeLoadingIndicator makes the indicator inactive, so this one is switched on to show
        // from the start.
        controller.loadingIndicator.SetActive(true);
        controller.screenFade = MakeScreenFade(canvas);
        controller.audioManager = MakeAudioManager();
        controller.backgroundSound = MakeClip("office_ambience");
        controller.backgroundVolume = 0.5f;

        controller.opponentStrategy = TeamTabletLevelController.OpponentStrategy.Tit4Tat;
        controller.numTrials = 10;
        // The popup comes at round 5 of 10, which matches the dialog's "halfway" wording.
        controller.midGamePopup = 5;
        // Profits per round: you Low and Jupiter High pays you 5 and Jupiter 0; both Low pays 1
        // each; both High pays 3 each.
        controller.competeSuccessResult = 5;
        controller.competeFailResult = 1;
        controller.cooperateSuccessResult = 3;
        controller.cooperateFailResult = 0;
        controller.midGameDialogText = "You are halfway through. Keep setting prices to earn as much profit as you can.";
        controller.doInstructions = true;
        // Opponent think time ranges from 1 to 3 seconds.
        controller.opponentMinThinkTime = 1f;
        controller.opponentMaxThinkTime = 3f;

        // The intro moves the clouds and office and fades the UI panel, all of which were built
        // above.
        intro.clouds = clouds;
        intro.uiElements = ui.gameObject;
        intro.gameObjects = office;
        intro.fadeInTime = 1f;
        intro.fadeOutTime = 1f;
        intro.introPanTime = 1f;
        intro.outroPanTime = 1.5f;
    }

    /// <summary>The help button: input off while the level's instructions show again.</summary>
    static IEnumerator Help(TeamTabletLevelController controller)
    {
        controller.helpButton.interactable = false;
        controller.OnHelpStarted();
        // Shows the same controller the level chose for its device, via DeviceUtils.IsDesktopOS.
        InstructionController shown = DeviceUtils.IsDesktopOS() ? controller.desktopInstructions : controller.instructions;
        yield return shown.ShowInstructions(LevelUtils.GetCurrentLevelId());
        controller.OnHelpEnded();
        controller.helpButton.interactable = true;
    }

    /// <summary>
    /// A panel with a caption and two empty Texts. The out Texts let the caller file them by
    /// outcome.
    /// </summary>
    static CanvasGroup PayoffBox(GameObject parent, string name, string caption, out Text you, out Text them)
    {
        CanvasGroup box = MakePanel(name, parent);
        MakeText("Caption", box.gameObject, caption);
        you = MakeText("You", box.gameObject);
        them = MakeText("Jupiter", box.gameObject);
        return box;
    }

    /// <summary>The level's two instruction boxes, each with a "Next" button.</summary>
    static InstructionController LevelInstructions(string name, GameObject parent, string press)
    {
        // MakeInstructions takes params, so each string becomes one box with a "Next" button.
        return MakeInstructions(name, parent, "Next",
            "You lead the team launching a new tablet. Each round you and Team Jupiter each set a Low or High retail price at the same time.",
            "The table shows what each team earns for each pair of prices. " + press + " Low or High, then Confirm. Earn as much profit as you can.");
    }

    static Sprite MakeSprite(string name)
    {
        // The rect covers the whole 64 by 32 texture, and the pivot is centred.
        Sprite sprite = Sprite.Create(new Texture2D(64, 32), new Rect(0f, 0f, 64f, 32f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }
}
