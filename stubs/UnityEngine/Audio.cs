// Stand-in for the Unity engine (headless, for running the game's scripts here): AudioSource.
// Nothing is heard; Play records the clip (Engine.Sounds) and playing lasts the clip's length.
using System;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		bool playing;
		double endTime;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float pitch { get; set; } = 1f;
		public float volume { get; set; } = 1f;

		// A non-looping source stops by itself once the clip has played, in game time.
		public bool isPlaying
		{
			get { return playing && (loop || Time.now < endTime); }
		}

		public void Play()
		{
			if (clip == null)
			{
				return;
			}
			playing = true;
			float speed = Math.Abs(pitch);
			endTime = speed > 0f ? Time.now + clip.length / speed : double.MaxValue;
			if (!loop)
			{
				Engine.Sounds.Add(clip.name);
			}
		}

		public void Pause()
		{
			playing = false;
		}

		public void Stop()
		{
			playing = false;
		}
	}
}
