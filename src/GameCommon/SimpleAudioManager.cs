using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameCommon {
	/// <summary>
	/// Plays clips through AudioSources that it adds to its own object, reusing any that has
	/// stopped.
	/// </summary>
	public class SimpleAudioManager : MonoBehaviour {

		/// <summary>
		/// Controls one playing sound.
		/// </summary>
		public class Handle {
			public readonly AudioSource source;

			public Handle(AudioSource source) {
				this.source = source;
			}

			public float volume {
				get { return source.volume; }
				set { source.volume = value; }
			}

			public bool isPlaying {
				get { return source.isPlaying; }
			}

			public void Stop() {
				source.Stop();
			}
		}

		private readonly List<AudioSource> sources = new List<AudioSource>();
		private readonly HashSet<AudioSource> delayed = new HashSet<AudioSource>();

		/// <summary>
		/// Plays the clip once.
		/// </summary>
		public Handle Play(AudioClip clip, float volume = 1f) {
			return PlayFancy(clip, volume);
		}

		/// <summary>
		/// Plays the clip at the given volume and pitch, looping if asked, after delay seconds.
		/// </summary>
		public Handle PlayFancy(AudioClip clip, float volume = 1f, bool loop = false, float pitch = 1f, float delay = 0f) {
			AudioSource source = FreeSource();
			source.clip = clip;
			source.volume = volume;
			source.loop = loop;
			source.pitch = pitch;
			if (delay > 0f) {
				delayed.Add(source);
				StartCoroutine(PlayAfter(source, delay));
			} else {
				source.Play();
			}
			return new Handle(source);
		}

		private AudioSource FreeSource() {
			foreach (AudioSource source in sources) {
				if (source != null && !source.isPlaying && !delayed.Contains(source)) {
					return source;
				}
			}
			AudioSource added = gameObject.AddComponent<AudioSource>();
			sources.Add(added);
			return added;
		}

		private IEnumerator PlayAfter(AudioSource source, float delay) {
			yield return new WaitForSeconds(delay);
			delayed.Remove(source);
			source.Play();
		}
	}
}
