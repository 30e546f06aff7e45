/*
 * Drives the tutorial overlays for the sticky-notes level. Setup disables the help button and
 * fades the item container in. DoInstruction changes the scene for a few instruction indices.
 * CleanUp fades the items out and restores the buttons. Case 8 saves the timer animation's colour
 * and frame rate, and case 9 puts them back, so 9 must run after 8.
 */
using GameCommon;
using GameCommon.Dialogs;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StickyNotesInstructionsActions : InstructionActions
{

	public CanvasGroup itemContainer;
	
	public float itemFadeTime;

	public StickyNotesAnswerButton correctAnswerButton;

	public Image[] wanderingTriangles;
	public Image answerTriangleImage;

	public Button helpButton;

	public UIAnimateGraphicColor timerTextAnimation;

	[Tooltip("Colour to use when showing the example pattern")]
	public Color exampleColour;

	[Tooltip("Colour to flash the timer text when emphesising it")]
	public Color timerTextFlashColour;

	public GameObject okButton;

	private Color originalTimerTextColour;

	private float originalTimerTextFrequency;

	public override void Setup()
	{
    helpButton.GetComponent<Animator>().Play("Disabled");
		StartCoroutine(ShowItems());
	}

  IEnumerator ShowItems() {
    foreach (float lerp in LerpUtils.LerpOverTime(itemFadeTime)) {
      itemContainer.alpha = lerp;

		  yield return new WaitForFixedUpdate();
    }
  }

  IEnumerator HideItems() {
    foreach (float lerp in LerpUtils.LerpOverTime(itemFadeTime)) {
      itemContainer.alpha = 1 - lerp;

		  yield return new WaitForFixedUpdate();
    }
  }

  IEnumerator HighlightTriangle()
  {
	// Lights each of the four triangles for 0.7 seconds in turn, so one full cycle takes 2.8
	// seconds. The loop never ends by itself; the StopAllCoroutines call in case 5 stops it.
	while(true)
	{
		for ( int i = 0 ; i < 4 ; i ++ )
		{
			wanderingTriangles[i%4].color = exampleColour;

			yield return new WaitForSeconds( 0.7f ) ;

			wanderingTriangles[i%4].color = Color.white ;
		}
	}
  }

	public override void DoInstruction(int instructionIndex, InstructionBox instructionBox )
	{
		switch ( instructionIndex )
		{
			case 4 :
				StartCoroutine( HighlightTriangle() );
				break;
			case 5 :
				okButton.SetActive( true ) ;
				// This stops the highlight loop and also any item fade still running. The loop may
				// stop partway through a highlight, so every triangle is set back to white
				// afterwards.
				StopAllCoroutines() ;
				for ( int i = 0 ; i < 4 ; i ++ )
				{
					wanderingTriangles[ i ].color = Color.white ;
				}
				answerTriangleImage.color = exampleColour  ;
				correctAnswerButton.SetHighlighted() ;
				break ;
			case 8 :
				okButton.SetActive( false ) ;
				answerTriangleImage.color = Color.white ;
				correctAnswerButton.SetNormal() ;
				// Saves the first colour and the frame rate so that case 9 can restore them, then
				// flashes the timer text three times a second.
				originalTimerTextColour = timerTextAnimation.colors[ 0 ] ;
				originalTimerTextFrequency = timerTextAnimation.framesPerSecond ;
				timerTextAnimation.framesPerSecond = 3 ;
				timerTextAnimation.colors[ 0 ] = timerTextFlashColour ;
				timerTextAnimation.enabled = true ;
				break ;
			case 9 :
				timerTextAnimation.enabled = false ;
				timerTextAnimation.framesPerSecond = originalTimerTextFrequency ;
				// Once the animation is disabled, the text keeps whatever colour it last applied,
				// so it is set back to white here.
				timerTextAnimation.GetComponent<Text>().color = Color.white ;
				timerTextAnimation.colors[ 0 ] = originalTimerTextColour ;
        helpButton.GetComponent<Animator>().Play("Normal");
				break ;
		}
	}

	public override void CleanUp()
	{
		// The fade-out runs as a coroutine, while the button resets below take effect at once.
		StartCoroutine(HideItems());
    correctAnswerButton.SetNormal();
    helpButton.GetComponent<Animator>().Play("Normal");
	}
}
