/// <summary>
/// Font options: the default font, an accessible one, and OpenDyslexic.
/// </summary>
public enum FontChoice {
    Default,
    Accessible,
    OpenDyslexic,
};
