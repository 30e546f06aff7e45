using System;
using System.Collections;
using UnityEngine;

namespace GameCommon {
	public static class AudioUtils {
		/// <summary>
		/// Raises AudioListener.volume from 0 to 1 over the given seconds.
		/// </summary>
		public static IEnumerator FadeAudioIn(float seconds = 1f) {
			foreach (float t in LerpUtils.LerpOverTime(seconds)) {
				AudioListener.volume = t;
				yield return null;
			}
		}

		/// <summary>
		/// Lowers AudioListener.volume from its current level to 0 over the given seconds.
		/// </summary>
		public static IEnumerator FadeAudioOut(float seconds = 1f) {
			float from = AudioListener.volume;
			foreach (float t in LerpUtils.LerpOverTime(seconds)) {
				AudioListener.volume = Mathf.Lerp(from, 0f, t);
				yield return null;
			}
		}

		/// <summary>
		/// Starts newClip looping at volume 0 and passes its handle to onNewHandle, then fades it up
		/// to volume while oldHandle (may be null) fades out, and stops oldHandle.
		/// </summary>
		public static IEnumerator CrossFadeLoops(SimpleAudioManager.Handle oldHandle, AudioClip newClip, SimpleAudioManager audioManager, float seconds, float volume, Action<SimpleAudioManager.Handle> onNewHandle) {
			SimpleAudioManager.Handle newHandle = audioManager.PlayFancy(newClip, 0f, true);
			onNewHandle(newHandle);
			float oldVolume = oldHandle == null ? 0f : oldHandle.volume;
			foreach (float t in LerpUtils.LerpOverTime(seconds)) {
				newHandle.volume = volume * t;
				if (oldHandle != null) {
					oldHandle.volume = oldVolume * (1f - t);
				}
				yield return null;
			}
			if (oldHandle != null) {
				oldHandle.Stop();
			}
		}
	}
}
