/// <summary>
/// Four sound effect categories: voice, effects, interface and jingle.
/// </summary>
public enum SfxType { Voice, Sfx, UI, Jingle }
