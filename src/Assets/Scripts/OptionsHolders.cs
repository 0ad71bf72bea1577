/*
 * Option holders that each bind one settings value to its effect on the game. InitParameters
 * supplies the storage key, the default and the allowed range or values. ApplyValue pushes a
 * chosen value into config, audio, quality or frame-rate settings. The Param variants take their
 * default from a read delegate and forward changes to an apply delegate, so callers can build
 * options without a subclass.
 */
using System;
using System.Linq;
using UnityEngine;
using static Game;

using static UnityEngine.Application;


public class AutoPassOptionHolder : OptionsBoolHolder
{
    protected override void InitParameters()
    {
        options_key = "autopass_on";
        // The default mirrors the demo-mode flag as it stands at initialisation.
        defaultIsOn = Config.AUTO_DEMO_MODE;
    }

    protected override void ApplyValue(bool b)
    {
        if (b)
        {
            Config.AUTO_DEMO_MODE = true;
            // The AutoTurnAdvance object is found by a scene search on every change.
            GameObject.FindObjectOfType<AutoTurnAdvance>().StartAutoAdvance();
        }
        else
        {
            Config.AUTO_DEMO_MODE = false;
            GameObject.FindObjectOfType<AutoTurnAdvance>().StopAutoAdvance();
        }
    }
}

public class HintsOptionHolder : OptionsBoolHolder
{
    protected override void InitParameters()
    {
        options_key = "hints_on";
        defaultIsOn = OConfig.Instance.showHints;
    }
    
    protected override void ApplyValue(bool b)
    {
        OConfig.Instance.showHints = b;
    }
}

public class MusicLevelOptionHolder : OptionsIntHolder
{
    protected override void InitParameters()
    {
        options_key = "music_level";
        minimum = 0;
        // Levels run from 0 to 9, with 5 as the default, and are passed as-is to the music
        // controller.
        maximum = 9;
        defaultValue = 5;
    }

    protected override void ApplyValue(int v)
    {
        I.musicController.SetGlobalVolume(v);
    }
}

public class ParamOptionsIntHolder : OptionsIntHolder
{
    public Func<int> readFunc;
    public Action<int> onApply;

    protected override void InitParameters()
    {
        // readFunc must be assigned before initialisation, because its result becomes the default.
        defaultValue = readFunc();
    }
    
    protected override void ApplyValue(int v)
    {
        onApply.Trigger(v);
    }
}

public class ParamOptionsStringHolder : OptionsStringHolder
{
    public Func<string> readFunc;
    public Action<string> onApply;

    protected override void InitParameters()
    {
        defaultValue = readFunc();
    }
    
    protected override void ApplyValue(string s)
    {
        // An unlisted value is replaced by the default, both for this call and as the stored
        // current value.
        if (!values.Contains(s))
        {
            Debug.LogError($"Value [{s}] is not among the available options. Reverting to default {defaultValue}");
            s = defaultValue;
            currentValue = defaultValue;
        }
        
        try
        {
            onApply.Invoke(s);
        }
        catch (Exception e)
        {
            Debug.LogError($"Error while apply param string value {s}: {e}. Reverting to the default.");
            onApply.Invoke(defaultValue);
            currentValue = defaultValue;
        }
    }
}

public class QualityOptionHolder : OptionsStringHolder
{
    protected override void InitParameters()
    {
        options_key = "quality_level";
        defaultValue = "medium";
        values = new [] { "low", "medium", "high" };
    }
    
    protected override void ApplyValue(string s)
    {
        // Maps the names to quality indices 1, 3 and 5; medium and any unknown string both give 3.
        int val = 3;
        switch (s)
        {
            case "low":
                val = 1;
                break;
            case "medium":
                val = 3;
                break;
            case "high":
                val = 5;
                break;
        }
        QualitySettings.SetQualityLevel(val);
    }
}

public class TargetFramerateOptionHolder : OptionsStringHolder
{
    protected override void InitParameters()
    {
        options_key = "target_framerate";
        defaultValue = "30";
        values = new [] { "30", "60" };
    }
    
    protected override void ApplyValue(string s)
    {
        int val = 3;
        switch (s)
        {
            case "30":
                val = 30;
                break;
            case "60":
                val = 60;
                break;
        }
        // Sets Application.targetFrameRate through the static import of UnityEngine.Application.
        targetFrameRate = val;
    }
}

public class MusicOptionHolder : OptionsBoolHolder
{
    private MusicController musicController;

    protected override void InitParameters()
    {
        options_key = "music_on";
        defaultIsOn = OConfig.Instance.musicOn;
        // The controller is cached at initialisation, so it must already exist on the game
        // singleton by then.
        musicController = I.musicController;
    }
    
    protected override void ApplyValue(bool b)
    {
        // The flag is saved to config before the mute state changes.
        OConfig.Instance.musicOn = b;
        if (b)
        {
            musicController.Unmute();
        }
        else
        {
            musicController.Mute();
        }
    }
}
