using System;
using System.Collections;
using System.Collections.Generic;
using GameCommon;
using GameCommon.Dialogs;
using GameCommon.Aptitude;
using GameMetricsApi;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class StickyNotesLevelController : AptitudeGameLevel
{
	//Inspector Parameters

	/// <summary>
	/// Seconds for the audio to fade out for at the end of the level.
	/// </summary>
	public float audioFadeOutSecs;

	/// <summary>
	/// Time for items to fade in or out.
	/// </summary>
	public float itemFadeTime;

	/// <summary>
	/// Time for the intro to fade in in seconds
	/// </summary>
	public float introFadeTime;

	/// <summary>
	/// Time for the outro to fade in in seconds
	/// </summary>
	public float outroFadeTime;

	/// <summary>
	/// The text element on screen which shows the timer
	/// </summary>
	[Header("Object references")]
  	public Text timerText;
  
	/// <summary>
	/// The text element on screen which shows the question number
	/// </summary>
  	public Text itemNumberText;
  
	/// <summary>
	/// The indicator that signifies content is loading while in between scenes
	/// </summary>
  	public GameObject sceneLoadingIndicator;
  
	/// <summary>
	///The button/display which handles confirming the currently selected answer
	/// </summary>
  	public GameObject okButton;
  
	/// <summary>
	/// The indicator which indicates that a new item is loading
	/// </summary>
  	public GameObject itemLoadingIndicators;

	/// <summary>
	/// The image displayed on game start, for any instructions
	/// </summary>
  	public Image introImage;
  
	/// <summary>
	/// The image displayed on game completion,
	/// </summary>
  	public Image outroImage;
	
	/// <summary>
	/// The text flash object for when the time is out
	/// </summary>
  	public UIAnimateGraphicColor timerTextFlash;
  
	/// <summary>
	/// The whole set of items which are generated at the beginning of the game to be seen by the user
	/// </summary>
	public CanvasGroup itemGroup;

	/// <summary>
	/// The component which controls the display of the inital tutorial overlays
	/// </summary>
	public InstructionController instructionsController;

	/// <summary>
	/// The component which controls the display of the inital tutorial overlays,
	/// but formatted for desktop devices rather than mobile ones
	/// </summary>
	public InstructionController desktopInstructionsController;
  
	/// <summary>
	/// A reference to the top, middle and bottom panels of the question item display
	/// </summary>
	public GameObject[] questionScreens;
	
	/// <summary>
	/// References to all the answer selection buttons
	/// </summary>
	public GameObject[] answerButtons;

	public UnityEngine.UI.Button helpButton;

	/// <summary>
	/// A reference to the screen fader object, which fades in and out at the beginning and ending respectively
	/// </summary>
	public ScreenFade screenFade;

	/// <summary>
	/// A reference to the message dialog object, which controlls the pop-up error messages like losing connectivity
	/// </summary>
	public MessageDialog messageDialog;

	/// <summary>
	/// The background music which plays while the user is completing the sticky notes game
	/// </summary>
	[Header("Sound")]
  	public AudioClip backgroundSound;

	/// <summary>
	/// The volume to play the background sound at
	/// </summary>
	[Range(0f, 1f)]
  	public float backgroundVolume;

	public SimpleAudioManager audioManager;

	//Members
  
  	/// <summary>
	///The api reference to metric logging
	/// </summary>
  	private IAPI api;
  
	/// <summary>
	/// The reference to the time limit timer, to provide for pausing and resuming
	/// </summary>
  	private TimeLimit timer;
  
	/// <summary>
	/// Whether or not this level is resuming from a previously quit session
	/// </summary>
  	private bool shouldResume;
 
	/// <summary>
	/// Whether or not the child has confirmed the currently selected answer
	/// </summary>
  	private bool answerConfirmed;
  
	/// <summary>
	/// Nullable field indicating which answer has currently been selected by the child
	/// </summary>
  	private int? selectedAnswer;

  	private bool showingHelp;
  
	/// <summary>
	/// Whether or not the level is currently showing an error message
	/// </summary>
  
	private bool showingError;

	/// <summary>
	/// The item buffer, that preloads serverside items and pops them out to
	/// this controller when they are needed
	/// </summary>
  
	private ItemBuffer<AbstractReasoningSequence, int> itemBuffer;
  
	/// <summary>
	/// The title screen returner, in case an error message needs to be displayed
	/// </summary>
  	private static TitleScreenReturner titleScreenReturner;
  
	/// <summary>
	/// Start this instance.
	/// </summary>
  	public override void Start()
  	{
    	// Level start info is read after the base start so the timer and resume flag are ready
    	// before the buffer is built.
    	base.Start();

    	//First populate the fields which we need to populate from the start info
    	//These are api and the time limit clock
    	api = SCAPI.aptitudeInstance;
    	AptitudeGameLevel.LevelStartInfo startInfo = GetLevelStartInfo();
    	timer = startInfo.timeLimit;
    	shouldResume = startInfo.resuming;
    	// The starting item index is totalItems minus itemsRemaining, e.g. 20 total with 15 left
    	// starts at item 5.
    	itemBuffer = new ItemBuffer<AbstractReasoningSequence, int>(
			api, levelId, ShowError, LevelUtils.ReturnToTitleScreen, StartCoroutine,
          new AbstractReasoningSequenceFactory(), startInfo.totalItems - startInfo.itemsRemaining, startInfo.totalItems,
          SessionInfo.instance.supportEmail, SCConnectivityChecker.instance.StartChecks
    	);
    
    	UpdateItemNumberText();

    	//now do the initial hiding of screen elements
    	outroImage.CrossFadeAlpha(0f, 0f, true);
    	outroImage.gameObject.SetActive(false);
    	introImage.gameObject.SetActive(true);
    	okButton.gameObject.SetActive(false);
    	// Input stays off until the first item has faded in; ShowItems turns it back on.
    	DisableInput();
	itemGroup.alpha = 0.0f;

    	//and do the sequencing
    	StartCoroutine(SequenceErrorHandler());
  	}

  	public void Update()
  	{
    	// Shows whole minutes and seconds, e.g. 125.7 seconds left displays as 02:05.
    	timerText.text = string.Format("{0:d2}:{1:d2}", (int)timer.timeLeft / 60, (int)timer.timeLeft % 60);
  	}
  
  	/// <summary>
  	/// The responder to an answer being selected by the child
  	/// </summary>
  	public void AnswerSelected(int answer)
  	{
    	api.Log("answer_pressed", levelId, answer);
    
    	// All buttons are cleared first, so at most one is highlighted at a time.
    	ResetButtons();
    	// Pressing the selected answer again deselects it and hides the OK button.
    	if (selectedAnswer == answer)
    	{
      		selectedAnswer = null;
      		okButton.SetActive(false);
      		answerButtons[answer].GetComponent<StickyNotesAnswerButton>().SetNormal();
    	}
    	else
    	{
      		selectedAnswer = answer;
      		okButton.SetActive(true);
      
      		answerButtons[answer].GetComponent<StickyNotesAnswerButton>().SetHighlighted();
    	}
  	}

  	public void OnHelpStart() {
    	showingHelp = true;

    	DisableInput();
  	}

  	public void OnHelpEnd() {
    	showingHelp = false;

    	EnableInput();
  	}

  	public void AnswerConfirmed()
  	{
    	api.Log("ok_pressed", levelId);

    	// Ignored with nothing selected, but the press is still logged.
    	if (selectedAnswer == null) return;

    	answerConfirmed = true;
    
    	DisableInput();
  	}
  
  	/// <summary>
  	/// Updates the item number text counter, in the top left corner
  	/// </summary>
  	private void UpdateItemNumberText()
  	{
    	itemNumberText.text = string.Format(I18n._("lbl", "Question {0}/{1}"),
      		Mathf.Clamp(itemBuffer.itemNumber + 1, 1, itemBuffer.totalItems), itemBuffer.totalItems);
  	}
  
  	/// <summary>
  	/// Enable inputs, such that the child can play
  	/// </summary>
  	private void EnableInput()
  	{
		foreach(GameObject answerButton in answerButtons)
		{
			answerButton.GetComponent<Button>().interactable = true;
		}
		okButton.GetComponent<Button>().interactable = true;
  	}
  
  	/// <summary>
  	/// Disables the inputs to prevent the child from messing things up
  	/// </summary>
  	private void DisableInput()
  	{
    	foreach(GameObject answerButton in answerButtons)
		{
			answerButton.GetComponent<Button>().interactable = false;
		}
		okButton.GetComponent<Button>().interactable = false;
  	}
  	
  	/// <summary>
  	/// Resets the answer buttons to a colour
  	/// </summary>
  	private void ResetButtons()
  	{
    	foreach (GameObject answerButton in answerButtons)
    	{
      		answerButton.GetComponent<StickyNotesAnswerButton>().SetNormal();
    	}
  	}
	
  	/// <summary>
  	/// Fades out the itemgroup to black alpha
  	/// </summary>
  	/// <returns>The items.</returns>
  	IEnumerator HideItems() {
		DisableInput();
		
    	float startAlpha = itemGroup.alpha;
	    foreach (float lerp in LerpUtils.LerpOverTime(itemFadeTime)) {
	    	// Fades from the current alpha rather than 1, so an item group that is already partly
	    	// hidden never jumps back up.
	    	itemGroup.alpha = Mathf.Max(startAlpha - lerp, 0);
	
	      	yield return new WaitForFixedUpdate();
	    }
  	}

  	IEnumerator ShowItems() {
    	foreach (float lerp in LerpUtils.LerpOverTime(itemFadeTime)) {
      		itemGroup.alpha = lerp;
      		yield return new WaitForFixedUpdate();
    	}
		
		// Input is enabled only once the fade has finished, so answers cannot be given to a
		// half-shown item.
		EnableInput();
  	}
  
  	IEnumerator ItemIn(AbstractReasoningStep[] questionSymbols, int missingIndex, AbstractReasoningStep[] answerSymbols) {
    	itemLoadingIndicators.SetActive(true);
    	selectedAnswer = null;
    	answerConfirmed = false;
    
    	// Assumes questionSymbols has at least as many entries as there are question screens.
    	for (int i = 0; i < questionScreens.Length; i++) {
      		questionScreens[i].gameObject.SetActive(true);

			questionScreens[i].GetComponent<AbstractItemDisplay>().ShowSymbols(questionSymbols[i]);
      
    	}

    	for (int i = 0; i < answerButtons.Length; i++)
    	{
      		// Answer buttons beyond the number of choices are hidden, so items may have fewer
      		// choices than buttons.
      		if (i < answerSymbols.Length)
      		{
        		answerButtons[i].gameObject.SetActive(true);
        
        		answerButtons[i].GetComponent<AbstractItemDisplay>().ShowSymbols(answerSymbols[i]);
			}
			else
			{
				answerButtons[i].SetActive(false);
			}
    	}
    
    
    	itemLoadingIndicators.SetActive(false);
    
    	yield return new WaitForFixedUpdate();
    
    	yield return StartCoroutine(ShowItems());
  	}
  
  	IEnumerator ItemOut() {
		yield return StartCoroutine(HideItems());
		
    	ResetButtons();
  	}
	
	IEnumerator WithLoadingIndicator(IEnumerator coroutine) {
		itemLoadingIndicators.SetActive(true);
		yield return StartCoroutine(coroutine);
		itemLoadingIndicators.SetActive(false);
	}
	
  	/// <summary>
  	/// While showingError is set the answer loop disables input; the extra frame lets that loop see
  	/// the flag drop.
  	/// </summary>
  	IEnumerator ShowError(string message) {
		showingError = true;
	    yield return StartCoroutine(messageDialog.DisplayMessage(message));
    	yield return null;
		showingError = false;
  	}
  
	IEnumerator SequenceErrorHandler()
	{
			Exception exceptionThrown = null;
	          // Any exception in the sequence is caught here, logged, and turned into a support
	          // message before returning to the title screen.
	          yield return GameCommon.CoroutineUtils.StartCoroutine(this, Sequence(), ((exception) => { exceptionThrown = exception; }));
	
	          if (exceptionThrown != null)
	          {
	            	string errorMessage;
	            	if (string.IsNullOrEmpty(SessionInfo.instance.supportEmail))
	            	{
	              		errorMessage = string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation."), "U001");
	            	}
	            	else
	            	{
	              		errorMessage = string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact support on {1}."), "U001", SessionInfo.instance.supportEmail);
	            	}

	            	Debug.LogException(exceptionThrown);
	            	yield return StartCoroutine(DisplayErrorAndReturnToTitleScreen(errorMessage));
	          }
	}
  
	IEnumerator Sequence()
	{
		// A resumed session skips the intro image, the start log and the tutorial, and resumes the
		// buffer instead of beginning it.
		if (shouldResume) {
			introImage.gameObject.SetActive(false);
		}
		
		yield return StartCoroutine(DoLevelStart());
		
    	StartCoroutine(AudioUtils.FadeAudioIn(1));
		
    	yield return StartCoroutine(screenFade.FadeIn());
		
		audioManager.PlayFancy(backgroundSound, backgroundVolume, true, 1, 0);
    	UpdateItemNumberText();
		
    	if (!shouldResume)
    	{
      		LogStartOfAptitudeLevel();
      
      		introImage.CrossFadeAlpha(0, introFadeTime, false);
      		yield return new WaitForSeconds(introFadeTime);
      		introImage.gameObject.SetActive(false);
      
      		if (DeviceUtils.IsDesktopOS())
        		yield return StartCoroutine(desktopInstructionsController.ShowInstructions(levelId, 0, null, true));
      		else
        		yield return StartCoroutine(instructionsController.ShowInstructions(levelId, 0, null, true));
      
      		//Begin the buffer
      		yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Begin()));
      		timer.StartTimer();
      		api.Log("timer_started", levelId);
      
			// Reset in case the child pressed buttons during the tutorial.
			answerConfirmed = false;
      
			selectedAnswer = null;
    	}
		else
		{
			yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Resume()));
		}
		
		helpButton.interactable = true;
		
		//run the test
    	while (!itemBuffer.itemsCompleted)
    	{
      		UpdateItemNumberText();
      
      		//bring the symbols in
      		yield return StartCoroutine(ItemIn(itemBuffer.currentItem.values, itemBuffer.currentItem.missingIndex, itemBuffer.currentItem.choices));

			ResetButtons();

			//log the item
			api.Log("item", levelId, itemBuffer.currentItem.id);

			
			//Wait for response now
      		selectedAnswer = null;
      		answerConfirmed = false;
			// Polls each fixed update until an answer is confirmed or the time limit runs out.
			while(!answerConfirmed)
			{
				
				if (showingError)
				{
					DisableInput();
					yield return new WaitUntil(()=>!showingError);
					EnableInput();
				}
				
				// On timeout the loop leaves with answerConfirmed false, so the outer loop ends
				// below without logging a response.
				if (timer.elapsed) {
					LogEndOfAptitudeLevel();
					
					//We've run out of time, so this should be like a
					//default blank item submission
					break;
				}
				
				yield return new WaitForFixedUpdate();
				
			}
			
			if (!answerConfirmed)
				break;
			
			okButton.SetActive(false);
			
			// Value is safe to read here because AnswerConfirmed sets answerConfirmed only when an
			// answer is selected.
			api.Log("item_response", levelId, selectedAnswer.Value);
			itemBuffer.Answer(selectedAnswer.Value);
			
			//tidy up
			yield return StartCoroutine(ItemOut());
			
			// The end of the level is logged before the final advance, and may be logged again
			// once itemsCompleted is true.
			if(itemBuffer.isLastItem)
				LogEndOfAptitudeLevel();
			
			yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Advance()));
			
			//Log end of aptitude level, if we've exhausted all the items
			if(itemBuffer.itemsCompleted)
			{
				LogEndOfAptitudeLevel();
				
				break;
			}
    	}
			
		// Not awaited, so the fade runs alongside the timer stop and buffer end.
		StartCoroutine(HideItems());
		
		helpButton.interactable = false;
		
    	if (timer.elapsed)
    	{
      		api.Log("time_elapsed", levelId);
      		timerTextFlash.enabled = true;
			DisableInput();
    	}
    	else
      		api.Log("items_complete", levelId);

    	// The timer is stopped on both timeout and completion before the buffer is closed.
    	timer.StopTimer();
    	api.Log("timer_stopped", levelId);

    	yield return StartCoroutine(WithLoadingIndicator(itemBuffer.End()));
    
    	//if the child is viewing the help overlay at the end of the session, wait for them to close it before showing the outro
    	while(showingHelp)
      		yield return new WaitForFixedUpdate();

    	yield return new WaitForSeconds(1);
		
		outroImage.gameObject.SetActive(true);
		
		outroImage.CrossFadeAlpha(1, outroFadeTime, false);
    
    	yield return new WaitForSeconds(outroFadeTime + 1);
    
    	StartCoroutine(AudioUtils.FadeAudioOut(audioFadeOutSecs));
    
    	yield return StartCoroutine(screenFade.FadeOut());

    	// The level always reports a single fixed score of 1000 regardless of answers.
    	List<SessionInfo.LevelScoreItem> scoreItems = new List<SessionInfo.LevelScoreItem>()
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
