// Stand-in for the Unity engine that draws nothing and plays no sound: clips with lengths and sources that "play" for that long in game time.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		float seconds;

		// For the host.
		public AudioClip(string name, float length)
		{
			this.name = name;
			seconds = length;
		}

		AudioClip() { }

		public float length { get { return seconds; } }
	}

	// A clip plays for length / pitch seconds of game time from Play; a looping one until Stop.
	public sealed class AudioSource : Behaviour
	{
		AudioClip clipValue;
		float volumeValue = 1f, pitchValue = 1f, panValue;
		bool loopValue;
		[NonSerialized] bool playing;
		[NonSerialized] double startedAt, oneShotsEnd = double.NegativeInfinity;

		public AudioClip clip { get { return clipValue; } set { clipValue = value; } }
		public float volume { get { return volumeValue; } set { volumeValue = value; } }
		public float pitch { get { return pitchValue; } set { pitchValue = value; } }
		public bool loop { get { return loopValue; } set { loopValue = value; } }
		public float pan { get { return panValue; } set { panValue = value; } }

		double Duration(AudioClip c)
		{
			float p = Math.Abs(pitchValue);
			return p == 0f ? double.PositiveInfinity : c.length / p;
		}

		public bool isPlaying
		{
			get
			{
				if (Engine.now < oneShotsEnd) return true;
				if (!playing || clipValue == null) return false;
				return loopValue || Engine.now - startedAt < Duration(clipValue);
			}
		}

		// Position in the clip, in seconds.
		public float time
		{
			get
			{
				if (!playing || clipValue == null) return 0f;
				double t = (Engine.now - startedAt) * Math.Abs(pitchValue);
				if (loopValue && clipValue.length > 0f) t %= clipValue.length;
				return (float)Math.Min(t, clipValue.length);
			}
			set
			{
				float p = Math.Abs(pitchValue);
				startedAt = Engine.now - (p == 0f ? 0.0 : value / p);
			}
		}

		public void Play()
		{
			if (clipValue == null) return;
			playing = true;
			startedAt = Engine.now;
		}

		public void Stop()
		{
			playing = false;
			oneShotsEnd = double.NegativeInfinity;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null) return;
			oneShotsEnd = Math.Max(oneShotsEnd, Engine.now + Duration(clip));
		}
	}
}
