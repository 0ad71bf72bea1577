using UnityEngine;

// The panel of the game's changes per version, opened from the main menu's changelog button (its text is the panel's own).
public class ChangelogMessage : MessagePanel
{
    private static ChangelogMessage _instance;
    public static ChangelogMessage I => _instance;

    public override void Awake()
    {
        _instance = this;
        base.Awake();
    }
}
