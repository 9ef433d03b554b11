using UnityEngine;
using System.Collections.Generic;

public class GAudio : MonoBehaviour {

	public static GAudio Instance {get; private set;}

	/// <summary>
	/// Songs, by the numbers that PlayMusic and the maps use.
	/// </summary>
	public AudioClip[] MUSIC;

	/// <summary>
	/// Sound effects, by the numbers that PlaySFX and the map scripts use.
	/// </summary>
	public AudioClip[] SFX;

	/// <summary>
	/// Set from the options and kept across scenes. Every volume given to this class is scaled by
	/// one of them.
	/// </summary>
	static float musicVolume = 1f;
	static float effectsVolume = 1f;

	/// <summary>
	/// The song playing now, and the one it replaced while a fade takes it out.
	/// </summary>
	AudioSource music;
	AudioSource oldMusic;
	float musicLevel;
	float musicFrom;
	float musicTo;
	float oldLevel;
	float fadeTime;
	float fadeElapsed;

	/// <summary>
	/// Effect channels. A new channel is added whenever every channel is busy.
	/// </summary>
	List<AudioSource> channels = new List<AudioSource>();

	void Awake () {
		if (Instance == null) {
			Instance = this;
		} else {
			Debug.Log("There are multiple instances of the GAudio engine in the scene.");
		}
		music = gameObject.AddComponent<AudioSource>();
		music.loop = true;
		oldMusic = gameObject.AddComponent<AudioSource>();
		oldMusic.loop = true;
	}

	void OnDestroy () {
		if (Instance == this) {
			Instance = null;
		}
	}

	void Update () {
		if (fadeElapsed < fadeTime) {
			fadeElapsed += Time.deltaTime;
			float t = Mathf.Clamp(fadeElapsed / fadeTime, 0f, 1f);
			musicLevel = Mathf.Lerp(musicFrom, musicTo, t);
			if (t >= 1f) {
				oldMusic.Stop();
			}
			music.volume = musicLevel * musicVolume;
			oldMusic.volume = Mathf.Lerp(oldLevel, 0f, t) * musicVolume;
		}
	}

	/// <summary>
	/// Plays song index at volume (0 to 1), reaching it over fade seconds. A different song fades
	/// in from silence while the old one fades out; with no fade the old one stops at once. The
	/// song already playing is not restarted, only brought to the new volume.
	/// </summary>
	public void PlayMusic (int index, float volume = 1f, float fade = 0f) {
		if (music.clip != MUSIC[index] || !music.isPlaying) {
			AudioSource swap = oldMusic;
			oldMusic = music;
			music = swap;
			oldLevel = musicLevel;
			music.clip = MUSIC[index];
			musicLevel = 0f;
			music.volume = 0f;
			music.Play();
		}
		musicFrom = musicLevel;
		musicTo = volume;
		fadeTime = fade;
		fadeElapsed = 0f;
		if (fade <= 0f) {
			oldMusic.Stop();
			musicLevel = volume;
			music.volume = musicLevel * musicVolume;
		}
	}

	public void StopMusic () {
		music.Stop();
		oldMusic.Stop();
		fadeTime = 0f;
	}

	/// <summary>
	/// Plays effect index. pitchRange spreads the pitch at random by up to half of it either way,
	/// pan runs from -1 (left) to 1 (right). layer 0 cuts off this same effect if it is still
	/// playing; otherwise it plays over whatever sounds.
	/// </summary>
	public void PlaySFX (int index, float volume = 1f, float pitch = 1f, float pitchRange = 0f, float pan = 0f, int layer = 1) {
		Play(index, volume, pitch, pitchRange, pan, layer != 0, false);
	}

	public void PlaySFX (int index, float volume, float pitch, float pitchRange, float pan, bool layer) {
		Play(index, volume, pitch, pitchRange, pan, layer, false);
	}

	public void PlaySFX (GSFX sound, float volume, float pitch, float pitchRange) {
		Play((int)sound, volume, pitch, pitchRange, 0f, true, false);
	}

	/// <summary>
	/// As PlaySFX, but the effect repeats until StopAllSounds.
	/// </summary>
	public void LoopSFX (int index, float volume, float pitch, float pitchRange, float pan) {
		Play(index, volume, pitch, pitchRange, pan, true, true);
	}

	/// <summary>
	/// True while any effect plays, loops included. Music does not count.
	/// </summary>
	public bool SoundIsPlaying () {
		foreach (AudioSource channel in channels) {
			if (channel.isPlaying) {
				return true;
			}
		}
		return false;
	}

	public void StopAllSounds () {
		foreach (AudioSource channel in channels) {
			channel.Stop();
		}
	}

	/// <summary>
	/// Both from 0 to 1. The song playing takes the new music volume at once; effects take the new
	/// volume from their next play.
	/// </summary>
	public void SetGlobalVolumes (float musicVol, float effectsVol) {
		musicVolume = musicVol;
		effectsVolume = effectsVol;
		music.volume = musicLevel * musicVolume;
	}

	void Play (int index, float volume, float pitch, float pitchRange, float pan, bool layer, bool loop) {
		AudioClip clip = SFX[index];
		AudioSource free = null;
		foreach (AudioSource channel in channels) {
			if (!layer && channel.isPlaying && channel.clip == clip) {
				channel.Stop();
			}
			if (free == null && !channel.isPlaying) {
				free = channel;
			}
		}
		if (free == null) {
			free = gameObject.AddComponent<AudioSource>();
			channels.Add(free);
		}
		free.clip = clip;
		free.volume = volume * effectsVolume;
		free.pitch = pitch + Random.Range(-0.5f, 0.5f) * pitchRange;
		free.pan = pan;
		free.loop = loop;
		free.Play();
	}
}
