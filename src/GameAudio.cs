/*
 * Plays music and sound effects through the two audio sources that main owns, plus short-lived
 * sources created for each one-shot effect. Clips are loaded from Resources by enum name. Effect
 * clips are cached in a list indexed by SoundFX value, which Init pre-fills with nulls, so Init
 * must run before any playback. Music and effects are gated by main.bMusic and main.bSound
 * respectively.
 */
using System.Collections;
using UnityEngine;

public class GameAudio {
	public Main main;
	public AudioSource asMusic;
	public AudioSource asSoundFX;
	
	GameMusic gmCurrent;
	public ArrayList audioClips;
	AudioClip ac;
	SoundFX sfx;
	AudioSource source;
	int iSong;
	GameObject go;
	
	public void Init(Main csMain)
	{
		main=csMain;
		asMusic=main.asMusic;
		asSoundFX=main.asSoundFX;
		
		//caches all audio clips
		audioClips=new ArrayList();
		LoadSounds();
	}
	
	public void LoadSounds()
	{
		// Adds one null slot per SoundFX value below length, so indexing by enum value works
		// before any clip is loaded.
		for(int i=0;i<(int)SoundFX.length;i++)
		{
			audioClips.Add(null);
		}
		
	}
	
	public void MusicStop()
	{
		asMusic.Pause();
		gmCurrent=GameMusic.none;
	}
	
	public void MusicPlay()
	{
		if(main.bMusic)
		{
			if(asMusic.isPlaying==false)
			{
				asMusic.Play();
			}
		}
	}
	
	public bool MusicPlay(GameMusic gmMusic)
	{
		return MusicPlay(gmMusic,true,0.8f);
	}
	
	public bool MusicPlay(GameMusic gmMusic,bool loop,float vol)
	{

		//logic to rotate between level songs
		if(gmMusic==GameMusic.musicLevel)
		{
			// Each musicLevel request advances iSong through 0, 1 and 2, giving musicLevel,
			// musicLevel2, musicMenu and then wrapping; this happens even when music is off.
			switch(iSong)
			{
			case 0:
				gmMusic=GameMusic.musicLevel;
				break;
			case 1:
				gmMusic=GameMusic.musicLevel2;
				break;
			case 2:
				gmMusic=GameMusic.musicMenu;
				break;
			}
			
			iSong+=1;
			if(iSong>2){iSong=0;}
		}

		if(main.bMusic)
		{
			
			if(gmMusic==GameMusic.musicLevel2)
			{
				// musicLevel2 plays 0.2 louder, so the default 0.8 becomes 1.0.
				vol+=0.2f;
			}
			main.gameAudio.asMusic.volume=vol;
		}
		else
		{
			main.gameAudio.asMusic.Pause();
			return false;
		}
		
		
		// Asking for the current track only resumes it if it stopped and returns false; true means
		// a new clip was loaded.
		if(gmMusic==gmCurrent)
		{
			if(!asMusic.isPlaying)
			{
				asMusic.Play();
			}
			
			return false;
		}
		
		gmCurrent=gmMusic;
		asMusic.clip=Resources.Load(gmMusic.ToString(),typeof(AudioClip)) as AudioClip;
		asMusic.loop=loop;
		asMusic.volume=vol;
		
		asMusic.Play();
		return true;
		
	}
	
	public void PlaySound(SoundFX sndFX,float volume)
	{
		if(!main.bSound){return;}
		PlayAudioClip(sndFX,volume,1.0f);
	}
	
	public void PlaySound(SoundFX sndFX)
	{
		if(sndFX==SoundFX.btnClick)
		{
			// Button clicks play at half volume; every other effect plays at full volume.
			PlaySound(sndFX,0.5f);
		}
		else
		{
			PlaySound(sndFX,1.0f);
		}
	}
	
	AudioClip LoadClipFromCache(SoundFX sndFX)
	{
		if((AudioClip)audioClips[(int)sndFX]==null)
		{
			audioClips[(int)sndFX]=Resources.Load(sndFX.ToString(),typeof(AudioClip)) as AudioClip;
		}
		
		return (AudioClip)audioClips[(int)sndFX];

	}
	
	public AudioSource PlayAudioClip(SoundFX sndFX,float volume,float pitch,bool bDestroy)
	{
		go=new GameObject("audio_"+sndFX.ToString());
		go.transform.position=Camera.main.transform.position;
		
		source=go.AddComponent(typeof(AudioSource)) as AudioSource;
		source.clip=LoadClipFromCache(sndFX);
		source.volume=volume;
		source.pitch=pitch;
		source.Play();
		
		if(bDestroy)
		{
			// The temporary object outlives the clip by half a second before it is destroyed.
			GameObject.Destroy(go,source.clip.length+0.5f);
		}
		return source;
	}
	
	public AudioSource PlayAudioClip(SoundFX sndFX,float volume,float pitch)
	{
		return PlayAudioClip(sndFX,volume,pitch,true);
	}

	/// <summary>
	/// Uses the single shared source, so a new call replaces whatever it was playing, and StopSound
	/// can cut it off.
	/// </summary>
	public void PlaySoundWithStop(SoundFX sndFX)
	{
		if(!main.bSound){return;}
		asSoundFX.clip=LoadClipFromCache(sndFX);
		asSoundFX.Play();
	}
	
	public void StopSound()
	{
		asSoundFX.Stop();
		asSoundFX.clip=null;
	}	
}
