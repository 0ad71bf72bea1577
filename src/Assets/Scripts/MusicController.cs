/*
 * Drives background music through one AudioSource as a singleton. Update runs four checks each
 * frame: boss-track switching, the delayed crossfade into and out of the lounge track, the silence
 * timeline that plays a pause track between game tracks, and the fade near the end of a game
 * track. PlayState and GameMusicPhase decide which checks act. Every fade runs as a coroutine
 * started right after StopAllCoroutines, so a new fade replaces the one running. Fades aim at
 * ActualGlobalVolume, which combines this controller's level with the audio controller's master
 * volume and mute. Initialise must run first: it sets the level, filters gameTracks and subscribes
 * to the apocalypse event.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

// NOTE!!! Music is controlled by controller
// Sfx/jingles volume is controlled by AudioController

public class MusicController : MonoSingleton<MusicController>
{
	// TEST/DEBUG
	public static bool CONTROLS_JINGLE_SFX = true;
	/// <summary>
	/// Scales every level set through SetGlobalVolume (see the worked example there).
	/// </summary>
	private static float MUSIC_VOLUME_EQUALIZATION = 0.65f;

	private float MAX_MUSIC_VOLUME
	{
		get
		{
			return GConfig.I.maxMusicVolume;
		}
	}

	private int MAX_MUSIC_LEVEL_SHOWN
	{
		get
		{
			return GConfig.I.maxMusicLevelShown;
		}
	}

	private bool DEBUG_MUSIC
	{
		get
		{
			return DConfig.I.musicDebug;
		}
	}

	// Fade times
	public static float GAME_FADE_TIME = 10f;
	public static float DEFAULT_FADE_TIME = 2f;

	/// <summary>
	/// Target for fades and RefreshVolume: zero while Muted, otherwise the music level times the
	/// master volume, e.g. 0.325 × 0.8 = 0.26.
	/// </summary>
	private float ActualGlobalVolume
	{
		get
		{
			if (!Muted)
			{
				return currentGlobalVolume * Game.I.audioController.MasterVolume;
			}
			return 0;
		}
	}

	/// <summary>
	/// True when this controller's own mute flag or the audio controller's master mute is set.
	/// </summary>
	private bool Muted
	{
		get
		{
			return muted || Game.I.audioController.MutedMaster;
		}
	}

	// config
	public float LoungeSwitchDelay = 2f;

	public float switchDelayMaxTime = 60f; // max idle before new game track

	public float switchDelayPauseTrackStart = 10f; // when will Pause sfx start
	public float switchDelayPauseTrackEnd = 40f; // when will Pause sfx end

	public delegate void MusicChangeHandler(object sender, string musicName);

	public event MusicChangeHandler musicChangeHandler;

	public enum PlayState
	{
		Game, Title, Lounge, Apocalypse
	}
	public AudioSource source;
	private PlayState state;

	[Header("Tracks")]
	public MusicDefinition[] gameTracks;

	public MusicDefinition titleTrack;
	public MusicDefinition loungeTrack;
	public MusicDefinition apocalypseTrack;
	public MusicDefinition pauseTrack;

	/// <summary>
	/// Index into the filtered gameTracks; the last index is the boss track (see
	/// CurrentTrackIsBoss).
	/// </summary>
	private int currentGameClipIndex;

	/// <summary>
	/// Playback position captured on entering the lounge, used to resume the title or game track
	/// afterwards.
	/// </summary>
	private float savedClipTime;

	private float currentGlobalVolume;

	private bool muted;

	private bool gameplayPaused;
	private bool focusPaused;

	private bool inLounge;
	/// <summary>
	/// Clamped to 0..LoungeSwitchDelay; it rises while inLounge and falls otherwise, delaying the
	/// switch in both directions.
	/// </summary>
	private float loungeTimer;

	/// <summary>
	/// Seconds of idle or pause-track play counted by CheckNextGameSwitching: past 5 the phase
	/// becomes FirstSilence, at 10 the pause track starts, at 40 it fades out, past 60 a new game
	/// track starts (default values).
	/// </summary>
	private float switchDelayTime;

	private GameMusicPhase MusicPhase;

	public bool IsFading;
	/// <summary>
	/// Lets CheckEndMusicFadeOut start the end fade once; FadeOutCO clears it when any fade-out
	/// finishes.
	/// </summary>
	private bool isFadingOutInGame;
	private bool wasPlaying;

	/// <summary>
	/// Clear trims gameTracks here, so every index chosen later refers to the filtered array.
	/// </summary>
	public void Initialise()
	{
		currentGlobalVolume = MAX_MUSIC_VOLUME;

		source.playOnAwake = false;

		Clear();

		Game.I.onStartApocalypse += StartApocalypse;
	}

	/// <summary>
	/// With the boss showing and a regular track playing, PlayNextGame jumps to the boss index;
	/// once neither boss nor apocalypse applies, it moves back to a regular index.
	/// </summary>
	private void CheckBossSwitch()
	{
		if (!Game.Ready)
		{
			return;
		}

		bool showBoss = Game.I.scalesHandlerGUI.IsShowingBoss();

		if (!CurrentTrackIsBoss && showBoss)
		{
			PlayNextGame();
		}
		else if (CurrentTrackIsBoss && !this.IsApocalypticPhase)
		{
			PlayNextGame();
		}
	}

	private void Clear()
	{
		// Keeps only tracks flagged unlockedFromStart; the boss index Length − 1 is taken from
		// this filtered array.
		this.gameTracks = this.gameTracks
			.Where(x => x.unlockedFromStart)
			.ToArray();

		this.source.loop = false;

		this.switchDelayTime = 0;

		Unmute();
	}

	private void Update()
	{
		// Debug key: jumps to 11 s before the end, one second before the 10 s end window, so the
		// end fade starts about a second later.
		if (DEBUG_MUSIC && Input.GetKeyDown(KeyCode.N))
		{
			Debug.LogError("Forcing ending current source");
			this.source.time = this.source.clip.length - (GAME_FADE_TIME + 1);
		}

		// The last two checks return early outside Game state, in the lounge, or in an apocalyptic
		// phase, leaving those cases to the boss and lounge checks.
		CheckBossSwitch();

		CheckLounge();

		CheckNextGameSwitching();

		CheckEndMusicFadeOut();
	}

	private bool InTitleScreen
	{
		get
		{
			return Game.I.IsPhase(Game.GamePhase.INTRO);
		}
	}

	public void PlayTitle(float time = 0f)
	{
		this.state = PlayState.Title;
		this.PlayClip(titleTrack.track, time);
		// Set after PlayClip, which sets loop from IsApocalypticPhase.
		this.source.loop = true;
	}

	public void SetLounge(bool choice)
	{
		inLounge = choice;
	}

	private void CheckLounge()
	{
		if (this.state != PlayState.Game && this.state != PlayState.Lounge && this.state != PlayState.Title)
		{
			return;
		}

		if (this.inLounge)
		{
			// The Min clamp makes the timer land exactly on LoungeSwitchDelay, so the 0.01 test
			// passes; with the default 2 s the lounge track starts after two seconds in the
			// lounge.
			loungeTimer = Mathf.Min(LoungeSwitchDelay, loungeTimer + Time.deltaTime);
			if (Math.Abs(loungeTimer - LoungeSwitchDelay) < 0.01f && this.state != PlayState.Lounge)
			{
				// Saved before switching so leaving the lounge resumes the title or game track at
				// the same point.
				savedClipTime = this.source.time;
				PlayLounge();
			}
		}
		else
		{
			// The Max clamp makes the timer reach exactly 0; after 2 s in the lounge, leaving
			// restores the music 2 s later.
			loungeTimer = Mathf.Max(0, loungeTimer - Time.deltaTime);
			if (loungeTimer == 0 && this.state == PlayState.Lounge)
			{
				if (InTitleScreen)
				{
					this.PlayTitle(this.savedClipTime);
					return;
				}

				// Restores what the game phase was doing: the saved game track, the looping pause
				// track, or a fade to silence in the silence phases.
				switch (this.MusicPhase)
				{
					case GameMusicPhase.PlayingClip:
						this.PlayCurrentGame();
						break;
					case GameMusicPhase.PauseClip:
						this.source.clip = this.pauseTrack.track;
						this.source.loop = true;
						this.PlayThenFadeIn();
						break;
					default:
						this.FadeOut();
						break;
				}

				this.state = PlayState.Game;
			}
		}
	}

	private void PlayLounge()
	{
		this.state = PlayState.Lounge;
		this.FadeToClip(this.loungeTrack);
	}

	public void EnterGame()
	{
		// Both ambience sounds are Jingle-type, so Mute silences them and, while
		// CONTROLS_JINGLE_SFX is set, their level follows SetGlobalVolume.
		Game.I.audioController.Play("day_ambience", -0.1f, 0, false, true, 1f, false, SfxType.Jingle, false);
		Game.I.audioController.Play("day_ambience_extra", -0.1f, 0, false, true, 0.5f, false, SfxType.Jingle, false);

		this.state = PlayState.Game;

		// In an apocalyptic phase the current track keeps playing, now looping, and the silence
		// timeline is not reset.
		if (IsApocalypticPhase)
		{
			this.source.loop = true;
			return;
		}

		// Otherwise the music fades out and stops, and the silence timeline restarts at zero in
		// FirstSilence, so CheckNextGameSwitching brings in the first game track.
		this.FadeOutAndStop();
		this.MusicPhase = GameMusicPhase.FirstSilence;

		this.gameplayPaused = false;

		this.switchDelayTime = 0f;
	}

	public void PlayRandomGame(int notIndex = -1)
	{
		// Redraws until the index differs from notIndex; the default -1 accepts the first draw.
		do
		{
			this.currentGameClipIndex = CRandom.I.Int(this.gameTracks.Length - 1);
		} while (this.currentGameClipIndex == notIndex);

		this.PlayGame();
	}

	public void PlayCurrentGame()
	{
		this.switchDelayTime = 0;
		this.PlayGame(this.savedClipTime);
	}

	public bool IsApocalypticPhase
	{
		get
		{
			return Game.I.scalesHandlerGUI.IsShowingBoss() || Game.I.eventController.ApocalypseIsOn;
		}
	}

	public void PlayNextGame()
	{
		// Mathf.Repeat over Length − 1 skips the last index: with 4 tracks, 1 → 2 and 2 → 0, so
		// the boss index 3 is reached only through the override below.
		this.currentGameClipIndex = (int) Mathf.Repeat(this.currentGameClipIndex + 1, this.gameTracks.Length - 1);
		if (this.IsApocalypticPhase)
		{
			this.currentGameClipIndex = this.gameTracks.Length - 1;
		}

		this.PlayGame();

		// Looping only in an apocalyptic phase, so boss music repeats while regular tracks end and
		// hand over to the silence timeline.
		this.source.loop = this.IsApocalypticPhase;
	}

	public bool CurrentTrackIsBoss => this.currentGameClipIndex == this.gameTracks.Length - 1;

	public void PlayGame(float time = 0f)
	{
		if (DEBUG_MUSIC)
		{
			Debug.LogWarning("[Music] PlayGame index " + currentGameClipIndex + " at time " + time);
		}

		this.state = PlayState.Game;
		// While muted only the state changes; the clip is not swapped and no change is announced.
		if (Muted)
		{
			return;
		}

		// Listeners are told before the fade, while the old clip is still fading out.
		this.NotifyMusicChange(this.gameTracks[this.currentGameClipIndex].title);
		this.FadeToClip(this.gameTracks[this.currentGameClipIndex], time);
	}

	private void CheckEndMusicFadeOut()
	{
		if (!Game.Ready) return;
		if (this.state != PlayState.Game)
		{
			return;
		}

		if (inLounge)
		{
			return;
		}

		if (IsApocalypticPhase)
		{
			return;
		}

		if (this.MusicPhase == GameMusicPhase.PlayingClip || this.MusicPhase == GameMusicPhase.PauseClip)
		{
			if (DEBUG_MUSIC && this.source.clip != null && this.source.isPlaying)
			{
				Debug.Log("Checking fade out time is " + this.source.time + " must check at " +
					(this.source.clip.length - GAME_FADE_TIME) + " fading out? " + isFadingOutInGame);
			}
			// Starts the end fade GAME_FADE_TIME before the clip ends: a 180 s track begins a 10 s
			// fade at 170 s. A source already at volume 0 is skipped.
			if (this.source.clip != null && this.source.time >= this.source.clip.length - GAME_FADE_TIME &&
				!isFadingOutInGame && this.source.volume > 0)
			{
				if (DEBUG_MUSIC)
				{
					Cat.Debug.LogWarning("[Music] Fade out starting!");
				}

				isFadingOutInGame = true;

				this.FadeOut(GAME_FADE_TIME);
			}
		}
	}

	private void CheckNextGameSwitching()
	{
		if (!Game.Ready) return;

		if (this.state != PlayState.Game)
		{
			return;
		}

		if (inLounge)
		{
			return;
		}

		if (IsApocalypticPhase)
		{
			return;
		}

		// The timer runs only when not muted or paused and the source is idle or playing the pause
		// or lounge clip; a playing game track holds it still.
		if (!Muted && !AnyPause && (!this.source.isPlaying || this.source.clip == this.pauseTrack.track || this.source.clip == this.loungeTrack.track))
		{
			// A game track that ended more than 5 s ago moves the phase to FirstSilence.
			if (this.MusicPhase == GameMusicPhase.PlayingClip && this.switchDelayTime > 5)
			{
				if (this.DEBUG_MUSIC)
				{
					Cat.Debug.LogWarning("[Music] Starting FIRST SILENCE (after short wait)");
				}
				this.MusicPhase = GameMusicPhase.FirstSilence;
			}

			// Starts the looping pause track from silence; the clip test keeps it from restarting
			// each frame.
			if (this.switchDelayTime >= this.switchDelayPauseTrackStart && this.source.clip != this.pauseTrack.track)
			{
				this.MusicPhase = GameMusicPhase.PauseClip;
				if (this.DEBUG_MUSIC)
				{
					Cat.Debug.LogWarning("[Music] Starting PAUSE TRACK");
				}
				this.source.clip = this.pauseTrack.track;
				this.source.loop = true;
				this.PlayThenFadeIn();
			}
			else if (this.switchDelayTime >= this.switchDelayPauseTrackEnd && this.source.clip == this.pauseTrack.track && this.source.loop)
			{
				if (this.DEBUG_MUSIC)
				{
					Cat.Debug.LogWarning("[Music] Ending PAUSE TRACK, resuming SILENCE");
				}
				// The pause clip stays assigned after it stops looping, so the start branch above
				// does not fire again.
				this.source.loop = false;
				this.FadeOut();
				this.MusicPhase = GameMusicPhase.SecondSilence;
			}

			this.switchDelayTime += Time.deltaTime;

			if (this.DEBUG_MUSIC) Cat.Debug.Log("[Music] Switch delay time: " + this.switchDelayTime);

			if (this.switchDelayTime > this.switchDelayMaxTime)
			{
				if (this.DEBUG_MUSIC)
				{
					Cat.Debug.LogWarning("[Music] End of silence, next game track");
				}

				this.MusicPhase = GameMusicPhase.PlayingClip;
				// Passing the current index keeps the random pick from repeating the same track.
				this.PlayRandomGame(this.currentGameClipIndex);

				this.switchDelayTime = 0f;
			}
		}
	}

	public bool AnyPause => this.gameplayPaused || this.focusPaused;

	public void SetGlobalVolume(int levelValue)
	{
		// The float cast avoids integer division: level 5 of 10 gives 0.5, and with maxMusicVolume
		// 1 the level is 1 × 0.5 × 0.65 = 0.325.
		float levelFloat = (float)levelValue / this.MAX_MUSIC_LEVEL_SHOWN;

		this.currentGlobalVolume = MAX_MUSIC_VOLUME * levelFloat * MUSIC_VOLUME_EQUALIZATION;

		// Set directly on the source; a fade still running keeps setting the volume on later
		// frames.
		this.SetVolume(this.ActualGlobalVolume);

		if (CONTROLS_JINGLE_SFX)
		{
			Game.I.audioController.SetGlobalVolume(levelValue, SfxType.Jingle);
			Game.I.audioController.RefreshTypeVolume(SfxType.Jingle);
		}
	}

	private void SetVolume(float value)
	{
		this.source.volume = value;
		if (this.DEBUG_MUSIC)
		{
			Debug.Log("[Music] Set volume to " + value);
		}
	}

	public void Mute()
	{
		// Repeated calls do nothing, so the jingle mute and source pause happen once per change.
		if (this.muted) return;

		if (this.DEBUG_MUSIC) Debug.LogWarning("[Music] MUTE");

		this.muted = true;
		Game.I.audioController.Mute(SfxType.Jingle);

		RefreshMuted();
	}

	public void Unmute()
	{
		if (!this.muted) return;

		if (this.DEBUG_MUSIC) Debug.LogWarning("[Music] UNMUTE");

		this.muted = false;
		Game.I.audioController.Unmute(SfxType.Jingle);

		RefreshMuted();
	}

	/// <summary>
	/// Pauses the source when either mute applies; otherwise resumes it if it is not playing.
	/// </summary>
	private void RefreshMuted()
	{
		if (this.Muted)
		{
			this.source.Pause();
			return;
		}

		if (!this.Muted && !this.source.isPlaying)
		{
			this.source.Play();
		}
	}

	public bool IsPlayingMusic()
	{
		return this.source != null && this.source.isPlaying;
	}

	private void PlayClip(AudioClip track, float time = 0f)
	{
		if (this.DEBUG_MUSIC)
		{
			Debug.Log("Play clip: " + track.name);
		}

		// The same clip returns with position, loop and playback unchanged, so FadeToClip only
		// fades it back in.
		if (this.source.clip == track)
		{
			return;
		}

		this.source.clip = track;
		// Clamped just below the clip length so a saved position at or past the end still lands
		// inside the clip.
		this.source.time = Mathf.Min(time, track.length - 0.01f);
		this.source.loop = this.IsApocalypticPhase;

		try
		{
			// While muted the clip and position are set, but playback waits for RefreshMuted on
			// unmute.
			if (!this.Muted)
			{
				this.source.Play();
			}
		}
		catch (Exception e)
		{
			Debug.LogError("AUDIO ERROR: " + e.Message);
		}
	}

	public void Play()
	{
		if (this.Muted)
		{
			return;
		}

		if (this.DEBUG_MUSIC) Debug.LogWarning("[Music] Play " + this.source.clip.name);

		// Play clears gameplayPaused and Pause sets it; through AnyPause this stops or resumes the
		// silence counter.
		this.gameplayPaused = false;
		try
		{
			this.source.Play();
		}
		catch (Exception e)
		{
			Cat.Debug.LogError(e.ToString());
		}
	}

	public void Pause()
	{
		if (this.Muted)
		{
			return;
		}

		if (this.DEBUG_MUSIC) Debug.LogWarning("[Music] Pause " + this.source.clip.name);

		this.gameplayPaused = true;
		this.source.Pause();
	}

	public void PlayThenFadeIn()
	{
		if (this.DEBUG_MUSIC)
		{
			Debug.LogWarning("[Music] PlayThenFadeIn " + this.source.clip.name);
		}

		// Each fade entry point stops all coroutines on this component first, so the new fade
		// replaces any running one.
		this.StopAllCoroutines();
		this.StartCoroutine(this.PlayThenFadeInCO());
	}

	public void FadeOut(float forcedFadeTime = 0f)
	{
		if (this.DEBUG_MUSIC)
		{
			Debug.LogWarning("[Music] FadeOut " + this.source.clip.name);
		}

		this.StopAllCoroutines();
		this.StartCoroutine(this.FadeOutCO(forcedFadeTime));
	}

	public void FadeOutAndStop()
	{
		if (this.DEBUG_MUSIC)
		{
			Debug.LogWarning("[Music] FadeOutAndStop " + this.source.clip?.name);
		}

		this.StopAllCoroutines();
		this.StartCoroutine(this.FadeOutAndStopCO());
	}

	public void FadeOutThenPause()
	{
		if (this.DEBUG_MUSIC)
		{
			Debug.LogWarning("[Music] FadeOutThenPause " + this.source.clip?.name);
		}

		this.StopAllCoroutines();
		this.StartCoroutine(this.FadeOutThenPauseCO());
	}

	public void FadeToClip(MusicDefinition def, float time = 0f)
	{
		if (this.DEBUG_MUSIC)
		{
			Debug.LogWarning("[Music] FadeToClip " + def.track.name);
		}

		// Cleared only when FadeToClipCO runs to its end.
		this.IsFading = true;
		this.StopAllCoroutines();
		this.StartCoroutine(this.FadeToClipCO(def, time));
	}

	private IEnumerator FadeToClipCO(MusicDefinition def, float time)
	{
		yield return FadeOutCO();

		this.PlayClip(def.track, time);

		yield return FadeInCO();

		this.IsFading = false;
	}

	private IEnumerator PlayThenFadeInCO()
	{
		if (!this.source.isPlaying)
		{
			this.Play();
			// Zeroed after Play so the fade starts from silence; a source already playing fades in
			// from its current volume.
			this.source.volume = 0;
		}

		yield return FadeInCO();
	}

	private IEnumerator FadeInCO()
	{
		// Adds deltaTime / DEFAULT_FADE_TIME each frame, one full unit per 2 s, so reaching 0.325
		// from 0 takes about 0.65 s; the final SetVolume trims the last step's overshoot.
		while (this.source.volume < this.ActualGlobalVolume)
		{
			this.SetVolume(this.source.volume + Time.deltaTime / DEFAULT_FADE_TIME);
			yield return null;
		}

		this.SetVolume(this.ActualGlobalVolume);
	}

	private IEnumerator FadeOutThenPauseCO()
	{
		yield return FadeOutCO();

		this.Pause();
	}

	private IEnumerator FadeOutAndStopCO()
	{
		yield return FadeOutCO();

		this.source.Stop();
	}

	private IEnumerator FadeOutCO(float forcedFadeTime = 0f)
	{
		// 0 selects DEFAULT_FADE_TIME.
		if (forcedFadeTime == 0) forcedFadeTime = DEFAULT_FADE_TIME;

		float t = 0;

		var startVolume = this.source.volume;

		while (t < forcedFadeTime)
		{
			t += Time.deltaTime;
			// Linear ramp from the starting volume: 0.6 over 2 s gives 0.3 after 1 s; after the
			// loop the volume is set to exactly 0.
			SetVolume(startVolume * (1f - t / forcedFadeTime));
			yield return null;
		}

		SetVolume(0);

		this.isFadingOutInGame = false;
	}

	public bool IsFadedIn
	{
		get
		{
			return this.source.volume == this.currentGlobalVolume;
		}
	}

	public bool IsFadedOut
	{
		get
		{
			return this.source.volume == 0;
		}
	}

	public void NotifyMusicChange(string name)
	{
		// The event fires only during play time.
		if (!Game.I.IsPlayTime())
		{
			return;
		}

		if (this.musicChangeHandler != null)
		{
			this.musicChangeHandler(this, name);
		}
	}

	public void StartApocalypse()
	{
		// PlayNextGame picks the boss index when IsApocalypticPhase holds, and sets it looping.
		PlayNextGame();
	}

	private void OnApplicationFocus(bool hasFocus)
	{
		// With the option off, losing focus never pauses music and focusPaused is held false.
		if (!OConfig.Instance.pauseMusicUnfocused)
		{
			this.focusPaused = false;
			return;
		}

		this.focusPaused = !hasFocus;

		// In silence phases only the flag changes; AnyPause then halts the silence counter until
		// focus returns.
		if (this.MusicPhase == GameMusicPhase.FirstSilence || this.MusicPhase == GameMusicPhase.SecondSilence)
		{
			return;
		}

		if (this.focusPaused)
		{
			// Remembered so regaining focus fades back in only music that was playing.
			this.wasPlaying = this.source.isPlaying;

			if (this.wasPlaying)
			{
				this.FadeOutThenPause();
			}
		}
		else if (this.wasPlaying)
		{
			this.PlayThenFadeIn();
		}
	}

	/// <summary>
	/// Reapplies ActualGlobalVolume immediately, picking up the current master volume and mute
	/// state.
	/// </summary>
	public void RefreshVolume()
	{
		SetVolume(this.ActualGlobalVolume);
	}
}
