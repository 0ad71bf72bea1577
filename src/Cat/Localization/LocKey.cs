/*
 * Either a localization key with parameters or raw text. Text resolves it through
 * LocalizationEngine at each read, so the current language is used.
 */
using Cat.Localization;

// A localization key with its parameters, or a raw text already localized; the default is the empty key
public struct LocKey
{
    private readonly string key;
    private readonly string[] args;
    private readonly bool raw;

    public LocKey(string key, params string[] args)
    {
        this.key = key;
        this.args = args;
        raw = false;
    }

    private LocKey(string text, bool raw)
    {
        key = text;
        args = null;
        this.raw = raw;
    }

    /// <summary>
    /// default has a null key, so Exists is false and Text is empty.
    /// </summary>
    public static LocKey Empty => default;
    public static LocKey EMPTY() { return default; }
    public static LocKey RAW(string text) { return new LocKey(text, true); }

    public bool Exists => !string.IsNullOrEmpty(key) && (raw || LocalizationEngine.HasKey(key));

    public string Text
    {
        get
        {
            if (string.IsNullOrEmpty(key)) return string.Empty;
            // Raw text is returned as given. Otherwise GetText returns the key itself when the key
            // has no row.
            return raw ? key : LocalizationEngine.GetText(key, args);
        }
    }

    public override string ToString() { return Text; }
}
