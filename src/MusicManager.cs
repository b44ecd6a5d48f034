/*
 * Keeps one persistent MusicManager, which owns one AudioSource for music and grows pools of extra
 * sources for one-shot effects and loops. Music volume is musicLevel times AudioManager's
 * soundtrack volume. It is set when a clip starts, by Update each frame, and by the fade coroutine
 * while a fade runs. Only one fade runs at a time, and PlayMusic cancels it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the music and the sound effects at AudioManager's volumes.
/// </summary>
public class MusicManager : MonoBehaviour
{
	private static MusicManager instance = null;
	/// <summary>
	/// Without a MusicManager in the scene, the first call creates a hidden one. AddComponent runs
	/// its Awake at once, which registers it and marks it DontDestroyOnLoad.
	/// </summary>
	public static MusicManager Instance
	{
		get
		{
			if (MusicManager.instance == null)
			{
				MusicManager.instance = FindObjectOfType<MusicManager>();
				if (MusicManager.instance == null)
				{
					MusicManager.instance = new GameObject("MusicManager") { hideFlags = HideFlags.HideAndDontSave }.AddComponent<MusicManager>();
				}
			}
			return MusicManager.instance;
		}
	}

	private AudioSource musicSource;
	// Level of the music between 0 and 1, before the soundtrack volume applies.
	private float musicLevel = 1.0f;
	private Coroutine fadeRoutine;

	private List<AudioSource> effectSources = new List<AudioSource>();
	private List<AudioSource> loopSources = new List<AudioSource>();

	public bool Mute
	{
		get
		{
			return AudioManager.Instance.SoundTrackVolume == 0;
		}
	}

	public bool MuteEffects
	{
		get
		{
			return AudioManager.Instance.SoundEffectsVolume == 0;
		}
	}

	public void Awake()
	{
		// A second MusicManager destroys its whole GameObject, so only the first one survives.
		if (MusicManager.instance != null && MusicManager.instance != this)
		{
			Destroy(gameObject);
			return;
		}
		MusicManager.instance = this;
		DontDestroyOnLoad(gameObject);

		musicSource = gameObject.AddComponent<AudioSource>();
	}

	public void Update()
	{
		// Follows the soundtrack volume, which the mute toggle changes at any time.
		if (fadeRoutine == null && musicSource != null && musicSource.isPlaying)
		{
			// Skipped during a fade, since the fade coroutine sets the volume itself each frame.
			musicSource.volume = musicLevel * AudioManager.Instance.SoundTrackVolume;
		}
	}

	public void PlayMusic(AudioClip music, bool repeat)
	{
		Debug.Log("MusicManager - PlayMusic() " + (music != null ? music.name : "null") + " repeat=" + repeat);
		StopFade();
		musicSource.clip = music;
		musicSource.loop = repeat;
		musicSource.volume = musicLevel * AudioManager.Instance.SoundTrackVolume;
		musicSource.Play();
	}

	public void FadeMusic(float volume, float duration)
	{
		StopFade();
		fadeRoutine = StartCoroutine(FadeMusicRoutine(volume, duration));
	}

	private void StopFade()
	{
		if (fadeRoutine != null)
		{
			StopCoroutine(fadeRoutine);
			fadeRoutine = null;
		}
	}

	private IEnumerator FadeMusicRoutine(float volume, float duration)
	{
		float startLevel = musicLevel;
		float elapsed = 0f;
		while (elapsed < duration)
		{
			elapsed += Time.deltaTime;
			// Example: fading from level 1 to 0 over 2 s, after 0.5 s the level is 0.75 and the
			// volume is 0.75 times the soundtrack volume.
			musicLevel = Mathf.Lerp(startLevel, volume, Mathf.Clamp01(elapsed / duration));
			musicSource.volume = musicLevel * AudioManager.Instance.SoundTrackVolume;
			yield return null;
		}
		musicLevel = volume;
		musicSource.volume = musicLevel * AudioManager.Instance.SoundTrackVolume;
		if (musicLevel == 0)
		{
			musicSource.Stop();
		}
		fadeRoutine = null;
	}

	public AudioSource PlaySound(AudioClip clip, float pitch)
	{
		AudioSource source = FreeSource(effectSources);
		source.clip = clip;
		source.pitch = pitch;
		source.loop = false;
		// The effects volume is read once here, so a later change does not affect a sound already
		// playing.
		source.volume = AudioManager.Instance.SoundEffectsVolume;
		source.Play();
		return source;
	}

	/// <summary>
	/// The caller owns the returned source until it stops it.
	/// </summary>
	public AudioSource PlayLoopSound(AudioClip clip, float volume)
	{
		// Loops draw from their own list, so a loop source is handed out again only after its
		// caller stops it.
		AudioSource source = FreeSource(loopSources);
		source.clip = clip;
		source.pitch = 1.0f;
		source.loop = true;
		source.volume = volume * AudioManager.Instance.SoundEffectsVolume;
		source.Play();
		return source;
	}

	private AudioSource FreeSource(List<AudioSource> sources)
	{
		// Reuses the first source that is not playing, which includes a paused one. Otherwise it
		// adds and keeps a new AudioSource, so the list grows to the largest number of sounds
		// playing at once.
		foreach (var s in sources)
		{
			if (!s.isPlaying)
			{
				return s;
			}
		}
		AudioSource source = gameObject.AddComponent<AudioSource>();
		sources.Add(source);
		return source;
	}
}
