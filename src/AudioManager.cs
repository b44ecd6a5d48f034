/*
 * Keeps one persistent Unity object that holds inspector-assigned clip groups and passes music and
 * effect playback to MusicManager, while storing volume and mute settings in PlayerPrefs. Instance
 * loads and instantiates a prefab from Resources on first use. The click sound is loaded once in
 * Awake through AudioCenter and then replayed by its id.
 */
using UnityEngine;


public class AudioManager : MonoBehaviour {
		
	public AudioClip soundtrack;
	
	[System.Serializable]
	public class AudioInterface
	{
		public AudioClip button;
		public AudioClip buttonPick;
		public AudioClip buttonPickReverse;
		public AudioClip wrongButton;
		public AudioClip randomize;
		public AudioClip clear;
		public AudioClip wait;
	}

	[System.Serializable]
	public class AudioWatchDraw
	{
		public AudioClip correctNumber1;
		public AudioClip correctNumber2;
		public AudioClip prize;
		public AudioClip jackpot;
	}

	[System.Serializable]
	public class AudioMisc
	{
		public AudioClip draw;
		public AudioClip placeBet;
		public AudioClip jackpot;
	}

	private static AudioManager instance = null;
	public static AudioManager Instance
	{
		get
		{
			// Instantiate runs the prefab's Awake, which sets instance, so the return below sees
			// the new object.
			if (AudioManager.instance == null)
			{
				Instantiate(Resources.Load("Prefabs/AudioManager"));
			}
			
			return AudioManager.instance;
		}
	}
	
	public bool IsSoundTrackMute
	{
		get
		{
			return MusicManager.Instance.Mute;
		}
	}
	
	public bool IsSoundEffectsMute
	{
		get
		{
			return MusicManager.Instance.MuteEffects;
		}
	}
	
	public float SoundEffectsVolume
	{
		get
		{
			return PlayerPrefs.GetFloat("sfxVolume", 1.0f);
		}
		
		set
		{
			PlayerPrefs.SetFloat("sfxVolume", value);
		}
	}
	
	public float SoundTrackVolume
	{
		get
		{
			return PlayerPrefs.GetFloat("soundTrackVolume", 1.0f);
		}
		
		set
		{
			PlayerPrefs.SetFloat("soundTrackVolume", value);
		}
	}
	
	public AudioInterface audioInterface;
	public AudioWatchDraw audioWatchDraw;
	public AudioMisc audioMisc;

	public bool Mute
	{
		get
		{
			// GetInt returns 0 for a missing key, so Mute starts false.
			return PlayerPrefs.GetInt("mute") != 0;
		}
		set
		{
			PlayerPrefs.SetInt("mute", value ? 1 : 0);
		}
	}

	public void Awake()
	{
		name = "AudioManager";
		DontDestroyOnLoad(this);
		instance = this;

		buttonSoundId = AudioCenter.loadSound("045605984-synth-beep-click-10");
	}
	
	public void PlayMusic(AudioClip music, bool repeat = true)
	{
		if (music != null)
		{
			MusicManager.Instance.PlayMusic(music, repeat);
		}
	}
	
	public void FadeMusic(float volume, float duration)
	{
		MusicManager.Instance.FadeMusic(volume, duration);
	}
	
	public void StopMusic(float fadeDuration = 1)
	{
		MusicManager.Instance.FadeMusic(0, fadeDuration);
	}
	

	int buttonSoundId;

	public void PlayClickSound()
	{
		AudioCenter.playSound(buttonSoundId);
	}

	public void PlaySound(AudioClip sfx, float pitchVariation = 0, bool randomPitch = true)
	{
		if (sfx != null)
		{
			if (randomPitch)
			{
				// Pitch is 1 plus a random offset within half the variation either way: 0.2 gives
				// 0.9 to 1.1, and the default 0 gives exactly 1.
				MusicManager.Instance.PlaySound(sfx, 1.0f + UnityEngine.Random.Range(-pitchVariation / 2, pitchVariation / 2));
			}
			else
			{
				// Here the full variation is added, so 0.2 gives pitch 1.2.
				MusicManager.Instance.PlaySound(sfx, 1.0f + pitchVariation);
			}
		}
	}

	public void PlayLoopSound(AudioClip sfx, out AudioSource source)
	{
		// Set first so callers get null when sfx is null.
		source = null;
		if (sfx != null)
		{
			source = MusicManager.Instance.PlayLoopSound(sfx, 1.0f);
		}
	}

	public void PlaySound(AudioClip sfx, out AudioSource source)
	{
		source = null;
		if (sfx != null)
		{
			source = MusicManager.Instance.PlaySound(sfx, 1.0f);
		}
	}

	public void MuteSoundtrack()
	{
		// Toggles between 0 and 1, so unmuting sets the volume to 1 rather than any earlier value.
		SoundTrackVolume = SoundTrackVolume == 0 ? 1 : 0;
		// Mute is true when either channel is at zero.
		Mute = SoundTrackVolume == 0 || SoundEffectsVolume == 0;
	}
	
	public void MuteSoundEffects()
	{
		SoundEffectsVolume = SoundEffectsVolume == 0 ? 1 : 0;
		Mute = SoundTrackVolume == 0 || SoundEffectsVolume == 0;
	}
}
