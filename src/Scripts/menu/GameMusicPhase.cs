/// <summary>
/// Music playback steps in order: a clip, silence, a pause clip, a second silence.
/// </summary>
public enum GameMusicPhase {
	PlayingClip,
	FirstSilence,
	PauseClip,
	SecondSilence,
};
