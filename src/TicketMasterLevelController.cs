using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// This script controls the game objects and managed the different level sequences.
/// </summary>
[RequireComponent(typeof(ITicketMasterLevelAnimations))]
public class TicketMasterLevelController : PersonalityGameLevel
#region Components

{
 #region Psych variables
 [Header("Psych Variables")]
 //first 15 are always intro trials
 public int numIntroTrialsPerPos = 15;
 //number of mixed trials after the intro trials
 public int numMixedTrials = 50;
 // Stop showing instructions
 public int hideInstructionsAfterSwitches = 3;
 #endregion

 #region Other GameVariables
 [Header("Other Config")]
 public List<SwitchTrialSpec> switchTrials;

 [Serializable]
 public class SwitchTrialSpec
 {
  public int runLength;
  public int quantity;
 }

 // time to wait between trials
 public float trialWaitTime = .5f;
 // time to wait after a trial before starting the next one
 public float betweenTrialsWaitTime = 0.9f;
 //  starting wait time between trials up to the number of intro trial, then linearly decreases to trialWaitTime
 public float maxIntroWaitTime = 3.0f;
 public bool preventButtonMashing;
 public Sprite[] imageGroupA = new Sprite[4];
 public Sprite[] imageGroupB = new Sprite[4];
 public String[] numberGroupA = new String[4];
 public String[] numberGroupB = new String[4];
 #endregion

 #region Game Objects
 [Header("Object References")]
 public GameObject pleaseWaitText;
 public GameObject topItem;
 public GameObject bottomItem;
 public GameObject correct;
 public GameObject incorrect;
 public GameObject error;
 public GameObject topInstruction;
 public GameObject bottomInstruction;
 public Text topItemText;
 public Text bottomItemText;
 public Text remainingText;
 public Button yesButton;
 public Button noButton;
 public InstructionController instructions;
 public GameCommon.ScreenFade screenFade;

 [Header("Desktop")]
 public InstructionController desktopInstructions;
 public GameObject desktopObjects;
 public KeyboardKey leftKeyboardUIKey, rightKeyboardUIKey;
 public GameCommon.Dialogs.PressKeysToContinueDialog desktopStartGameDialog;
 public Text[] countdownTexts;
 public KeyCode desktopYesKey;
 public KeyCode desktopNoKey;
 #endregion

 #region Sounds
 [Header("Audio")]
 [Range(0, 1)] public float backgroundVolume = 1;
 public AudioClip backgroundSound;
 public AudioClip successSound;
 public AudioClip errorSound;
 public AudioClip slowSound;
 public AudioClip desktopCountdownSound;
 public GameCommon.SimpleAudioManager audioManager;
 #endregion
 #endregion

 #region Private Local Vars
 private GameMetricsApi.IAPI api;
 private int? selectedAnswer;
 private bool gameStarted;
 private bool wasEarly;
 private bool wasLate;
 private bool expectingInput;
 private int trialsLeft;
 private TicketMasterTrial.Position current_position;
 private ITicketMasterLevelAnimations levelAnimations;
 #endregion

 /// <summary>
 /// Builds the whole trial order. The arguments are top intro count, bottom intro count, mixed
 /// trials that are not switch runs, and a map from run length to how many runs of that length.
 /// </summary>
 public delegate List<TicketMasterTrial> TrialListFactory(int numTopIntroTrials, int numBottomIntroTrials, int numMainRepeatTrials, IDictionary<int, int> mainSwitchTrialRuns);
 public TrialListFactory trialListFactory = new TicketMasterTrialsFactory().Generate;

 /// <summary>
 /// Start is called on the frame when a script is enabled just before any of the Update methods are called the first time.
 /// </summary> 
 public override void Start()
 {
  base.Start();
  levelAnimations = GetComponent<ITicketMasterLevelAnimations>();
  #region Set Answers Unclickable and Invisible
  // Makes all the answers images invisible and unclickable until the trial starts
  topItem.SetActive(false);
  bottomItem.SetActive(false);
  topInstruction.SetActive(false);
  bottomInstruction.SetActive(false);
  #endregion
  if (GameCommon.DeviceUtils.IsDesktopOS())
  {
   yesButton.gameObject.SetActive(false);
   noButton.gameObject.SetActive(false);
   desktopObjects.gameObject.SetActive(true);
   foreach (KeyboardKey key in desktopObjects.GetComponentsInChildren<KeyboardKey>())
    key.Disabled = true;
  }

  StartCoroutine(GameSequence());
 }

 public void Update()
 {
  if(GameCommon.DeviceUtils.IsDesktopOS()){
   // Q answers 1 and P answers 0. These keys are fixed here, apart from desktopYesKey and
   // desktopNoKey.
   if(Input.GetKeyDown(KeyCode.Q)){
    ButtonMashCheck();
    selectedAnswer = 1;
   }
   if(Input.GetKeyDown(KeyCode.P)){
    ButtonMashCheck();
    selectedAnswer = 0;
   }
  }
 }

 public void AnswerSelected(int answer)
 {
  ButtonMashCheck();
  selectedAnswer = answer;
 }

 private void UpdateRemainingText(int remaining)
 {
  remainingText.text = string.Format(GameCommon.I18n._("lbl", "Remaining: {0}"), remaining);
 }

 /// <summary>
 /// Start all the sequences for the Personality Game
 /// </summary> 
 private IEnumerator GameSequence()
 {
  audioManager.PlayFancy(backgroundSound, backgroundVolume, true, 1, 0);
  // wait for the completion of the initial Level anim
  yield return StartCoroutine(DoLevelStart());

  api = SCAPI.personalityInstance;
  Dictionary<int, int> switchTrialSpecs = new Dictionary<int, int>();
  var numSwitchTrials = 0;
  foreach (var spec in switchTrials)
  {
   numSwitchTrials += spec.quantity * spec.runLength;
   // Dictionary.Add throws on a duplicate key, so two specs with the same runLength stop the
   // sequence here.
   switchTrialSpecs.Add(spec.runLength, spec.quantity);
  }
  // The repeat count is the mixed total minus the trials in switch runs. For example, with 50
  // mixed trials and specs {1:10, 2:5} that is 20 switch trials, which leaves 30. The generator
  // throws if this result is below the number of runs (15 here), and also throws if switchTrials
  // is empty.
  List<TicketMasterTrial> trials = trialListFactory(numIntroTrialsPerPos, numIntroTrialsPerPos,
                           numMixedTrials - numSwitchTrials, switchTrialSpecs);
  UpdateRemainingText(trials.Count);

  StartCoroutine(GameCommon.AudioUtils.FadeAudioIn(1));
  yield return screenFade.FadeIn();

  yield return StartCoroutine(levelAnimations.LevelIntro());

  if (this.instructions != null)
  {
   // Show instructions at start of level
   yield return StartCoroutine((GameCommon.DeviceUtils.IsDesktopOS() ? desktopInstructions : instructions).ShowInstructions("ticketmaster"));
  }

  #region Question Sequence

  if(GameCommon.DeviceUtils.IsDesktopOS()){
   topItem.SetActive(false);
   leftKeyboardUIKey.gameObject.SetActive(true);
   rightKeyboardUIKey.gameObject.SetActive(true);

   StartCoroutine(leftKeyboardUIKey.StartDemo(.4f));
   StartCoroutine(rightKeyboardUIKey.StartDemo(.4f));

   yield return StartCoroutine(desktopStartGameDialog.DisplayMessage());
   
   leftKeyboardUIKey.StopDemo();
   rightKeyboardUIKey.StopDemo();

   foreach (var txt in countdownTexts)
    txt.gameObject.SetActive(true);

   for (var i = 0;  i < 3; i++){
    foreach (var txt in countdownTexts)
     txt.text = (3 - i).ToString();
    audioManager.Play(desktopCountdownSound);
    yield return new WaitForSeconds(1f);
   }

   foreach (var txt in countdownTexts)
    txt.gameObject.SetActive(false);
   yield return new WaitForSeconds(.5f);
   
   foreach(var key in desktopObjects.GetComponentsInChildren<KeyboardKey>()) 
    key.Disabled = false;
  }
  else{
   yesButton.interactable = true;
   noButton.interactable = true;
  }

  // Starts at TOP so that the first top intro trials do not count as a switch.
  var previousPosition = TicketMasterTrial.Position.TOP;
  var switchCount = 0;

  var correctCount = 0;
  
  UpdateRemainingText(trials.Count);
  gameStarted = true;
  foreach (int trialNum in Enumerable.Range(0, trials.Count))
  {   
   var currentTrial = trials[trialNum];
   // This is the count of trials left including the current one. ButtonMashCheck subtracts one
   // from it when a press comes too early.
   trialsLeft = trials.Count - trialNum;

   // Position hints show only until the position has changed hideInstructionsAfterSwitches times.
   // The count is taken before this trial's own switch is added.
   topInstruction.SetActive(currentTrial.position == TicketMasterTrial.Position.TOP && switchCount < hideInstructionsAfterSwitches);
   bottomInstruction.SetActive(currentTrial.position == TicketMasterTrial.Position.BOTTOM && switchCount < hideInstructionsAfterSwitches);

   if (currentTrial.position != previousPosition)
   {
    switchCount++;
    previousPosition = currentTrial.position;
   }

   current_position = currentTrial.position;
         
   yield return new WaitForSeconds(betweenTrialsWaitTime);
   api.Log("new_trial", levelId, trialNum);

   var item = currentTrial.position == TicketMasterTrial.Position.TOP ? topItem : bottomItem;
   var itemText = currentTrial.position == TicketMasterTrial.Position.TOP ? topItemText : bottomItemText;
   var numGroup = currentTrial.numberGroup == TicketMasterTrial.Group.A ? numberGroupA : numberGroupB;
   var imgGroup = currentTrial.imageGroup == TicketMasterTrial.Group.A ? imageGroupA : imageGroupB;
   // Load the next question
   api.Log("trial_pos", levelId, (int) currentTrial.position);
   api.Log("trial_image_group", levelId, (int) currentTrial.imageGroup);
   api.Log("trial_number_group", levelId, (int) currentTrial.numberGroup);
   api.Log("trial_image_num", levelId, currentTrial.imageType);
   // Logs the numeric value of the first character of the displayed number string. A non-digit
   // gives -1.
   api.Log("trial_number", levelId, (int) Char.GetNumericValue(numGroup[currentTrial.numberType][0]));
   // Change the image for the next question with its predetermined image from the Main Game Controller.
   item.GetComponent<Image>().sprite = imgGroup[currentTrial.imageType];
   item.GetComponent<Image>().SetNativeSize();
   // Change the text for the next question.
   itemText.text = numGroup[currentTrial.numberType];

   // clear answer, before input is expected, so a press while the symbol shows counts
   selectedAnswer = null;
   wasLate = false;
   expectingInput = true;
   // don't show stimulus  if they responded before stimulus appeared
   if (!wasEarly)
    yield return StartCoroutine(levelAnimations.ShowSymbol(currentTrial.position));

   var startTime = Time.time;
   // time to wait for the response
   var waitTime = 0f;
   // From trial numIntroTrialsPerPos onward, the lerp factor is clamped to 0..1. It is 0 at
   // trialNum numIntroTrialsPerPos and reaches 1 at twice that. With 15 per position, trial 14
   // waits about 0.67s, trial 15 waits 3.0s, trial 22 about 1.83s, and trials 30 and later 0.5s.
   if(trialNum >= numIntroTrialsPerPos){
    // if it's past all the intro trials now - start fixed response period
    waitTime = Mathf.Lerp(maxIntroWaitTime, trialWaitTime, ((float)trialNum-numIntroTrialsPerPos)/numIntroTrialsPerPos);
   }
   else{
    // if it's still intro trials - start with a very slow wait time and linearly approach the trialWaitTime
    waitTime = Mathf.Lerp(maxIntroWaitTime, trialWaitTime, (float)trialNum/numIntroTrialsPerPos);
   }
   // Wait for answer, which is set by button listener (AnswerSelected)
   while (!selectedAnswer.HasValue)
   {
    // character hasn't seen the symbol
    // and ran out of time
    if ((Time.time - startTime) > waitTime)
     break;
    // Polls once per physics step. The answer arrives from Update or a button listener, not from
    // this loop.
    yield return new WaitForFixedUpdate();
   }
   expectingInput = false;
   // An early trial already lowered the counter in ButtonMashCheck, so it is not lowered a second
   // time here.
   if (!wasEarly)
    UpdateRemainingText(trials.Count - trialNum - 1);

   Result result;
   if (wasEarly)
    result = Result.EARLY;
   else if (!selectedAnswer.HasValue)
   {
    wasLate = true;
    result = Result.MISSED;
   }
   else if (currentTrial.position == TicketMasterTrial.Position.TOP)
    if ((currentTrial.numberGroup == TicketMasterTrial.Group.A && selectedAnswer == 1) ||
     (currentTrial.numberGroup == TicketMasterTrial.Group.B && selectedAnswer == 0))
     result = Result.CORRECT;
    else
     result = Result.INCORRECT;
   else
    if ((currentTrial.imageGroup == TicketMasterTrial.Group.A && selectedAnswer == 1) ||
     (currentTrial.imageGroup == TicketMasterTrial.Group.B && selectedAnswer == 0))
     result = Result.CORRECT;
    else
     result = Result.INCORRECT;

   if (result == Result.CORRECT)
   {
    yield return StartCoroutine(levelAnimations.ShowCorrect(currentTrial.position));
    audioManager.Play(successSound);
    api.Log("correct", levelId);
    correctCount++;
   }
   else if (result == Result.INCORRECT)
   {
    // Pause and display the Incorrect symbol on the screen.
    yield return StartCoroutine(levelAnimations.ShowIncorrect(currentTrial.position));
    audioManager.Play(errorSound);
    api.Log("incorrect", levelId);
   }
   else if (result == Result.EARLY)
   {
	api.Log("early", levelId);
   }
   else
   {
    audioManager.Play(slowSound);
	yield return StartCoroutine(levelAnimations.ShowError(GameCommon.I18n._("msg", "Too\nSlow"), currentTrial.position));
    api.Log("missed", levelId);
   }

   yield return new WaitForSeconds(betweenTrialsWaitTime);
   yield return StartCoroutine(levelAnimations.HideSymbol(currentTrial.position));
   // The early flag is cleared only after the trial finishes, so it covers this trial and no later
   // one.
   wasEarly = false;
   expectingInput = false;
  }
  
  UpdateRemainingText(0);

  #endregion
  #region Ending Sequence

  // wait for any animations or effect on the ending of the level
  yield return StartCoroutine(levelAnimations.LevelOutro());

  StartCoroutine(GameCommon.AudioUtils.FadeAudioOut(1));
  yield return screenFade.FadeOut();

  // Correct answers are worth 500 points in total across all trials. For example, 15 per position
  // and 50 mixed trials make 80 trials, so each correct answer is worth 6.25 points and the result
  // is truncated to an int.
  var pointsPerCorrect = 500f / (numIntroTrialsPerPos * 2 + numMixedTrials);
  var scoreItems = new List<SessionInfo.LevelScoreItem> { new SessionInfo.LevelScoreItem { name = GameCommon.I18n._("lbl", "Level Completed"), score = 500 },
                       new SessionInfo.LevelScoreItem { name = GameCommon.I18n._("lbl", "Correct Answers"), quantityHundredths = correctCount*100, score = (int)(pointsPerCorrect*correctCount) }
     };
  yield return StartCoroutine(DoLevelEnd(pleaseWaitText, scoreItems));
  #endregion
 }


 private bool ButtonMashCheck()
 {

  if (!preventButtonMashing)
   return false;

  // A press counts as too early only after the game has started, outside the answer window, with
  // no early or late flag already set on this trial, and while no correct or incorrect feedback is
  // visible. Every other press is ignored here. The caller still records it as the answer.
  if (gameStarted && !wasEarly && !wasLate && !expectingInput && !correct.activeSelf && !incorrect.activeSelf)
  {
   StartCoroutine(levelAnimations.ShowError(GameCommon.I18n._("msg", "Too\nEarly"), current_position));
   wasEarly = true;
   audioManager.Play(slowSound);
   // The remaining count shown drops as if this trial were finished, since it will be scored
   // EARLY.
   UpdateRemainingText(trialsLeft - 1);
   return true;
  }
  return false;
 }

 private enum Result
 {
  CORRECT, INCORRECT, MISSED, EARLY
 }

}

/// <summary>
/// This is one trial: where the symbol appears, which groups the image and number come from, and
/// the indices into the four-entry arrays.
/// </summary>
public class TicketMasterTrial
{
 public enum Position { TOP, BOTTOM }
 public enum Group { A, B }
 public enum Answer { NO, YES }

 public Position position;
 public Group imageGroup;
 public Group numberGroup;
 public int imageType;
 public int numberType;

 // just for debugging
 override public String ToString()
 {
  return string.Format("Trial[ position:{0}, imageGroup:{1}, numberGroup:{2}, imageType:{3}, numberType:{4}]", position, imageGroup, numberGroup, imageType, numberType);
 }
}

/// <summary>
/// Builds the trial order. All top intro trials come first, then all bottom intro trials, then
/// switch runs with same-position repeat trials scattered between them.
/// </summary>
public class TicketMasterTrialsFactory
{
 private System.Random random;

 /// <summary>
 /// Pass a seeded Random to get a reproducible order.
 /// </summary>
 public TicketMasterTrialsFactory(System.Random random = null)
 {
  if (random == null)
   random = new System.Random();
  this.random = random;
 }

 // <summary>
 //     Generates a random list of TicketMasterTrials
 // </summary>
 // <param name="numTopIntroTrials">Number of trials before the start of the game where only the top part is shown</param>
 // <param name="numBottomIntroTrials">Number of trials before the start of the game where only the bottom part is shown</param>
 // <param name="numMainRepeatTrials">Number of trials where the same item (top or bottom) is shown</param>
 // <param name="mainSwitchTrialRuns">
 //     A dictionary of main game switch runs, with the run length being the key and the frequency being the value
 //     Example: {1:30} means the the order of items shown will stay the same for 1 trial and then change 30 times
 // </param>
public List<TicketMasterTrial> Generate(int numTopIntroTrials, int numBottomIntroTrials, int numMainRepeatTrials, IDictionary<int, int> mainSwitchTrialRuns)
 {
  if (numTopIntroTrials < 1)
   throw new ArgumentOutOfRangeException("numTopIntroTrials", numTopIntroTrials, "Must be >= 1");

  if (numBottomIntroTrials < 1)
   throw new ArgumentOutOfRangeException("numBottomIntroTrials", numBottomIntroTrials, "Must be >= 1");

  if (mainSwitchTrialRuns == null)
   throw new ArgumentNullException("mainSwitchTrialRuns");

  if (numMainRepeatTrials < 0)
   throw new ArgumentOutOfRangeException("numMainRepeatTrials", numMainRepeatTrials, "Must be >= 0");


  int numMainSwitchRuns = 0;
  // validate
  foreach (var pair in mainSwitchTrialRuns)
  {
   if (pair.Key < 1)
    throw new ArgumentOutOfRangeException("mainSwitchTrialRuns", "Run lengths must be >= 1");
   if (pair.Value < 1)
    throw new ArgumentOutOfRangeException("mainSwitchTrialRuns", "Run quantities must be >= 1");
   // This totals the number of runs, not the trials inside them. It is compared with the repeat
   // count below.
   numMainSwitchRuns += pair.Value;
  }

  if (numMainSwitchRuns == 0)
   throw new ArgumentOutOfRangeException("mainSwitchTrialRuns", "Num main switch trials must be >= 1");

  // Every gap before a run needs at least one repeat trial, so there must be at least as many
  // repeats as runs.
  if (numMainRepeatTrials < numMainSwitchRuns)
   throw new ArgumentOutOfRangeException("numMainRepeatTrials", numMainRepeatTrials, "Must be >= total switch trial runs");


  // build empty lists
  List<int> mainSwitchRunLengths = new List<int>();
  // fill switch runs list where every run length of key is repeated value number of times 
  foreach (int runLength in mainSwitchTrialRuns.Keys)
   foreach (int i in Enumerable.Range(0, mainSwitchTrialRuns[runLength]))
    mainSwitchRunLengths.Add(runLength);

  // each list can hold one of the main swich trials until it becomes a repeat trial
  List<TicketMasterTrial>[] oneOfMainSwitchTrials = new List<TicketMasterTrial>[mainSwitchRunLengths.Count];
  for (int i = 0; i < oneOfMainSwitchTrials.Length; i++)
   oneOfMainSwitchTrials[i] = new List<TicketMasterTrial>();

  // all lists that actual could have main switch trial lists from the array above
  List<TicketMasterTrial>[] allMainSwitchLists = new List<TicketMasterTrial>[mainSwitchRunLengths.Count + 1];
  for (int i = 0; i < allMainSwitchLists.Length; i++)
   allMainSwitchLists[i] = new List<TicketMasterTrial>();

  // shuffle so that the random run lengths order changes  
  GameCommon.RandomUtils.ShuffleList(mainSwitchRunLengths);

  // make first trial a top
  bool nextIsTop = true;

  // Make main switch at the position of each of the lists in "oneOfMainSwitchTrials" array 
  // the number of times that is specifec by the length of the lists
  for (int i = 0; i < oneOfMainSwitchTrials.Length; i++)
  {
   // The lengths were shuffled above, so taking them from the front gives a random order of runs.
   int runLength = mainSwitchRunLengths[0];
   mainSwitchRunLengths.RemoveAt(0);
   for (int j = 0; j < runLength; j++)
   {
    oneOfMainSwitchTrials[i].Add(MakeTrial(nextIsTop));
    // Position alternates on every trial inside a run, and this carries on across runs. So a run
    // of length 1 holds a single trial, and the next run starts on the opposite side.
    nextIsTop = !nextIsTop; // only switch after one trial of each main switch run
   }
  }

  // repeat trials lists goes before all lists that have a single switch trial
  // add all of the duplicate list   
  int repeatTrialsLeft = numMainRepeatTrials;
  // Every gap except the last gets one repeat trial first, so each run is preceded by at least one
  // trial.
  for (int i = 0; i < allMainSwitchLists.Length - 1; i++)
  {
   // A repeat trial uses the same position as the end of the run before it. The gap before the
   // first run copies BOTTOM, which matches the last intro trial.
   bool lastWasTop = i == 0 ? false : LastWasTop(oneOfMainSwitchTrials[i - 1]);
   allMainSwitchLists[i].Add(MakeTrial(lastWasTop));
   repeatTrialsLeft--;
  }

  // add a repeat for repeats left but not last list
  // last list goes only last
  while (repeatTrialsLeft > 0)
  {
   // The leftover repeats go into random gaps. This includes the final gap after the last run,
   // which can only be filled here.
   int index = random.Next(allMainSwitchLists.Length);
   bool lastWasTop = index == 0 ? false : LastWasTop(oneOfMainSwitchTrials[index - 1]);
   allMainSwitchLists[index].Add(MakeTrial(lastWasTop));
   repeatTrialsLeft--;
  }

  // add intro list
  var introTrials = new List<TicketMasterTrial>();
  foreach (int i in Enumerable.Range(0, numTopIntroTrials))
   introTrials.Add(MakeTrial(top: true));

  foreach (int i in Enumerable.Range(0, numBottomIntroTrials))
   introTrials.Add(MakeTrial(top: false));

  var allTrials = new List<TicketMasterTrial>();
  allTrials.AddRange(introTrials);

  // go though the lists and append the repeats first then the run to the allTrials list
  for (int i = 0; i < oneOfMainSwitchTrials.Length; i++)
  {
   allTrials.AddRange(allMainSwitchLists[i]);
   allTrials.AddRange(oneOfMainSwitchTrials[i]);
  }
  // append the last bunch to the end
  allTrials.AddRange(allMainSwitchLists[allMainSwitchLists.Length - 1]);

  // return the switch trial shuffle with the intro in the start
  return allTrials;
 }

 private bool LastWasTop(List<TicketMasterTrial> list)
 {
  // This needs a non-empty list. Every run list has at least one trial because run lengths are 1
  // or more.
  var lastTrial = list[list.Count - 1];
  return lastTrial.position == TicketMasterTrial.Position.TOP;
 }

 /// <summary>
 /// Picks the image group, number group and both indices at random. The indices 0..3 match the
 /// four-entry arrays in the controller.
 /// </summary>
 private TicketMasterTrial MakeTrial(bool top)
 {
  return new TicketMasterTrial
  {
   position = top ? TicketMasterTrial.Position.TOP : TicketMasterTrial.Position.BOTTOM,
   imageGroup = (TicketMasterTrial.Group)random.Next(2),
   numberGroup = (TicketMasterTrial.Group)random.Next(2),
   imageType = random.Next(4),
   numberType = random.Next(4)
  };
 }
}
