/*
 * Loads sound-effect and creature-voice clips from asset bundles, groups numbered variants under
 * one lowercase name, and plays them through AudioSources parented to this object. InitialiseCO
 * builds clipsDict (each name to its variant clips) and allSourcesDict (each name to one dedicated
 * source), and it fills a pool of spare sources; it must finish before Play, Stop or the fade
 * methods are used. Initialise gives every SfxType an AudioConfig, which mute and volume lookups
 * need. Play resolves a name to its dedicated source or to a free pool source, applies distance
 * falloff, pitch and mixer group, then plays a random variant. Per-type and master volumes
 * multiply together, and RefreshVolume pushes the result to every source each type has recorded.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AudioController : MonoSingleton<AudioController>
{
	/// <summary>
	/// Gives the listener position for spatialized sounds when the camera is not zoomed in; it is
	/// found once in InitialiseCO.
	/// </summary>
	private AudioListenerMover autoListenerTr;

	public AudioMixerGroup generalAudioMixerGroup;
    public AudioMixerGroup jingleAudioMixerGroup;

	/// <summary>
	/// Holds every variant clip stored under one name; Play draws from it through GetRandomClip
	/// each time a sound starts without fading.
	/// </summary>
	[System.Serializable]
	public class AudioClipList
	{
		public List<AudioClip> clips;
		public AudioClipList()
		{
			clips = new List<AudioClip>();
		}
		public AudioClip GetRandomClip()
		{
			return clips.ChooseOne();
		}
	}

    #region Spatialization
    [Header("Spatialization")]
	public float closePixelsRadius = 20f;

	/// <summary>
	/// Play moves a source from unused to used when it takes one with usePool, and Update moves it
	/// back once it stops playing.
	/// </summary>
	List<AudioSource> unusedSourcesPool = new List<AudioSource>();
	List<AudioSource> usedSourcesPool = new List<AudioSource>();
	int PoolSize = 50;
    #endregion

    public static float MAX_SFX_VOLUME { get { return GConfig.I.maxSfxVolume; } }
    static float FADE_TIME { get { return GConfig.I.sfxFadeTime; } }
    /// <summary>
    /// Maps each name to all its variant clips, with lowercase keys. allSourcesDict maps the same
    /// names to one dedicated source holding the first variant. Both stay null until InitialiseCO
    /// runs.
    /// </summary>
    Dictionary<string, AudioClipList> clipsDict;
    Dictionary<string, AudioSource> allSourcesDict;

    /// <summary>
    /// Initialise creates one entry per SfxType. IsMuted, the volume lookups and RefreshTypeVolume
    /// index this directly, so a type with no entry throws KeyNotFoundException.
    /// </summary>
    public Dictionary<SfxType, AudioConfig> configs = new Dictionary<SfxType, AudioConfig>();

    Dictionary<string, VoiceDict> voices;
    /// <summary>
    /// Caches the built voice clip name per creature ID and AudioID so PlayVoice does not rebuild
    /// the string on every call.
    /// </summary>
    Dictionary<int, string> voiceNameDict = new Dictionary<int, string>();

    public float WorkVoiceCooldown;

    /// <summary>
    /// True when either the master mute or the type's own mute is set.
    /// </summary>
    bool IsMuted(SfxType type)
    {
        return mutedMaster || configs[type].muted;
    }

    bool mutedMaster;
    public bool MutedMaster
    {
        get { return mutedMaster; }
    }

    float currentMasterVolume;
    public float MasterVolume
    {
        get { return currentMasterVolume; }
    }

    public void Initialise()
	{
        configs[SfxType.Sfx] = new AudioConfig(1f);
        // Voices start quieter than the other types.
        configs[SfxType.Voice] = new AudioConfig(0.7f);
        configs[SfxType.UI] = new AudioConfig(1f);
        configs[SfxType.Jingle] = new AudioConfig(1f);
    }

    public IEnumerator InitialiseCO()
    {
        autoListenerTr = FindObjectOfType<AudioListenerMover>();
        currentMasterVolume = 1f;
		allSourcesDict = new Dictionary<string, AudioSource>();
		clipsDict = new Dictionary<string, AudioClipList>();
		List<AudioClip> allSfx = new List<AudioClip>();
		yield return DataLoader.LoadFromAssetBundles<AudioClip, AudioClipAssetHolder>("sfx", allSfx, "");
        for (int i = 0; i < allSfx.Count; i++)
        {
            AudioClip clip = allSfx[i];
            if (clip == null)
            {
                Cat.Debug.LogWarning("Null clip found in sfx at idx " + i);
                continue;
            }
            string clipName = clip.name;
            // Strips a trailing numbered suffix so variants group together: "door_open_01" and
            // "door_open_02" both become "door_open_", keeping the trailing underscore.
            // String.Replace removes every occurrence of the suffix text, not only the last one.
            string[] parts = clip.name.Split('_');
            if (parts.Length > 1 && parts[parts.Length - 1].StartsWith("0"))
            {
                clipName = clipName.Replace(parts[parts.Length - 1], "");
            }
            clipName = clipName.ToLower();
            if (!clipsDict.ContainsKey(clipName))
            {
                clipsDict[clipName] = new AudioClipList();
            }
            clipsDict[clipName].clips.Add(clip);
        }
        // Gives each group one dedicated source holding its first variant; the yield spreads the
        // work across frames whenever MapController.SCheckFrameElapsed(1f) returns true.
        foreach (var pair in clipsDict)
        {
            RegisterClip(pair.Value.clips[0], pair.Key);
            if (MapController.SCheckFrameElapsed(1f))
            {
                yield return null;
            }
        }

        usedSourcesPool.Clear();
		unusedSourcesPool.Clear();
		// Pool sources are named "pool_0" to "pool_49" but are not put in allSourcesDict, so they
		// can be reached only through the pool lists.
		for (int iPool = 0; iPool < PoolSize; iPool++)
		{
			AudioSource source = GenerateAudioSource("Pool_" + iPool);
			unusedSourcesPool.Add(source);
            if (MapController.SCheckFrameElapsed(1f))
            {
                yield return null;
            }
        }

        voices = new Dictionary<string, VoiceDict>();
        string[] creatureDefs = new string[] { "Elder", "Pip", "PipChild" };
        List<AudioClip> allVoices = new List<AudioClip>();
        foreach (string defType in creatureDefs)
        {
            yield return DataLoader.LoadFromAssetBundles<AudioClip, AudioClipAssetHolder>("voice-" + defType.ToLower(), allVoices, @"Voices/" + defType);
            voices.Add(defType, new VoiceDict());
            for (int i = 0; i < (int)AudioID.Count; i++)
            {
                AudioID audioId = (AudioID)i;
                foreach (AudioClip clip in allVoices)
                {
                    // A clip joins an AudioID group when its name contains a hyphen followed by
                    // that ID's name.
                    if (clip.name.Contains($"-{ audioId }"))
                    {
                        if (!voices.ContainsKey(defType))
                        {
                            voices[defType] = new VoiceDict();
                        }
                        if (!voices[defType].ContainsKey(audioId))
                        {
                            voices[defType].Add(audioId, new AudioClipList());
                        }
                        voices[defType][audioId].clips.Add(clip);
                    }
                }
            }
            foreach (AudioID audioID in voices[defType].Keys)
            {
                // Builds keys such as "pip_baby", the same form PlayVoice builds from VoiceName
                // and AudioID; Dictionary.Add throws if an sfx group already used that key.
                string dictName = $"{defType}_{audioID}".ToLower();
                clipsDict.Add(dictName, new AudioClipList());
                foreach (AudioClip clip in voices[defType][audioID].clips)
                {
                    clipsDict[dictName].clips.Add(clip);
                }
                RegisterClip(voices[defType][audioID].clips[0], dictName);
            }
        }
    }

    /// <summary>
    /// Skips null clips, and n defaults to the clip's own name. The source is stored under n as
    /// given, while only the GameObject name is lowercased.
    /// </summary>
    void RegisterClip(AudioClip clip, string n = null)
    {
        if (clip == null)
        {
            return;
        }
        if (n == null)
        {
            n = clip.name;
        }
        var sauce = GenerateAudioSource(n);
        sauce.clip = clip;
        allSourcesDict[n] = sauce;
    }

    /// <summary>
    /// Creates each source on a child GameObject so it moves and is destroyed with this controller;
    /// playOnAwake is off so nothing sounds before Play.
    /// </summary>
    AudioSource GenerateAudioSource(string n)
    {
        n = n.ToLower();
        var sauce = new GameObject(n)
        {
            transform = { parent = transform },
            name = n
        }.AddComponent<AudioSource>();
        sauce.playOnAwake = false;
        sauce.outputAudioMixerGroup = generalAudioMixerGroup;
        return sauce;
    }

    public void Mute(SfxType type)
    {
        configs[type].muted = true;
        RefreshVolume();
    }

    public void Unmute(SfxType type)
    {
        configs[type].muted = false;
        RefreshVolume();
    }

    public void Play(AudioClip clip, float pitchOffset = 0f, float pitchVariance = 0f, bool fade = false, bool loop = false, float volumePercent = 1f, SfxType type = SfxType.UI)
    {
        Play(Vector3.zero, clip, pitchOffset, pitchVariance, fade, loop, volumePercent, false, type);
    }

    public void Play(Vector3 position, AudioClip clip, float pitchOffset = 0f, float pitchVariance = 0f, bool fade = false, bool loop = false, float volumePercent = 1f, bool spatialized = false, SfxType type = SfxType.UI)
    {
        Play(position, clip.name, pitchOffset, pitchVariance, fade, loop, volumePercent, spatialized, type);
    }

    public void PlayVoice(CreatureDefinition def, AudioID speak, Vector3 position = new Vector3(), float pitchOffset = 0f, float pitchVariance = 0f, bool fade = false, bool loop = false, float volumePercent = 1f, bool spatialized = false)
    {
        string baseName = def.VoiceName;
        // Children always use AudioID.baby, whatever line was requested.
        if (def.isChild)
        {
            speak = AudioID.baby;
        }

        // If AudioID.Count were 10, ID 3 with speak 4 would give key 34; keys stay unique per pair
        // as long as IDs are non-negative.
        int key = def.ID * (int)AudioID.Count + (int)speak;
        string voiceName;
        if (!voiceNameDict.TryGetValue(key, out voiceName))
        {
            voiceName = $@"{ baseName }_{ speak }".ToLower();
            voiceNameDict[key] = voiceName;
        }

        // Always asks for a pooled source, so several voices with the same name can play at once.
        Play(position, voiceName, pitchOffset, pitchVariance, fade, loop, volumePercent, spatialized, SfxType.Voice, true);
    }

    public void Play(string clipName, float pitchOffset = 0f, float pitchVariance = 0f, bool fade = false, bool loop = false, float volumePercent = 1f, bool spatialized = false, SfxType type = SfxType.UI, bool usePool = false)
    {
        Play(Vector3.zero, clipName, pitchOffset, pitchVariance, fade, loop, volumePercent, spatialized, type, usePool);
    }

    #region Play
    public void Play(Vector3 position, string clipName, float pitchOffset = 0, float pitchVariance = 0, bool fade = false, bool loop = false, float volumePercent = 1, bool spatialized = false, SfxType type = SfxType.UI, bool usePool = false)
	{
		if(spatialized)
		{
            bool zoomedIn = Game.I.cameraZoomer.IsZoomedIn;
            // Spatialized sounds are dropped entirely while turn events or a cutscene are showing.
            if (Game.I.passTurnController.IsShowingEvents() || Game.I.GameCutscenesHandler.IsPlaying)
            {
                return;
            }
            Vector2 listenerPos = new Vector3(0, 0);
            // When zoomed out they play only during pass-turn time, measured from the listener
            // mover. When zoomed in, the listener is the screen centre, which ScreenPos maps to
            // (0,0).
            if(!zoomedIn && !Game.I.IsAnyPassTurnTime())
            {
                return;
            }
            if(!zoomedIn)
            {
                listenerPos = this.ScreenPos(autoListenerTr.transform.position);
            }
            Vector2 emitterPos = this.ScreenPos(position);
			var xDiff = Mathf.Abs(emitterPos.x - listenerPos.x);
			var yDiff = Mathf.Abs(emitterPos.y - listenerPos.y);
			var sqrDiff = xDiff * xDiff + yDiff * yDiff;
			var closePixelsSqrRadius = closePixelsRadius * closePixelsRadius;
			if (sqrDiff > closePixelsSqrRadius)
			{
				return;
			}

            // Falloff is linear in squared distance. With closePixelsRadius 20 and an emitter 10
            // px away, sqrDiff 100 / 400 gives a multiplier of 0.75; beyond 20 px the sound is
            // dropped.
            float volumeMultiplier = 1f - (sqrDiff / closePixelsSqrRadius);
            volumePercent *= volumeMultiplier;
        }
        clipName = clipName.ToLower();
		if (!allSourcesDict.TryGetValue(clipName, out var source))
		{
            if(DConfig.I.audioVerbose)
            {
                Debug.LogWarning("No SFX of name '" + clipName + "' available");
            }
			return;
		}
        // Pooled playback copies the named source's clip onto a free pool source. If the pool is
        // empty, it warns and falls back to the dedicated named source.
        if(usePool)
        {
            AudioClip clip = source.clip;
			if (unusedSourcesPool.Count == 0)
			{
				Debug.LogWarning("No more audio sources left in the pool!");
			}
			else
			{
				source = unusedSourcesPool[0];
				unusedSourcesPool.RemoveAt(0);
				usedSourcesPool.Add(source);
				source.clip = clip;
			}
        }
        // A muted type plays nothing, yet a pool source taken above stays in usedSourcesPool until
        // Update sees it is not playing and returns it.
        if (!IsMuted(type))
		{
			// dont play again if this is a loop and the sound is still playing
			if (source.loop && loop && source.isPlaying)
			{
				return;
			}

			// setup
			source.loop = loop;

			// Pitch is 1 + pitchOffset plus a random value in ±pitchVariance; offset 0.1 with
			// variance 0.05 gives 1.05 to 1.15.
			if (pitchVariance != 0 || pitchOffset != 0)
			{
                source.pitch = 1 + pitchOffset + (pitchVariance == 0 ? 0 : CRandom.I.Float(-pitchVariance, pitchVariance));
			}
			else
			{
				source.pitch = 1;
			}
			// Jingles, and every type when the audio filter option is off, go to the jingle mixer
			// group.
			source.outputAudioMixerGroup = type == SfxType.Jingle || !OConfig.Instance.AudioFilterOn ? jingleAudioMixerGroup : generalAudioMixerGroup;

			// play
			if (fade)
			{
				StartCoroutine(FadeInSourceCO(source, type, volumePercent));
			}
			else
			{
				source.volume = ActualGlobalVolume(type) * volumePercent;
                // Each non-faded play swaps in a random variant, and recording the source lets
                // RefreshTypeVolume change its volume later.
                source.clip = clipsDict[clipName].GetRandomClip();
                source.Play();
				configs[type].sourcesDict[clipName] = source;
			}
		}
	}
    #endregion

    void Update()
    {
		UpdateGameSpecifics();
		// Walks backwards so RemoveAt does not skip the element after a removed one.
		for (int iSource = usedSourcesPool.Count - 1; iSource >= 0; iSource--)
		{
			AudioSource source = usedSourcesPool[iSource];
			if (!source.isPlaying)
			{
				usedSourcesPool.RemoveAt(iSource);
				unusedSourcesPool.Add(source);
			}
		}
	}

	private Vector2 ScreenPos(Vector3 position)
	{
		// Returns screen coordinates relative to the screen centre, so the middle of the screen is
		// (0,0).
		return (Vector2)Game.I.MainCamera.WorldToScreenPoint(position) - new Vector2(Screen.width / 2f, Screen.height / 2f);
	}

	/// <summary>
	/// Acts only on the dedicated named source, so pooled copies of the same sound keep playing;
	/// does nothing while the type is muted.
	/// </summary>
	public void Stop(string sfxName, bool fade = false, SfxType type = SfxType.UI)
	{
		sfxName = sfxName.ToLower();
		if (!allSourcesDict.ContainsKey(sfxName))
		{
			Debug.LogWarning("No SFX of name '" + sfxName + "' available");
			return;
		}
		if (!IsMuted(type))
		{
			if (fade)
			{
				StartCoroutine(FadeOutCO(sfxName, type));
			}
			else
			{
				allSourcesDict[sfxName].Stop();
			}
		}
	}

	public void FadeIn(string sfxName, SfxType type)
	{
		sfxName = sfxName.ToLower();
		if (!allSourcesDict.ContainsKey(sfxName))
		{
			Debug.LogWarning("No SFX of name '" + sfxName + "' available");
			return;
		}
		if (!IsMuted(type))
		{
			StartCoroutine(FadeInCO(sfxName, type));
		}
	}

	/// <summary>
	/// Has no yield, so its setup runs as soon as it is called and it hands back FadeInSourceCO's
	/// enumerator. Unlike Play, it picks the mixer group without checking AudioFilterOn.
	/// </summary>
	IEnumerator FadeInCO(string sfxName, SfxType type)
	{
		sfxName = sfxName.ToLower();
		AudioSource source = allSourcesDict[sfxName];
        source.outputAudioMixerGroup = type == SfxType.Jingle ? jingleAudioMixerGroup : generalAudioMixerGroup;
        return FadeInSourceCO(source, type, 1f);
    }

	/// <summary>
	/// Ramps volume from 0 to full over FADE_TIME seconds and re-reads the global volume each
	/// frame, so changes apply mid-fade. The last line snaps to the exact target because t usually
	/// overshoots 1.
	/// </summary>
	IEnumerator FadeInSourceCO(AudioSource source, SfxType type, float volumePercent)
	{
		source.volume = 0;
		source.Play();
		float t = 0;
		while (t < 1)
		{
			t += Time.deltaTime / FADE_TIME;
			source.volume = t * ActualGlobalVolume(type) * volumePercent;
			yield return null;
		}
		source.volume = ActualGlobalVolume(type) * volumePercent;
	}

	/// <summary>
	/// Unknown names return silently, unlike Stop and FadeIn, which log a warning.
	/// </summary>
	public void FadeOut(string sfxName, SfxType type)
	{
		sfxName = sfxName.ToLower();
		if (!allSourcesDict.ContainsKey(sfxName))
		{
			return;
		}
		if (!IsMuted(type))
		{
			StartCoroutine(FadeOutCO(sfxName, type));
		}
	}

	/// <summary>
	/// Starts from the type's full volume and ignores any volumePercent. It ramps to silence over
	/// FADE_TIME, then stops the source and restores full volume so the next Play is audible.
	/// </summary>
	IEnumerator FadeOutCO(string sfxName, SfxType type)
	{
		sfxName = sfxName.ToLower();
		allSourcesDict[sfxName].volume = ActualGlobalVolume(type);
		float t = 0;
		float period = FADE_TIME;
		while (t < 1)
		{
			t += Time.deltaTime / period;
			allSourcesDict[sfxName].volume = (1 - t) * ActualGlobalVolume(type);
			yield return null;
		}
		allSourcesDict[sfxName].Stop();
		allSourcesDict[sfxName].volume = ActualGlobalVolume(type);
	}

    public void SetGlobalVolume(int value, SfxType type)
    {
        // Value is on a 0 to 10 scale, so 7 becomes 0.7; it is then scaled by the type's
        // Equalization before being stored.
        float volume = value / 10f;
        volume *= configs[type].Equalization;
        configs[type].volume = volume;
        RefreshVolume();
    }

    public void MuteMaster()
    {
        mutedMaster = true;
        RefreshVolume();
    }

    public void UnmuteMaster()
    {
        mutedMaster = false;
        RefreshVolume();
    }

    public void RefreshVolume()
    {
        foreach (SfxType type in configs.Keys)
        {
            RefreshTypeVolume(type);
        }
        // Also refreshes music, so master mute and volume changes reach it.
        Game.I.musicController.RefreshVolume();
    }

    public void RefreshTypeVolume(SfxType type)
    {
        AudioConfig config = configs[type];
        // Muted types have their sources set to volume 0 rather than stopped, so they keep playing
        // silently and come back at volume on unmute.
        float volume = (config.muted || mutedMaster) ? 0 : ActualGlobalVolume(type);
        foreach (AudioSource source in config.sourcesDict.Values)
        {
            source.volume = volume;
        }
    }

    public void SetMasterVolume(int value)
    {
        // Uses the same 0 to 10 scale as SetGlobalVolume, without equalization.
        currentMasterVolume = value / 10f;
        RefreshVolume();
    }

    /// <summary>
    /// Ignores the mute flags; RefreshTypeVolume and the IsMuted checks handle those separately.
    /// </summary>
    public float ActualGlobalVolume(SfxType type)
    {
        return (configs[type].volume * currentMasterVolume);
    }

    void UpdateGameSpecifics()
    {
        // Counts down by frame time and can end slightly below zero.
        if (WorkVoiceCooldown > 0)
        {
            WorkVoiceCooldown -= Time.deltaTime;
        }
    }
}
