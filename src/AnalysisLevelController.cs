/*
 * Runs one timed chart-question level as a single coroutine. Start reads the level start info,
 * adds an image downloader, wires the answer modal and confirm button, builds an ItemBuffer and
 * launches SequenceErrorHandler. SequenceErrorHandler runs Sequence and turns any exception from
 * it into a support message and a return to the title screen. Sequence downloads chart images, may
 * run a repeatable practice round, then steps through buffered items until they run out or the
 * timer elapses. Input handlers only record the selected answer and set answerConfirmed, which the
 * sequence polls each fixed update; whether input is accepted comes from three flags pushed to the
 * modal and help button by UpdateInputEnabledState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameCommon.Dialogs;
using GameMetricsApi;
using GameCommon;
using GameCommon.Aptitude;
using JetBrains.Annotations;

public class AnalysisLevelController : AptitudeGameLevel
{
	[Header("Settings")]
	public float introFadeTime = 1.0f;
	public float outroFadeTime = 1.0f;
	public float itemTransitionTime = 0.5f;
	public float chartTransitionTime = 0.5f;
	[Multiline]
	public string englishOnlyMessage = "Please note, this part of the assessment is only available in English.";
	public string practiceTimerLabel = "(No time limit)";
	public float audioFadeInSec = 1.0f;
	public float audioFadeOutSec = 1.0f;
	[Range(0.0f, 1.0f)]
	public float backgroundVolume = 1.0f;
	/// <summary>
	/// Used both as the dimmed level the instruction layers fade to and as the duration in seconds
	/// of that fade in LerpDimmables.
	/// </summary>
	private const float DIM_AMOUNT = 0.5f;
	public AnalysisExampleQuestion[] practiceQuestions;

	private static TitleScreenReturner titleScreenReturner;

	[Header("Object References")]
	public Image chartImage;
	public Text questionText;
	public Text timerText;
	public ProgressIndicator timerProgress;
	public UIAlphaThrob timerAnim;
	public Text itemNumberText;
	public ProgressIndicator itemNumberProgress;
	public ProgressIndicator imageDownloadProgress;
	public Button confirmButton; // Used by iPad users to commit an answer.
	public Modal answerModal;
	public GameObject[] answerButtons;
	public MessageDialog messageDialog; // General purpose dialog window
	public MessageDialog startPracticeDialog;
	public YesNoDialog repeatPracticeDialog; // Yes/no dialog box
	public Button helpButton;
	public InstructionController mobileInstructions;
	public InstructionController desktopInstructions;
	public UIDimmable[] instructionsBackground;
	public UIDimmable[] instructionsGui;
	public ScreenFade screenFade;
	public GameObject itemLoadingIndicator;
	public GameObject sceneLoadingIndicator;

	private IAPI api;

	private TimeLimit timer;
	/// <summary>
	/// Null until an option is chosen; OnConfirmPressed ignores confirmation while it is null,
	/// which is what lets the item loop read selectedAnswer.Value after a confirm.
	/// </summary>
	private int? selectedAnswer;
	/// <summary>
	/// True when session progress exists for this level; Sequence then skips the intro, English
	/// notice and practice and continues through itemBuffer.Resume instead of Begin.
	/// </summary>
	private bool shouldResume;
	private bool showingHelp;
	private bool showingError;
	private bool answerConfirmed;
	/// <summary>
	/// The sequence's own input gate, separate from the help and error flags; Sequence opens it
	/// while waiting for an answer and closes it during transitions.
	/// </summary>
	private bool inputAllowedByDefault = true;
	/// <summary>
	/// Rounded to two decimals (2.81) so it compares like for like with the rounded ratio in
	/// SetImageFromBytes, which allows a gap of up to 0.1.
	/// </summary>
	private readonly double targetImageRatio = Math.Round(2.8059701492537314, 2);

	[Header("Audio")]
	public SimpleAudioManager audioManager; // AudioManager object in the scene, which keeps track of fading in and fading out of sounds
	public AudioClip backgroundSound; // Audio file for the background sound of the level

	private ItemBuffer<NumericalReasoningChartQuestion, int> itemBuffer;	
	/// <summary>
	/// stemId of the chart now on screen; ItemIn swaps and fades the chart only when an item's
	/// stemId differs from it.
	/// </summary>
	private int lastChartId;
	private AptitudeImageDownloader imageDownloader;
	/// <summary>
	/// Lets Update drive the download progress bar only while Sequence's download loop is running.
	/// </summary>
	private bool isDownloadingImages;
	/// <summary>
	/// One texture reused for every chart; it is created on first use and LoadImage refills it each
	/// time.
	/// </summary>
	private Texture2D imageTexture;
	public override void Start()
	{
		base.Start();
		AptitudeGameLevel.LevelStartInfo startInfo = GetLevelStartInfo();
		
		this.timer = startInfo.timeLimit;
		// Added at runtime because the downloader is a MonoBehaviour and runs its download
		// coroutines on this object.
		this.imageDownloader = this.gameObject.AddComponent<AptitudeImageDownloader>();

		answerModal.onOptionSelectedEvent += OnOptionSelected;
		answerModal.onModalOpenEvent += OnOptionMenuOpened;
		answerModal.onModalCloseEvent += OnOptionMenuClosed;

		confirmButton.onClick.AddListener(OnConfirmPressed);

		api = SCAPI.aptitudeInstance;
		
		shouldResume = startInfo.resuming;
		
		// The items already done are passed as totalItems minus itemsRemaining; for example 20
		// total with 15 remaining starts the buffer at item 5, and a fresh start passes 0.
		itemBuffer = new ItemBuffer<NumericalReasoningChartQuestion, int>(
			api, 
			this.levelId, 
			new ErrorShower(ShowError),
			LevelUtils.ReturnToTitleScreen,
			this.StartCoroutine,
			new NumericalReasoningChartQuestionFactory(),
			startInfo.totalItems - startInfo.itemsRemaining, 
			startInfo.totalItems,
			SessionInfo.instance.supportEmail,
			// Get SCConnectivityChecker to try to reconnect
			SCConnectivityChecker.instance.StartChecks
		);

		StartCoroutine(SequenceErrorHandler());
	}
	
	public void Update ()
	{
		// The whole seconds left are split into minutes and seconds; for example 125.7 seconds
		// left becomes 125 and shows as "02:05".
		if (timer.started && !timer.stopped)
		{
			timerText.text = string.Format("{0:d2}:{1:d2}",
				((int) timer.timeLeft) / 60,
				((int) timer.timeLeft) % 60);
			timerProgress.progress = timer.progress;
		}

		if (isDownloadingImages)
		{
			// Both values are floats, so this is a real fraction between 0 and 1; as ints it would
			// be 0 until the last image. Before any image is counted the total can be 0, which
			// shows as no progress.
			imageDownloadProgress.progress = imageDownloader.totalImagesToDownload > 0 ? imageDownloader.currentImageBeingDownloaded / imageDownloader.totalImagesToDownload : 0;
		}
	}

	public void OnOptionSelected (int? optionIndex)
	{
		// A null index is accepted and clears the selection, but only a non-null choice is logged.
		if (!ShouldInputBeEnabled())
		{
			return;
		}

		selectedAnswer = optionIndex;

		if (this.selectedAnswer != null)
		{
			api.Log("answer_pressed", this.levelId, this.selectedAnswer);
		}
	}

	public void OnOptionMenuOpened ()
	{
		// Refreshes the interactable state first so the modal and help button match the current
		// flags each time the menu opens, then logs only when input is enabled.
		UpdateInputEnabledState();

		if (!ShouldInputBeEnabled())
		{
			return;
		}
		
		api.Log("answer_menu_open", this.levelId);
	}

	public void OnOptionMenuClosed ()
	{
		UpdateInputEnabledState();

		if (!ShouldInputBeEnabled())
		{
			return;
		}

		api.Log("answer_menu_closed", this.levelId);
	}

	public void OnConfirmPressed ()
	{
		// Confirmation needs enabled input and a chosen answer; otherwise the press does nothing
		// and the sequence keeps waiting.
		if (!ShouldInputBeEnabled() || this.selectedAnswer == null)
		{
			return;
		}

		api.Log("ok_pressed", this.levelId);
		answerConfirmed = true;
		answerModal.HideModalWindow();
	}

	public void OnHelpStarted ()
	{
		// Closing the modal on help start stops an answer being chosen behind the help;
		// showingHelp also holds the end of Sequence until OnHelpFinished clears it.
		showingHelp = true;
		answerModal.HideModalWindow();
		UpdateInputEnabledState();
	}

	public void OnHelpFinished ()
	{
		showingHelp = false;
		UpdateInputEnabledState();
	}

	private IEnumerator LerpDimmables(UIDimmable[] dims, float fr, float to)
	{
		// LerpOverTime yields a progress value t for each step of DIM_AMOUNT seconds, and every
		// dimmable is set to the same lerped amount before waiting a fixed update.
		foreach (var t in LerpUtils.LerpOverTime(DIM_AMOUNT))
		{
			foreach (var dim in dims)
			{
				dim.dimAmount = Mathf.Lerp(fr, to, t);
			}

			yield return new WaitForFixedUpdate();
		}
	}

	private IEnumerator Dim(UIDimmable[] dimmables)
	{
		// Forwards each value of the inner iterator so the result can be started directly or run
		// in parallel through CoroutineUtils.WhileAny.
		var itr = LerpDimmables(dimmables, 0.0f, DIM_AMOUNT);
		while( itr.MoveNext() )
		{
			yield return itr.Current;
		}
	}

	private IEnumerator UnDim(UIDimmable[] dimmables)
	{
		var itr = LerpDimmables(dimmables, DIM_AMOUNT, 0.0f);
		while( itr.MoveNext() )
		{
			yield return itr.Current;
		}
	}

	private void SetImageFromBytes(byte[] responseBytes)
	{
		const TextureFormat format = TextureFormat.RGBA32;

		if (imageTexture == null)
		{
			// Created once at size 0x0; LoadImage resizes the texture to the image it decodes.
			imageTexture = new Texture2D(0, 0, format, false);
		}
		
		// The ArgumentException thrown here is caught in ItemIn, which then shows the L102 loading
		// message.
		if (!imageTexture.LoadImage(responseBytes))
		{
			throw new ArgumentException("Image couldn't be loaded to texture");
		}
			
		// The sprite covers the whole texture and has its pivot at the bottom-left corner.
		var imageSprite = Sprite.Create(imageTexture, new Rect(0, 0, imageTexture.width, imageTexture.height), new Vector2(0, 0));

		// This is width divided by height. A 1000x356 image gives 2.81 and
		// passes; a chart more than 0.1 off is still shown, only logged.
		var widthHeightRatio = Math.Round(imageSprite.bounds.size.x / imageSprite.bounds.size.y, 2);
		var difference = Math.Abs(widthHeightRatio - targetImageRatio);
		if (difference > 0.1)
		{
			Debug.LogException(new ArgumentException(
				$"Image failed to load, due to it being the incorrect proportions, x: {imageSprite.bounds.size.x * 100}, y: {imageSprite.bounds.size.y * 100}"));
		}

		chartImage.sprite = imageSprite;
	}

	private IEnumerator ItemIn (NumericalReasoningChartQuestion numericalChart, [CanBeNull] Sprite chartImageOverride = null, bool fadeIn = true)
	{
		selectedAnswer = null;
		answerConfirmed = false;

		questionText.text = numericalChart.questionText;
		
		ResetAnswerModal(numericalChart.options);

		// Consecutive questions on the same chart keep the image on screen with no fade; only the
		// question text and options change.
		if (numericalChart.stemId != lastChartId)
		{
			// Practice passes false for its first question because the chart starts fully
			// transparent, so there is nothing to fade out.
			if (fadeIn)
			{
				// Fade out the current chart
				foreach (var t in LerpUtils.LerpOverTime(this.chartTransitionTime / 2.0f))
				{
					chartImage.ChangeAlpha(Mathf.Lerp(1.0f, 0.0f, t));
					yield return new WaitForFixedUpdate();
				}
			}

			// Practice questions supply their own sprite; real items pass null and use the
			// downloaded bytes keyed by stemId.
			if (chartImageOverride != null)
			{
				chartImage.sprite = chartImageOverride;
			}
			else
			{
				var error = false;
				var sprites = imageDownloader.spritesDictionary;
				
				// Both a missing key and a null entry count as a failed load.
				if (sprites.ContainsKey(numericalChart.stemId) && sprites[numericalChart.stemId] != null)
				{
					var spriteBytes = sprites[numericalChart.stemId];
					try
					{
						SetImageFromBytes(spriteBytes);
					}
					catch (ArgumentException ex)
					{
						Debug.LogException(ex);
						error = true;
					}
				}
				else
				{
					Debug.LogError(string.Format("Image at {0} is not in dictionary", numericalChart.stemId));
					error = true;
				}

				// Support message code 102 is shown with or without a support address, depending
				// on whether SessionInfo has one.
				if (error)
				{
					var errorMessage = string.IsNullOrEmpty(SessionInfo.instance.supportEmail) 
						? string.Format(I18n._("msg", "There was an issue loading the required data (L{0}). Please contact the support email address provided in your invitation."), "102") 
						: string.Format(I18n._("msg", "There was an issue loading the required data (L{0}). Please contact support on {1}."), "102", SessionInfo.instance.supportEmail);
				
					yield return StartCoroutine(DisplayErrorAndReturnToTitleScreen(errorMessage));
				}
			}

			// Fade in the new chart
			foreach (var t in LerpUtils.LerpOverTime(this.chartTransitionTime / 2.0f))
			{
				chartImage.ChangeAlpha(Mathf.Lerp(0.0f, 1.0f, t));

				yield return new WaitForFixedUpdate();
			}

			// Recorded only after the new chart has faded in, so the next item compares against
			// the chart actually shown.
			lastChartId = numericalChart.stemId;
		}

		// The question text fades in over half of itemTransitionTime; ItemOut fades it out over
		// the other half.
		foreach (var t in LerpUtils.LerpOverTime(this.itemTransitionTime / 2.0f))
		{
			questionText.ChangeAlpha(Mathf.Lerp(0.0f, 1.0f, t));
			yield return new WaitForFixedUpdate();
		}
	}

	private IEnumerator ItemOut ()
	{
		// Clearing the answer state here as well as in ItemIn means a late selection made during
		// the fade-out is not carried into the next item.
		selectedAnswer = null;
		answerConfirmed = false;

		foreach (var t in LerpUtils.LerpOverTime(this.itemTransitionTime / 2.0f))
		{
			questionText.ChangeAlpha(Mathf.Lerp(1.0f, 0.0f, t));
			yield return new WaitForFixedUpdate();
		}
	}

	private void AllowInputByDefault()
	{
		inputAllowedByDefault = true;
		UpdateInputEnabledState();
	}

	private void DisallowInputByDefault()
	{
		inputAllowedByDefault = false;
		UpdateInputEnabledState();
	}

	private bool ShouldInputBeEnabled()
	{
		// Input is on only when the sequence allows it and neither the help nor an error dialog is
		// showing.
		return inputAllowedByDefault && !showingHelp && !showingError;
	}

	private void UpdateInputEnabledState()
	{
		var interactable = ShouldInputBeEnabled();

		answerModal.interactable = interactable;
		helpButton.interactable = interactable;
	}

	private void UpdateItemNumberText (int index, int total)
	{
		// index is zero-based; index 4 of 10 shows "Question 5/10" with progress 0.5, and an index
		// at or past the total clamps to "10/10" and 1.0.
		itemNumberText.text = string.Format("Question {0}/{1}", Mathf.Clamp(index + 1, 1, total), total);
		itemNumberProgress.progress = Mathf.Clamp01((float) (index + 1) / total);
	}

	private IEnumerator WithLoadingIndicator (IEnumerator coroutine)
	{
		itemLoadingIndicator.SetActive(true);
		// The indicator stays visible for exactly as long as the wrapped coroutine runs.
		yield return StartCoroutine(coroutine);
		itemLoadingIndicator.SetActive(false);
	}

	private IEnumerator ShowError (string message)
	{
		// Passed to ItemBuffer as its error shower; while the dialog is open, showingError
		// disables input and the answer loops in Sequence close and reopen their gate around it.
		showingError = true;
		yield return StartCoroutine(messageDialog.DisplayMessage(message));
		showingError = false;
		// Clearing the flag alone does not change the buttons, so the interactable state is pushed
		// again here.
		UpdateInputEnabledState();
	}

	private void ResetAnswerModal(List<string> answerOptions)
	{
		// Buttons past the option count are hidden and options past the button count are not
		// shown; for example 5 buttons with 3 options shows and labels the first 3.
		answerModal.ResetTriggerAndModal();

		for (var i = 0; i < answerButtons.Length; i++)
		{
			if (i < answerOptions.Count)
			{
				answerButtons[i].SetActive(true);
				answerButtons[i].GetComponentInChildren<Text>().text = answerOptions[i];
			}
			else
			{
				answerButtons[i].SetActive(false);
			}
		}
	}
	
	private IEnumerator SequenceErrorHandler ()
	{
		System.Exception exceptionThrown = null;
		// Sequence runs with an error callback that stores its exception, so a failure anywhere in
		// the level ends up in the branch below rather than stopping silently.
		yield return CoroutineUtils.StartCoroutine(this, Sequence(),
			(Exception exception) => { exceptionThrown = exception; }
		);
		if (exceptionThrown != null)
		{
			var errorMessage = string.IsNullOrEmpty(SessionInfo.instance.supportEmail) 
				? string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation."), "U001") 
				: string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact support on {1}."), "U001", SessionInfo.instance.supportEmail);

			// The exception is logged, then the player sees code U001 and is sent to the title
			// screen.
			Debug.LogException(exceptionThrown);

			yield return StartCoroutine(DisplayErrorAndReturnToTitleScreen(errorMessage));
		}
	}

	private IEnumerator Sequence()
	{
		// The UI is blanked and input closed before the level starts, so nothing shows or responds
		// until the first item fades in.
		DisallowInputByDefault();
		itemNumberText.text = string.Empty;
		itemNumberProgress.progress = 0.0f;
		chartImage.sprite = null;
		chartImage.ChangeAlpha(0.0f);
		timerText.text = string.Empty;
		timerProgress.progress = 0.0f;
		questionText.text = string.Empty;
		questionText.ChangeAlpha(0.0f);
		selectedAnswer = null;
		answerConfirmed = false;

		yield return StartCoroutine(DoLevelStart());
		yield return StartCoroutine(AudioUtils.FadeAudioIn(audioFadeInSec));
		
		yield return StartCoroutine(messageDialog.DisplayMessage("Additional data needs to be downloaded for this level, depending on your internet connection, this may take a few minutes"));
		imageDownloadProgress.gameObject.SetActive(true);
		
		var levelInfo = SessionInfo.instance.GetLevelInfo(levelId);
		var precusoryItems = levelInfo.precursoryItemInfo;
		
		var responseError = false;
		var connectivityError = false;
		isDownloadingImages = true;

		// After a connectivity error the message is shown (if LevelErrorDialog is set) and the
		// whole download is rerun; images already written to disk are read back rather than
		// fetched again.
		do
		{
			connectivityError = false;
			yield return StartCoroutine(imageDownloader.DownloadImagesForPrecursoryItems(precusoryItems, levelId, GetApi(), () => responseError = true, () => connectivityError = true));
			if (connectivityError)
			{
				var message = I18n._("msg", "Please check your internet connection");

				if (LevelErrorDialog != null)
				{
					yield return StartCoroutine(LevelErrorDialog.DisplayMessage(message));
				}
			}
		} while (connectivityError);
		
		isDownloadingImages = false;
		imageDownloadProgress.gameObject.SetActive(false);
		
		// A response error shows code 101 and returns to the title screen.
		if (responseError)
		{
			var errorMessage = string.IsNullOrEmpty(SessionInfo.instance.supportEmail) 
				? string.Format(I18n._("msg", "There was an error downloading the required data ({0}). Please contact the support email address provided in your invitation."), "101") 
				: string.Format(I18n._("msg", "There was an error downloading the required data ({0}). Please contact support on {1}."), "101", SessionInfo.instance.supportEmail);
			
			yield return StartCoroutine(DisplayErrorAndReturnToTitleScreen(errorMessage));
		}
		
		// The loading audio fades out, then the looping background sound starts, and the audio and
		// screen fade in together.
		yield return StartCoroutine(AudioUtils.FadeAudioOut(audioFadeOutSec));
		
		//start background sound 
		if (backgroundSound != null)
		{
			audioManager.PlayFancy(
				backgroundSound,
				backgroundVolume,
				true,
				1.0f,
				0.0f);
		}

		yield return StartCoroutine(
			CoroutineUtils.WhileAny(this, 
				AudioUtils.FadeAudioIn(audioFadeInSec), 
				screenFade.FadeIn())
		);

		if (!shouldResume)
		{
			LogStartOfAptitudeLevel();

			// Any locale not starting with "en_" gets the English-only notice first.
			if (!I18n.currentLocale.StartsWith("en_"))
			{
				yield return StartCoroutine(messageDialog.DisplayMessage(englishOnlyMessage));
			}
			
			yield return StartCoroutine(CoroutineUtils.WhileAny(this, 
				Dim(instructionsBackground),
				Dim(instructionsGui)));
			
			var donePractising = false;

			// The practice round repeats for as long as the player answers yes in the repeat
			// dialog.
			do
			{
				var instructions = DeviceUtils.IsDesktopOS() ? desktopInstructions : mobileInstructions;

				if (instructions != null)
				{
					yield return StartCoroutine(instructions.ShowInstructions(this.levelId));
				}

				yield return StartCoroutine(startPracticeDialog.DisplayMessage());
				api.Log("practicestart", this.levelId);

				yield return StartCoroutine(UnDim(instructionsGui));

				timerText.text = practiceTimerLabel;
				timerProgress.progress = 1.0f;

				// Practice answers are only logged and followed by that question's answer
				// instructions; they are never sent to the item buffer.
				for (int practiceNum = 0; practiceNum < practiceQuestions.Length; practiceNum++)
				{
					var practiceQuestion = practiceQuestions[practiceNum];
					
					UpdateItemNumberText(practiceNum, practiceQuestions.Length);
					yield return StartCoroutine(ItemIn(practiceQuestion.item, practiceQuestion.chartImage, practiceNum != 0));
					api.Log("practice_item", this.levelId);
					AllowInputByDefault();
					
					while (!answerConfirmed)
					{
						if (showingError)
						{
							DisallowInputByDefault();
							yield return new WaitUntil(() => !showingError);
							AllowInputByDefault();
						}

						yield return new WaitForFixedUpdate();
					}

					DisallowInputByDefault();
					api.Log("practice_response", this.levelId, this.selectedAnswer);
					
					var answerInstructions = (DeviceUtils.IsDesktopOS() ? practiceQuestion.answerDesktopInstructions : practiceQuestion.answerMobileInstructions);
					
					yield return StartCoroutine(
						answerInstructions.ShowInstructions(this.levelId)
					);
					
					yield return StartCoroutine(ItemOut());
				}

				api.Log("practicefinished", this.levelId);
				timerText.text = string.Empty;
				timerProgress.progress = 0.0f;
				yield return StartCoroutine(Dim(instructionsGui));
				// The callback's true means repeat, so donePractising is its negation.
				yield return StartCoroutine(repeatPracticeDialog.DisplayChoice(
					(bool c) => { donePractising = !c; }
				));
				api.Log(donePractising ? "repeat_instructions_no" : "repeat_instructions_yes", this.levelId);
			} while (!donePractising);

			yield return StartCoroutine(CoroutineUtils.WhileAny(this,
				UnDim(instructionsBackground),
				UnDim(instructionsGui)));			
			// The timer starts only after Begin has loaded the first items, so loading time is not
			// counted against the player.
			yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Begin()));
			timer.StartTimer();
			api.Log("timer_started", this.levelId);
			// Clears any selection left from practice so the first real item starts unanswered.
			answerConfirmed = false;
			this.selectedAnswer = null;
		}
		else
		{
			// This path does not call timer.StartTimer; the timer comes from GetLevelStartInfo
			// using the saved progress.
			yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Resume()));
		}
		
		// Reset so the first real item loads its own chart even if a practice chart had the same
		// stemId.
		lastChartId = -999;
		
		while (!itemBuffer.itemsCompleted)
		{
			UpdateItemNumberText(itemBuffer.itemNumber, itemBuffer.totalItems);
			yield return StartCoroutine(ItemIn(itemBuffer.currentItem));
			api.Log("item", this.levelId, itemBuffer.currentItem.id);
			AllowInputByDefault();

			var timeRanOut = false;

			// If the timer elapses while waiting, the end is logged and both loops are left; the
			// unanswered item is not sent to the buffer.
			while (!answerConfirmed)
			{
				if (showingError)
				{
					DisallowInputByDefault();
					yield return new WaitUntil(() => !showingError);
					AllowInputByDefault();
				}

				if (timer.elapsed)
				{
					LogEndOfAptitudeLevel();
					timeRanOut = true;
					break;
				}

				yield return new WaitForFixedUpdate();
			}

			if (timeRanOut)
			{
				break;
			}

			DisallowInputByDefault();
			api.Log("item_response", this.levelId, this.selectedAnswer);
			// Value is read only after a confirmed answer, since confirmation requires a non-null
			// selection.
			itemBuffer.Answer(this.selectedAnswer.Value);
			yield return StartCoroutine(ItemOut());

			if (itemBuffer.isLastItem)
			{
				LogEndOfAptitudeLevel();
			}
			
			yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Advance()));

			if (itemBuffer.itemsCompleted)
			{
				LogEndOfAptitudeLevel();
				break;
			}
		}

		DisallowInputByDefault();

		// Running out of time is logged as time_elapsed and starts the timer's throb animation;
		// finishing all items logs items_complete.
		if (timer.elapsed)
		{
			api.Log("time_elapsed", this.levelId);
			timerAnim.enabled = true;
		}
		else
		{
			api.Log("items_complete", this.levelId);
		}

		this.timer.StopTimer();
		api.Log("timer_stopped", this.levelId);

		// End runs under the loading indicator before the help check and fade-out.
		yield return StartCoroutine(WithLoadingIndicator(itemBuffer.End()));

		// Wait until the player has finished reading the help before fading out.
		while (showingHelp)
		{
			yield return new WaitForFixedUpdate();
		}

		yield return StartCoroutine(
			CoroutineUtils.WhileAny(this, 
				AudioUtils.FadeAudioOut(audioFadeOutSec), 
				screenFade.FadeOut())
		);

		// The result is always a single "Level Complete" entry worth 1000 points with no quantity.
		var scoreItems = new List<SessionInfo.LevelScoreItem>()
		{
			new SessionInfo.LevelScoreItem()
			{
				name = I18n._("lbl", "Level Complete"),
				quantityHundredths = null,
				score = 1000
			}
		};
		yield return StartCoroutine(DoLevelEnd(sceneLoadingIndicator, scoreItems));
	}
}
