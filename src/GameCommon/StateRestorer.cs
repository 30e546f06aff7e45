/*
 * Records property values so that a batch of UI and GameObject changes can be undone with one
 * call. Each Save reads the current value through a getter and pushes a closure that writes it
 * back. The overloads that take a new value save first and then apply it. Restore pops and runs
 * the closures last-in first-out, which empties the stack.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon {

public class StateRestorer {
	
	Stack<Action> restorations = new Stack<Action>();
	
	public StateRestorer() {}

	/// <summary>
	/// The value is read now, not at restore time; for reference types only the reference is kept.
	/// </summary>
	public void Save<T>(Func<T> getter, Action<T> setter) {
		T originalVal = getter.Invoke();
		restorations.Push(() => setter.Invoke(originalVal));
	}

	/// <summary>
	/// Order matters: setting before saving would record the new value.
	/// </summary>
	public void Save<T>(Func<T> getter, Action<T> setter, T newValue) {
		Save(getter, setter);
		setter.Invoke(newValue);
	}
	
	// Text stuff

	public void SaveText(Text textObj) {
		Save(() => textObj.text, (v) => textObj.text = v);
	}
	
	public void SaveText(Text textObj, string newValue) {
		SaveText(textObj);
		textObj.text = newValue;
	}
	
	// Color stuff

	public void SaveAlpha(Graphic gObj) {
		// Only the alpha component is saved, and it is written back through
		// ColourUtils.ChangeAlpha.
		Save(() => gObj.color.a, (v) => ColourUtils.ChangeAlpha(gObj, v));
	}

	public void SaveAlpha(Graphic gObj, float newValue) {
		SaveAlpha(gObj);
		ColourUtils.ChangeAlpha(gObj, newValue);
	}
	
	// Display stuff
	
	public void SaveInteractable(Selectable selObj) {
		Save(() => selObj.interactable, (v) => selObj.interactable = v);
	}
	
	public void SaveInteractable(Selectable selObj, bool newValue) {
		SaveInteractable(selObj);
		selObj.interactable = newValue;
	}


	public void SaveActive(GameObject gmObj) {
		Save(() => gmObj.activeSelf, (v) => gmObj.SetActive(v));
	}
	
	public void SaveActive(GameObject gmObj, bool newValue) {
		SaveActive(gmObj);
		gmObj.SetActive(newValue);
	}
	
	
	public void SaveEnabled(Behaviour bhObj) {
		Save(() => bhObj.enabled, (v) => bhObj.enabled = v);
	}
	
	public void SaveEnabled(Behaviour bhObj, bool newValue) {
		SaveEnabled(bhObj);
		bhObj.enabled = newValue;
	}	
	
	
	/// <summary>
	/// Saves the active state of the component's GameObject, not the component's enabled flag.
	/// </summary>
	public void SaveActive(Component cpObj) {
		SaveActive(cpObj.gameObject);
	}
	
	public void SaveActive(Component cpObj, bool newValue) {
		SaveActive(cpObj);
		cpObj.gameObject.SetActive(newValue);
	}
	

	public void SaveDimAmount(UIDimmable dimObj) {
		Save(() => dimObj.dimAmount, (v) => dimObj.dimAmount = v);
	}
	
	public void SaveDimAmount(UIDimmable dimObj, float newValue) {
		SaveDimAmount(dimObj);
		dimObj.dimAmount = newValue;
	}

	/// <summary>
	/// Runs in the reverse order of saving, so a property saved twice ends at the value recorded
	/// first; afterwards the stack is empty, so a second call does nothing.
	/// </summary>
	public void Restore() {
        while (restorations.Count > 0) {
            restorations.Pop().Invoke();
        }
    }

}

}
