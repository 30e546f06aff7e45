// Stand-in for the iTween animation library (MoveTo/MoveBy over game time, plain C#).
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Moves a GameObject over "time" game seconds after "delay", along "easetype", in local space when
/// "islocal" is true (linear when no "easetype"); then sends "oncomplete" with "oncompleteparams" to "oncompletetarget" (default the target).
/// </summary>
public class iTween : MonoBehaviour {
	public enum EaseType { linear, easeInQuad, easeOutQuad }

	Hashtable args;
	bool by;

	/// <summary>Moves to "position" (Vector3) or to the given "x"/"y"/"z".</summary>
	public static void MoveTo(GameObject target, Hashtable args) {
		Launch(target, args, false);
	}

	/// <summary>Moves by the given "x"/"y"/"z" ("amount" as Vector3).</summary>
	public static void MoveBy(GameObject target, Hashtable args) {
		Launch(target, args, true);
	}

	/// <summary>Key/value pairs to a Hashtable.</summary>
	public static Hashtable Hash(params object[] args) {
		var table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	static void Launch(GameObject target, Hashtable args, bool by) {
		iTween tween = target.AddComponent<iTween>();
		tween.args = args;
		tween.by = by;
		tween.StartCoroutine(tween.Run());
	}

	IEnumerator Run() {
		bool local = args.Contains("islocal") && (bool) args["islocal"];
		float time = Number("time", 1f);
		float delay = Number("delay", 0f);
		if (delay > 0f) yield return new WaitForSeconds(delay);

		Vector3 start = local ? transform.localPosition : transform.position;
		Vector3 end = by ? start : (args.Contains("position") ? (Vector3) args["position"] : start);
		if (by && args.Contains("amount")) end += (Vector3) args["amount"];
		end.x = by ? end.x + Number("x", 0f) : Number("x", end.x);
		end.y = by ? end.y + Number("y", 0f) : Number("y", end.y);
		end.z = by ? end.z + Number("z", 0f) : Number("z", end.z);
		EaseType ease = args.Contains("easetype") ? (EaseType) args["easetype"] : EaseType.linear;

		float elapsed = 0f;
		while (elapsed < time) {
			yield return null;
			elapsed += Time.deltaTime;
			Place(local, Vector3.Lerp(start, end, Ease(ease, Mathf.Clamp01(elapsed / time))));
		}
		Place(local, end);

		if (args.Contains("oncomplete")) {
			GameObject receiver = args.Contains("oncompletetarget") ? (GameObject) args["oncompletetarget"] : gameObject;
			if (args.Contains("oncompleteparams")) receiver.SendMessage((string) args["oncomplete"], args["oncompleteparams"]);
			else receiver.SendMessage((string) args["oncomplete"]);
		}
		Destroy(this);
	}

	void Place(bool local, Vector3 value) {
		if (local) transform.localPosition = value;
		else transform.position = value;
	}

	float Number(string key, float fallback) {
		return args.Contains(key) ? Convert.ToSingle(args[key]) : fallback;
	}

	static float Ease(EaseType ease, float t) {
		switch (ease) {
			case EaseType.easeInQuad: return t * t;
			case EaseType.easeOutQuad: return 1f - (1f - t) * (1f - t);
			default: return t;
		}
	}
}
