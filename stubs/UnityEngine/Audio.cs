// Stand-in for the Unity engine's AudioSource, AudioClip and AudioListener, written from the callers in this
// repository. No sound is made; a source records what it was asked to play.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool loop;
		// Every clip started by Play or PlayOneShot, in order.
		public List<AudioClip> played = new List<AudioClip>();

		public void Play() => played.Add(clip);

		public void Stop() { }

		public void PlayOneShot(AudioClip clip) => played.Add(clip);
		public void PlayOneShot(AudioClip clip, float volumeScale) => played.Add(clip);
	}

	public class AudioListener : Behaviour
	{
		public static bool pause;
		public static float volume = 1;

		internal static void Reset()
		{
			pause = false;
			volume = 1;
		}
	}
}
