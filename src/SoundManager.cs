/*
 * Plays sound effects from a fixed pool of AudioSources and plays music with an optional
 * crossfade. Awake creates the pools on this GameObject and loads effect clips from Resources,
 * indexing them by Sound enum value. Music clips are loaded only when a track starts. The Play
 * overloads check the mute and sfx_on flags before handing off to PlaySfx. CrossfadeMusic,
 * PlayMusic and the fade coroutine share currentPlayedMusicIndex, where -1 means no music.
 * AudioSources registered from the scene are stopped and restarted when effects are toggled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour
{
    private static SoundManager instance;
    
    [System.Serializable]
	public class SoundParameter
	{
		public bool loop;
		/// <summary>
		/// This name is appended to sfxPath or musicPath to form the Resources load path.
		/// </summary>
		public string fileName = string.Empty;
		public float volume = 1f;
		public bool pauseOnGamePause = true;
	}
    
    public enum Sound
	{
		teleportSound,
		crash,
		coin,
		jump,
		buttonDown,
		hiscoreSound,
		crown,
		notification,
		levelUp,
		openChest,
		missionCollect,
		diamondCollect,
		diamondCounter,
		switchShopState,
		shopUnlock,
		spendCoins,
		screenshotButtonSound
	}
	
	public enum ZMusic
	{
		menu
	}
    
	public bool EDITOR_MUTE;
	
	public string sfxPath = "Audio/Sfx/";
	public string musicPath = "Audio/Music/";
	
	public bool music_on;
	public bool sfx_on;

	/// <summary>
	/// Size of the effect pool, and so the most effects that can sound at once.
	/// </summary>
	public int sfxBufforClipCount = 10;
	/// <summary>
	/// Number of music sources; every music index, including ZMusic values, indexes into these
	/// arrays.
	/// </summary>
	private int musicBufforClipCount = 1 ;
	
	public SoundParameter[] sounds;
	public SoundParameter[] musics;
	
	int currentPlayedMusicIndex = -1;
	/// <summary>
	/// These hand the target track and the fade rate to CrossfadeMusicCor, which copies them when
	/// it starts.
	/// </summary>
	int currentCrossfateMusicId = 0;
	float currentFadeLerpFactor = 0;
	
	AudioClip[] sfxClips;
	AudioClip[] musicClips;

	AudioSource[] sfxSources;
	AudioSource[] musicSources;
	
	/// <summary>
	/// Created in Awake, so registering a source needs Awake to have run first.
	/// </summary>
	List<AudioSource> sceneAudioSources;
	
	/// <summary>
	/// Finds the first SoundManager in the scene on first use and caches it; returns null when none
	/// exists.
	/// </summary>
	public static SoundManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(SoundManager)) as SoundManager;
                if (instance == null)
				{
					return null;
				}
            }
            return instance;
        }
    }
	
	public void RegisterSceneAudioSource(AudioSource aso)
	{
		sceneAudioSources.Add(aso);
	}
	
	public void UnRegisterSceneAudioSource(AudioSource aso)
	{
		sceneAudioSources.Remove(aso);
	}

	public void Play(Sound sound, bool ignore_sfx_off = false)
	{
		// Editor mute silences effects in the editor, even calls that bypass sfx_on.
		if (EDITOR_MUTE && Application.isEditor) return;
		if (!sfx_on && !ignore_sfx_off) return;
		
		PlaySfx((int)sound, 1f, 1f);
	}
    
	public void Play(Sound sound, float volume, bool ignore_sfx_off = false)
	{
		if (EDITOR_MUTE && Application.isEditor) return;
		if (!sfx_on && !ignore_sfx_off) return;
		
		PlaySfx((int)sound, volume, 1f);
	}
	
	public void Play(Sound sound, float volume, float pitch, bool ignore_sfx_off = false)
	{
		if (EDITOR_MUTE && Application.isEditor) return;
		
		if (!sfx_on && !ignore_sfx_off) return;
		PlaySfx((int)sound, volume, pitch);
	}
	
	public void Stop(Sound sound)
	{
		for(int i = 0; i < sfxSources.Length; i++)
		{
			// Stops only the first pool source holding that clip, leaving any other copies
			// playing.
			if(sfxSources[i].clip == sfxClips[(int)sound])
			{
				sfxSources[i].Stop();
				return;
			}
		}
	}
	
	public void StopMusic()
	{
		currentPlayedMusicIndex = -1;
		for(int i = 0; i < musicSources.Length; i++)
		{
			musicSources[i].Stop();
		}
	}
	
	public void CrossfadeMusic(ZMusic music, float fadeLerpFactor)
	{
		if (!music_on) return;
		if(currentPlayedMusicIndex == (int)music) return;
		
		// Cancels any fade in progress before starting one toward the new track.
		StopCoroutine("CrossfadeMusicCor");
		
		currentCrossfateMusicId = (int)music;
		currentFadeLerpFactor = fadeLerpFactor;
		
		StartCoroutine("CrossfadeMusicCor");
	}
	
	public void CrossfadeMusic(ZMusic music)
	{
		if (!music_on) return;
		if((int)music == currentPlayedMusicIndex) return;
		
		int clipIndex = (int)music;
		
		// The new track starts at the old one's sample position so the switch keeps time.
		musicSources[clipIndex].timeSamples = (currentPlayedMusicIndex == -1)? 0: musicSources[currentPlayedMusicIndex].timeSamples;
		
		musicSources[clipIndex].volume 	= musics[clipIndex].volume;
		
		musicSources[clipIndex].loop = musics[clipIndex].loop;
		
		musicClips[clipIndex] = Resources.Load(musicPath + musics[clipIndex].fileName) as AudioClip;
		musicSources[clipIndex].clip = musicClips[clipIndex];
		musicSources[clipIndex].Play();
		
		int prevPlayedMusic = currentPlayedMusicIndex;
		
		currentPlayedMusicIndex = clipIndex;
		
		if(prevPlayedMusic != -1)
		{
			musicSources[prevPlayedMusic].volume = 0.0f;
			musicSources[prevPlayedMusic].Stop();
		}
	}
	
	void Awake()
	{
		sfxSources = new AudioSource[sfxBufforClipCount];
        sfxClips = new AudioClip[sounds.Length];
		
		for (int i = 0; i < sfxBufforClipCount; ++i)
		{
			sfxSources[i]= gameObject.AddComponent<AudioSource>();
		}
		
		musicSources = new AudioSource[musicBufforClipCount];
		musicClips = new AudioClip[musicBufforClipCount];
		
		for (int i = 0; i < musicBufforClipCount; ++i)
		{
			musicSources[i]= gameObject.AddComponent<AudioSource>();
		}
		
		for(int i = 0; i < sounds.Length; i++)
		{
			sfxClips[i] = Resources.Load(sfxPath + sounds[i].fileName) as AudioClip;
		}
		
		sceneAudioSources = new List<AudioSource>();
	}
	
	void PlaySfx(int clipIndex, float volume, float pitch)
	{
		// The first idle source wins. If all are busy, the source holding the shortest clip is
		// stopped and reused: busy clips of 2, 0.5 and 1 s pick the 0.5 s source, and ties keep
		// the earlier source because the test is strict.
		float maxSoundLength = float.MaxValue;
		int index = 0;
		int lastPlayedIndex = 0;

		for (int i = 0; i < sfxBufforClipCount; ++i)
		{
			if(!sfxSources[i].isPlaying)
			{
				sfxSources[i].pitch = pitch;
				sfxSources[i].clip = sfxClips[clipIndex];
				// Final volume is the configured volume times the caller's factor, e.g. 0.8 × 0.5
				// = 0.4.
				sfxSources[i].volume = sounds[clipIndex].volume * volume;
				sfxSources[i].loop   = sounds[clipIndex].loop;
				sfxSources[i].Play();
				return;
			}
			
			if(maxSoundLength>sfxSources[i].clip.length)
			{
				maxSoundLength = sfxSources[i].clip.length;
				index = lastPlayedIndex;
			}
			lastPlayedIndex++;
		}
		sfxSources[index].Stop();
		sfxSources[index].pitch = pitch;
		sfxSources[index].clip = sfxClips[clipIndex];
		sfxSources[index].volume = sounds[clipIndex].volume * volume;
		sfxSources[index].loop   = sounds[clipIndex].loop;
		sfxSources[index].Play();
			
	}
	
	void PlayMusic(int clipIndex = 0)
	{		
		// Carries over the playback position of the current track and stops it before the
		// requested one starts.
		if (currentPlayedMusicIndex != -1) 
		{
			musicSources[clipIndex].timeSamples = musicSources[currentPlayedMusicIndex].timeSamples;
			musicSources[currentPlayedMusicIndex].Stop();
		}
		
		musicClips[clipIndex] = Resources.Load(musicPath + musics[clipIndex].fileName) as AudioClip;
		
		musicSources[clipIndex].clip = musicClips[clipIndex];
		musicSources[clipIndex].loop = musics[clipIndex].loop;
		musicSources[clipIndex].Play();
		
		musicSources[clipIndex].volume 	= musics[clipIndex].volume;
		
		currentPlayedMusicIndex = clipIndex;
	}
	
	IEnumerator CrossfadeMusicCor()
	{
		int clipIndex = currentCrossfateMusicId;
		float fadeLerpFactor = currentFadeLerpFactor;
		
		float fromVolume = 0.0f;
		// With nothing playing, it waits 0.1 s and starts from the beginning. Otherwise it matches
		// the old track's position and fades that track down from its configured volume.
		if(currentPlayedMusicIndex == -1)
		{
		    yield return new WaitForSeconds(0.1f);
			musicSources[clipIndex].timeSamples = 0;
		}
		else
		{
			musicSources[clipIndex].timeSamples = musicSources[currentPlayedMusicIndex].timeSamples;
			fromVolume = musics[currentPlayedMusicIndex].volume;
		}
			
		musicSources[clipIndex].volume 	= 0.0f;
		musicSources[clipIndex].loop = musics[clipIndex].loop;
		musicClips[clipIndex] = Resources.Load(musicPath + musics[clipIndex].fileName) as AudioClip;
		musicSources[clipIndex].clip = musicClips[clipIndex];
		musicSources[clipIndex].Play();
		float targetVolume = musics[clipIndex].volume;
		
		float volumeFactor = 0.0f;
		
		int prevCurrentPlayedMusicIndex = currentPlayedMusicIndex;
		bool fixTime = true;
		
		// Marked current at once, so repeated requests for this track return early during the
		// fade.
		currentPlayedMusicIndex = clipIndex;
		
		while(true)
		{
			// Each frame adds deltaTime × rate, so a rate of 2 finishes in about 0.5 s; Mathf.Lerp
			// clamps the factor at 1.
			volumeFactor += Time.deltaTime * fadeLerpFactor;
			
			musicSources[clipIndex].volume 	= Mathf.Lerp(0.0f, targetVolume, volumeFactor);
	
			if(prevCurrentPlayedMusicIndex != -1)
			{
				musicSources[prevCurrentPlayedMusicIndex].volume = Mathf.Lerp(fromVolume, 0.0f, volumeFactor);
			}
			
			yield return new WaitForEndOfFrame();
			
			// After the first frame, the playback position is resynced once with the fading track.
			if(fixTime)
			{
					fixTime = false;
					if(prevCurrentPlayedMusicIndex != -1)
						musicSources[clipIndex].timeSamples = musicSources[prevCurrentPlayedMusicIndex].timeSamples;
			}
			
			if(volumeFactor >= 1.0f) break;
		}
		musicSources[clipIndex].volume = targetVolume;
		if(prevCurrentPlayedMusicIndex != -1)
		{
			musicSources[prevCurrentPlayedMusicIndex].volume = 0.0f;
			musicSources[prevCurrentPlayedMusicIndex].Stop();	

		}
	}
	
	public void SwitchMusicState()
	{
		music_on = !music_on;
		
		if(music_on == true)
		{
			// With no current track, music resumes from index 0.
			if(currentPlayedMusicIndex == -1)
				currentPlayedMusicIndex = 0;
			
			if (musics.Length > 0)
			{
				PlayMusic(currentPlayedMusicIndex);
			}	
		}
		else
		{
			currentPlayedMusicIndex = -1;
			for(int i = 0; i < musicSources.Length; i++)
			{
				musicSources[i].Stop();
			}
		}
	}
	
	public void SwitchSfxState()
	{
		sfx_on = !sfx_on;
		if(sfx_on)
		{
			// Turning effects back on restarts only the looping registered sources; one-shots are
			// not replayed.
			PlaySceneAudioSources();
		}
		else
		{
			StopSceneAudioSources();
		}
	}
	
	public void StopSceneAudioSources()
	{
		foreach(AudioSource aso in sceneAudioSources)
		{
			aso.Stop();	
		}
	}
	
	public void PlaySceneAudioSources()
	{
		foreach(AudioSource aso in sceneAudioSources)
		{
			if(aso.loop)
			aso.Play();	
		}
	}
	
}
