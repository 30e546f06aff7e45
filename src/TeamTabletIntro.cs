/*
 * Pans the game objects up from a zeroed position and then brings in the clouds and the UI, and
 * does the reverse for the outro. Start records the target height before zeroing the position, so
 * Intro must run after Start. Intro waits on the animating flag, which AnimationComplete clears
 * when the iTween pan finishes. It then moves the clouds and fades the UI canvas in. Outro fades
 * the UI out, starts the pan back to zero and returns before that pan ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameCommon;

public class TeamTabletIntro : MonoBehaviour {

	public GameObject clouds;
	public GameObject uiElements;
	public GameObject gameObjects;

	public float fadeInTime;
	public float fadeOutTime;

	public float introPanTime;
	public float outroPanTime;
	
	bool animating;
	float backgroundOrignalPos;
	
	/// <summary>
	/// iTween calls this through the oncomplete message on this object when a pan finishes, which
	/// ends the wait loop in Intro.
	/// </summary>
	void AnimationComplete()
	{
		animating = false;
	}
	
	void Start()
	{
		backgroundOrignalPos = gameObjects.transform.localPosition.y;
		gameObjects.transform.localPosition = Vector3.zero;
		
		uiElements.SetActive(false);
		// Passing true also reaches inactive children, so the throb cannot push the hidden UI
		// above zero alpha.
		foreach (UIAlphaThrob throb in uiElements.GetComponentsInChildren<UIAlphaThrob>(true))
			throb.minAlpha = 0;

		uiElements.SetActive(false);
	}
	
	public IEnumerator Intro() {
		
		iTween.MoveTo( gameObjects,
			iTween.Hash( "y", backgroundOrignalPos, "islocal", true, "time", introPanTime, "easetype", iTween.EaseType.easeOutQuad,
				"oncomplete", "AnimationComplete", "oncompletetarget", gameObject)
		);
		animating = true;
		
		while (animating)
		    yield return new WaitForFixedUpdate();
			
		//then perform the crazy UI fade in magic
		clouds.GetComponent<AutoScrolling>().enabled = false;
		// Scrolling is turned off so that it does not fight this linear move of 200 units down
		// over 5 seconds.
		iTween.MoveBy(clouds, iTween.Hash("y", -200, "time", 5f, "islocal", true, "oncompletetarget", gameObject, "oncompleteparams", clouds, "easetype", iTween.EaseType.linear));

		uiElements.SetActive(true);
		foreach (UIAlphaThrob throb in uiElements.GetComponentsInChildren<UIAlphaThrob>())
			throb.minAlpha = 1;

	    foreach (float lerp in LerpUtils.LerpOverTime(fadeInTime)) {
		    float level = Mathf.Lerp(0, 1, lerp);
		    
		    uiElements.GetComponent<CanvasGroup>().alpha = level;

		    yield return new WaitForFixedUpdate();
	    }
	}

	public IEnumerator Outro()
	{
		//Set up the crazy UI fade out magic first
		clouds.GetComponent<AutoScrolling>().ResetPosition();
		iTween.MoveBy(clouds, iTween.Hash("y", 100, "time", 1f, "islocal", true, "oncompletetarget", gameObject, "oncompleteparams", clouds, "easetype", iTween.EaseType.linear));
		clouds.GetComponent<AutoScrolling>().enabled = true;


		foreach (UIAlphaThrob throb in uiElements.GetComponentsInChildren<UIAlphaThrob>())
			throb.minAlpha = 0;

		foreach (float lerp in LerpUtils.LerpOverTime(fadeInTime))
		{
			float level = Mathf.Lerp(1, 0, lerp);

			uiElements.GetComponent<CanvasGroup>().alpha = level;

			yield return new WaitForFixedUpdate();
		}

		uiElements.SetActive(false);

		//Then bring the background back down
		iTween.MoveTo(gameObjects,
			iTween.Hash("position", Vector3.zero, "islocal", true, "time", outroPanTime, "easetype", iTween.EaseType.easeInQuad,
				"oncomplete", "AnimationComplete", "oncompletetarget", gameObject)
		);
		animating = true;

		// Returns after 60% of the pan time, so the caller carries on while the pan finishes. For
		// example, an outroPanTime of 2 returns after 1.2 seconds.
		yield return new WaitForSeconds(outroPanTime*0.6f);
	}
}
