/*
 * Builds the in-game settings screen at runtime and moves values between the UI and the saved
 * option store. InitialiseCO first loads the saved options, then clones a toggle, slider, dropdown
 * or key-binding prefab for each setting under its category pivot. Each clone gets a holder
 * component that has a read function and an apply callback, and every holder is kept in
 * allOptions. ApplyOptions, ReloadOptions and ConfirmOptions then run through that shared list to
 * apply, revert or commit pending changes. The remaining methods swap the visible category or
 * binding area, and Update handles the back input while one category is open.
 */
using EnumUtils = Cat.EnumUtils;
using Cat.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Scene component that owns the settings UI; InitialiseCO must run before ApplyOptions,
/// ReloadOptions, ConfirmOptions or ShowGroup, because those rely on the holders and newPivots that
/// it fills in.
/// </summary>
public class OptionsGenerator : MonoBehaviour
{
	/// <summary>
	/// Number of binding rows per column: the running binding count divided by this value picks the
	/// column pivot, so rows 0–14 go to column 0 and rows 15–29 to column 1.
	/// </summary>
	private int nItemsPerBindingColumn = 15;

	/// <summary>
	/// Every holder created by the GenerateOption overloads; the apply, reload and confirm passes
	/// iterate this list in creation order.
	/// </summary>
	private List<OptionsValueHolder> allOptions = new List<OptionsValueHolder>();

	/// <summary>
	/// Set when ShowGroup opens a category and cleared by the Update countdown; while it is true,
	/// the back input in Update leaves the category.
	/// </summary>
	public bool insideInnerSettings;

	/// <summary>
	/// When false, InitialiseCO creates no advancedZoom toggle.
	/// </summary>
	public static bool ALLOW_ADVANCED_ZOOM = true;

	public static bool NEW_SETTINGS_SCREEN = true;

	public ToggleOptionUI boolPrefab;

	public SliderOptionUI intPrefab;

	public DropdownOptionUI stringPrefab;

	public BindingOptionUI bindingPrefab;

	public Transform newPivot_Video;

	public Transform newPivot_Audio;

	public Transform newPivot_Game;

	public Transform newPivot_UI;

	public Transform newPivot_Controls;

	public Transform newPivot_Accessibility;

	/// <summary>
	/// Category pivots in the order Video, UI, Audio, Game, Controls, Accessibility; ShowGroup's
	/// index refers to this order, and the list is only rebuilt when NEW_SETTINGS_SCREEN is true.
	/// </summary>
	public List<Transform> newPivots;

	public Transform baseArea;

	public Transform controllerArea;

	public Transform keyboardArea;

	public GameObject controllerTab;

	/// <summary>
	/// Column pivots for controller bindings; the array needs one entry for each started block of
	/// nItemsPerBindingColumn valid inputs, or the index goes out of range.
	/// </summary>
	public Transform[] controlsPivotsController;

	public Transform[] controlsPivotsKeyboard;

	private const bool DEFAULT_APPLY_MANUALLY = true;

	public InputFocusGroupNonGeneric MainFocusGroup;

	/// <summary>
	/// Frames left before insideInnerSettings is cleared after a back press; while it is above
	/// zero, further back presses are ignored.
	/// </summary>
	private int insideInnerSettings_countdown;

	/// <summary>
	/// Adds a fixed set of extra resolution strings to the dropdown beside the ones the display
	/// reports.
	/// </summary>
	public static bool TESTING_WEIRD_RESOLUTIONS = false;
	/// <summary>
	/// Logs each keyboard binding option as it is generated.
	/// </summary>
	public static bool VERBOSE = false;

	/// <summary>
	/// Coroutine that builds every option in a fixed order; after most options it yields one frame
	/// whenever MapController.SCheckFrameElapsed returns true, which spreads the work over several
	/// frames.
	/// </summary>
	public IEnumerator InitialiseCO()
	{
		controllerTab.SetActive(false);
		// Loads the saved options first, so the read functions below show stored values rather
		// than defaults.
		Game.I.saveSystemOptions.Load();
		// Empties the holder list so that a second run does not keep the holders from an earlier
		// run.
		allOptions.Clear();
		if (NEW_SETTINGS_SCREEN)
		{
			newPivots = new List<Transform>();
			newPivots.Add(newPivot_Video);
			newPivots.Add(newPivot_UI);
			newPivots.Add(newPivot_Audio);
			newPivots.Add(newPivot_Game);
			newPivots.Add(newPivot_Controls);
			newPivots.Add(newPivot_Accessibility);
		}
		// HUD scale slider from 1 to 9; applying it also recomputes the camera's orthographic size
		// so the new scale shows at once.
		GenerateOption("hudScale", newPivot_UI, () => OConfig.Instance.hudScaleDeltaChoice, delegate (int v)
		{
			OConfig.Instance.hudScaleDeltaChoice = v;
			Game.I.cameraResizer.RefreshOrthoSize();
		}, 1, 9);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("pixel_perfect", newPivot_Video, () => OConfig.Instance.pixelPerfect, delegate (bool v)
		{
			OConfig.Instance.pixelPerfect = v;
			Game.I.cameraResizer.RefreshOrthoSize();
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		// A set, so a mode the display lists twice, or a test entry that matches a real one, gives
		// only one dropdown entry; the test list's repeated 2560x1440 entry also collapses to one.
		HashSet<string> detectedResolutions = new HashSet<string>();
		if (TESTING_WEIRD_RESOLUTIONS)
		{
			detectedResolutions.Add("1600x900 60Hz");
			detectedResolutions.Add("1366x768 60Hz");
			detectedResolutions.Add("3840x1600 60Hz");
			detectedResolutions.Add("2560x1440 60Hz");
			detectedResolutions.Add("3440x1440 60Hz");
			detectedResolutions.Add("2560x1440 60Hz");
			detectedResolutions.Add("2880x1800 60Hz");
		}
		Resolution[] resolutions = Screen.resolutions;
		int j;
		for (j = 0; j < resolutions.Length; j++)
		{
			Resolution resolution = resolutions[j];
			// Formats each entry as width x height and refresh rate, for example "1920x1080 60Hz",
			// which is the format the apply callback parses.
			detectedResolutions.Add(string.Format("{0}x{1} {2}Hz", resolution.width, resolution.height, resolution.refreshRate));
			if (CameraResizer.VERBOSE_RESOLUTION)
			{
				Cat.Debug.Log($"[Resolution] Supported res: {resolution}");
			}
		}
		// Builds the current choice from the stored width, height and refresh rate in the same
		// format, so it can match a dropdown entry.
		GenerateOption("resolution", newPivot_Video, delegate
		{
			int resWidth = OConfig.Instance.resWidth;
			int resHeight = OConfig.Instance.resHeight;
			string loadedRes = $"{resWidth}x{resHeight} {OConfig.Instance.refreshRate}Hz";
			if (CameraResizer.VERBOSE_RESOLUTION)
			{
				Cat.Debug.Log("[Resolution] LOADED res: " + loadedRes);
			}
			return loadedRes;
		}, delegate (string v)
		{
			// Parses the chosen string: "1920x1080 60Hz" splits on the space to give refresh 60,
			// and "1920x1080" splits on 'x' to give 1920 and 1080; a string with no space falls
			// back to 60Hz.
			int refreshRate = (v.Split(' ').Length == 1) ? 60 : int.Parse(v.Split(' ')[1].Replace("Hz", ""));
			string[] widthAndHeight = v.Split(' ')[0].Split('x');
			int width = int.Parse(widthAndHeight[0]);
			int height = int.Parse(widthAndHeight[1]);
			Game.I.cameraResizer.ApplyResolution(width, height, OConfig.Instance.fullscreenMode, refreshRate);
			Game.I.cameraResizer.RefreshOrthoSize();
		}, detectedResolutions.ToArray(), detectedResolutions.ToArray(), null, true, true);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		System.Array fullScreenModes = System.Enum.GetValues(typeof(FullScreenMode));
		List<string> fullScreenOptions = new List<string>();
		List<string> locs = new List<string>();
		foreach (object mode in fullScreenModes)
		{
			// Leaves out MaximizedWindow; every other FullScreenMode gets a dropdown value from
			// its enum name and a lower-case localisation key.
			if (!(((FullScreenMode)mode) == FullScreenMode.MaximizedWindow))
			{
				fullScreenOptions.Add(((FullScreenMode)mode).ToString());
				locs.Add("option_fullscreenmode_" + ((FullScreenMode)mode).ToString().ToLower());
			}
		}
		GenerateOption("fullscreenmode", newPivot_Video, () => OConfig.Instance.fullscreenMode.ToString(), delegate (string v)
		{
			FullScreenMode fullscreenmode = EnumUtils.Parse<FullScreenMode>(v);
			OConfig.Instance.fullscreenMode = fullscreenmode;
			Game.I.cameraResizer.SetFullscreenMode(EnumUtils.Parse<FullScreenMode>(v));
		}, fullScreenOptions.ToArray(), null, locs.ToArray(), true, true);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("pause_game_unfocused", newPivot_Game, () => OConfig.Instance.pauseGameUnfocused, delegate (bool v)
		{
			OConfig.Instance.pauseGameUnfocused = v;
			// Pausing when unfocused is stored as a flag, so runInBackground is set to its
			// inverse.
			UnityEngine.Application.runInBackground = !v;
		}, true, true);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		List<string> gameLanguages = new List<string>();
		gameLanguages.AddRange(PlayerGameDetails.availableGameLanguages);
		List<string> gameLanguagesKeys = new List<string>();
		for (j = 0; j < gameLanguages.Count; j++)
		{
			// Each language code gets a key of the form "language_" plus the code, for its display
			// name.
			gameLanguagesKeys.Add("language_" + gameLanguages[j]);
		}
		GenerateOption("language", newPivot_UI, () => OConfig.Instance.language.ToString(), delegate (string v)
		{
			OConfig.Instance.AssignLanguage(v);
			// Sets the localisation engine with the capitalised code, then reapplies the current
			// font to every text element.
			LocalizationEngine.SetLanguage(v.Capitalize());
			ChangeFont(OConfig.Instance.font);
		}, gameLanguages.ToArray(), null, gameLanguagesKeys.ToArray());
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		// The index in this array is the vSyncCount value itself: "none" is 0, "every" is 1,
		// "every_second" is 2.
		string[] vsyncOptions = new string[3] { "none", "every", "every_second" };
		List<string> vsyncLocs = new List<string>();
		for (j = 0; j < vsyncOptions.Length; j++)
		{
			vsyncLocs.Add("option_vsync_" + vsyncOptions[j]);
		}
		// Reads by indexing the array with the stored count, so the saved vsyncCount must be 0, 1
		// or 2.
		GenerateOption("vsync_count", newPivot_Video, () => vsyncOptions[OConfig.Instance.vsyncCount], delegate (string v)
		{
			int vsyncCount = System.Array.IndexOf(vsyncOptions, v);
			UnityEngine.QualitySettings.vSyncCount = vsyncCount;
			OConfig.Instance.vsyncCount = vsyncCount;
		}, vsyncOptions, null, vsyncLocs.ToArray(), true, true);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		// Frame-rate choices; "Uncapped" is stored as -1 and the others as their number.
		string[] framerateOptions = new string[4] { "30", "60", "120", "Uncapped" };
		List<string> framerateLocs = new List<string>();
		for (j = 0; j < framerateOptions.Length; j++)
		{
			framerateLocs.Add("option_fps_" + framerateOptions[j]);
		}
		GenerateOption("target_framerate", newPivot_Video, delegate
		{
			int targetFramerate = OConfig.Instance.targetFramerate;
			// Turns a stored -1 back into "Uncapped" so it matches the dropdown value.
			return (targetFramerate == -1) ? "Uncapped" : targetFramerate.ToString();
		}, delegate (string v)
		{
			// A string not covered by the cases keeps the starting value of 30; for example
			// "Uncapped" gives -1 and "120" gives 120.
			int targetFramerate = 30;
			switch (v)
			{
			case "30":
				targetFramerate = 30;
				break;
			case "60":
				targetFramerate = 60;
				break;
			case "120":
				targetFramerate = 120;
				break;
			case "Uncapped":
				targetFramerate = -1;
				break;
			}
			UnityEngine.Application.targetFrameRate = targetFramerate;
			OConfig.Instance.targetFramerate = targetFramerate;
		}, framerateOptions, null, framerateLocs.ToArray(), true, true);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("pause_music_unfocused", newPivot_Audio, () => OConfig.Instance.pauseMusicUnfocused, delegate (bool v)
		{
			OConfig.Instance.pauseMusicUnfocused = v;
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("master_on", newPivot_Audio, () => OConfig.Instance.masterOn, delegate (bool v)
		{
			OConfig.Instance.masterOn = v;
			if (v)
			{
				Game.I.audioController.UnmuteMaster();
			}
			else
			{
				Game.I.audioController.MuteMaster();
			}
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		// The volume sliders here run from 0 to GConfig.I.maxMusicLevelShown; their read function
		// gives 5, and the apply callback sends the chosen level straight to the controller.
		GenerateOption("master_level", newPivot_Audio, () => 5, Game.I.audioController.SetMasterVolume, 0, GConfig.I.maxMusicLevelShown);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("music_on", newPivot_Audio, () => OConfig.Instance.musicOn, delegate (bool v)
		{
			OConfig.Instance.musicOn = v;
			if (v)
			{
				Game.I.musicController.Unmute();
			}
			else
			{
				Game.I.musicController.Mute();
			}
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("music_level", newPivot_Audio, () => 5, Game.I.musicController.SetGlobalVolume, 0, GConfig.I.maxMusicLevelShown);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("sfx_on", newPivot_Audio, () => OConfig.Instance.sfxsOn, delegate (bool v)
		{
			OConfig.Instance.sfxsOn = v;
			if (v)
			{
				Game.I.audioController.Unmute(SfxType.Sfx);
			}
			else
			{
				Game.I.audioController.Mute(SfxType.Sfx);
			}
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("sfx_level", newPivot_Audio, () => 5, delegate (int v)
		{
			Game.I.audioController.SetGlobalVolume(v, SfxType.Sfx);
		}, 0, GConfig.I.maxMusicLevelShown);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("uisfx_on", newPivot_Audio, () => OConfig.Instance.uisfxOn, delegate (bool v)
		{
			OConfig.Instance.uisfxOn = v;
			if (v)
			{
				Game.I.audioController.Unmute(SfxType.UI);
			}
			else
			{
				Game.I.audioController.Mute(SfxType.UI);
			}
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("uisfx_level", newPivot_Audio, () => 5, delegate (int v)
		{
			Game.I.audioController.SetGlobalVolume(v, SfxType.UI);
		}, 0, GConfig.I.maxMusicLevelShown);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("voice_on", newPivot_Audio, () => OConfig.Instance.voiceOn, delegate (bool v)
		{
			OConfig.Instance.voiceOn = v;
			if (v)
			{
				Game.I.audioController.Unmute(SfxType.Voice);
			}
			else
			{
				Game.I.audioController.Mute(SfxType.Voice);
			}
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("voice_level", newPivot_Audio, () => 5, delegate (int v)
		{
			Game.I.audioController.SetGlobalVolume(v, SfxType.Voice);
		}, 0, GConfig.I.maxMusicLevelShown);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("audiofilter_on", newPivot_Audio, () => OConfig.Instance.AudioFilterOn, delegate (bool v)
		{
			OConfig.Instance.AudioFilterOn = v;
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		// Experimental builds opt into analytics at once and show no toggle; other builds show an
		// opt-in toggle whose callback opts in or out.
		if (VersionChecker.EXPERIMENTAL)
		{
			AnalyticsHelper.I.AnalyticsOptIn();
		}
		else
		{
			GenerateOption("analytics_optin", newPivot_Game, () => OConfig.Instance.analyticsOptedIn, delegate (bool v)
			{
				if (v)
				{
					AnalyticsHelper.I.AnalyticsOptIn();
				}
				else
				{
					AnalyticsHelper.I.AnalyticsOptOut();
				}
			});
		}
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("fastpassturn_on", newPivot_Game, () => OConfig.Instance.fasterPassTurn, delegate (bool v)
		{
			OConfig.Instance.fasterPassTurn = v;
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("superfastpassturn_on", newPivot_Game, () => OConfig.Instance.superPassTurn, delegate (bool v)
		{
			OConfig.Instance.superPassTurn = v;
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("skipdialogues_on", newPivot_Game, () => OConfig.Instance.SkipDialogues, delegate (bool v)
		{
			OConfig.Instance.SkipDialogues = v;
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("skipcutscenes_on", newPivot_Game, () => OConfig.Instance.SkipAllCutscenes, delegate (bool v)
		{
			OConfig.Instance.SkipAllCutscenes = v;
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("instantPopups_on", newPivot_Game, () => OConfig.Instance.InstantPopups, delegate (bool v)
		{
			OConfig.Instance.InstantPopups = v;
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		// Text speed slider from 0 to 3, stored directly in OConfig.
		GenerateOption("text_speed", newPivot_Accessibility, () => OConfig.Instance.textSpeed, delegate (int x)
		{
			OConfig.Instance.textSpeed = x;
		}, 0, 3);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("pan_speed", newPivot_Accessibility, () => 3, delegate (int x)
		{
			// The chosen pan speed goes to the camera zoomer's pan option and is not written to
			// OConfig here.
			Game.I.cameraZoomer.PanOption.SetOption(x);
		}, 1, 9);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("tooltip_delay", newPivot_Accessibility, () => 1, delegate (int x)
		{
			Game.I.toolTipPopUp.DelayOption.SetOption(x);
		}, 0, 9);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		// Starts with every FontChoice name; the generator passed below can rebuild this list
		// later for the holder.
		List<string> fontOptions = new List<string>();
		List<string> fontLocOptions = new List<string>();
		foreach (string fontName in System.Enum.GetNames(typeof(FontChoice)))
		{
			fontOptions.Add(fontName);
			fontLocOptions.Add("option_font_" + fontName.ToLower());
		}
		// Changing the font writes the parsed FontChoice and then reapplies it to all text; the
		// flags make it manual apply but not local.
		GenerateOption("accessible_font", newPivot_UI, () => OConfig.Instance.font.ToString(), delegate (string v)
		{
			OConfig.Instance.font = (FontChoice)System.Enum.Parse(typeof(FontChoice), v);
			ChangeFont(OConfig.Instance.font);
		}, fontOptions.ToArray(), null, fontLocOptions.ToArray(), true, false, delegate(OptionsStringHolder holder)
		{
			// Clears and refills the same captured lists, then assigns them to the holder, so the
			// shown fonts follow the language in effect when the generator runs.
			fontOptions.Clear();
			fontLocOptions.Clear();
			foreach (string item in System.Enum.GetNames(typeof(FontChoice)))
			{
				// OpenDyslexic is left out when the language is Asian or Polish; every other font
				// name is always kept.
				if (!(item == "OpenDyslexic") || !OConfig.Instance.IsAsianLanguage)
				{
					if (!(item == "OpenDyslexic") || !OConfig.Instance.IsPolish)
					{
						fontOptions.Add(item);
						fontLocOptions.Add("option_font_" + item.ToLower());
					}
				}
			}
			holder.values = fontOptions.ToArray();
			holder.locValuesKeys = fontLocOptions.ToArray();
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		if (ALLOW_ADVANCED_ZOOM)
		{
			GenerateOption("advancedZoom", newPivot_UI, () => OConfig.Instance.advancedZoom, delegate (bool v)
			{
				OConfig.Instance.advancedZoom = v;
			});
		}
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("minimum_font_size", newPivot_UI, () => OConfig.Instance.ForceMinFontSize, delegate (bool x)
		{
			OConfig.Instance.ForceMinFontSize = x;
			// Forcing a minimum font size takes effect by reapplying the current font to all text
			// elements.
			ChangeFont(OConfig.Instance.font);
		});
		GenerateOption("lock_cursor", newPivot_UI, () => OConfig.Instance.clampCursor, delegate (bool v)
		{
			OConfig.Instance.clampCursor = v;
			// Clamping or releasing the cursor happens as soon as the value is applied, besides
			// being stored.
			if (v)
			{
				CursorLocker.ClampCursor();
			}
			else
			{
				CursorLocker.ReleaseCursor();
			}
		}, true, true);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("disable_blood", newPivot_Accessibility, () => OConfig.Instance.disableBlood, delegate (bool v)
		{
			OConfig.Instance.disableBlood = v;
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("disable_trembles", newPivot_Accessibility, () => OConfig.Instance.disableTrembles, delegate (bool v)
		{
			OConfig.Instance.disableTrembles = v;
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("disable_flashes", newPivot_Accessibility, () => OConfig.Instance.disableFlashes, delegate (bool v)
		{
			OConfig.Instance.disableFlashes = v;
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("gamma", newPivot_Video, () => OConfig.Instance.gammaChoice, delegate (int v)
		{
			OConfig.Instance.gammaChoice = v;
			// Maps the 1–100 choice onto gamma 0.8–1.2: a choice of 50 gives a ratio of 0.5 and
			// gamma 1.0, and 100 gives 1.2.
			float gammaRatio = (float)OConfig.Instance.gammaChoice / 100f;
			float gamma = Mathf.Lerp(0.8f, 1.2f, gammaRatio);
			// Calls UIUtils.SetupCameras before the UI camera's colour correction component is
			// read.
			UIUtils.SetupCameras();
			UIUtils.uiCamera.GetComponent<ColorCorrectionCurves>().gamma = gamma;
		}, 1, 100);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("saturation", newPivot_Video, () => OConfig.Instance.saturationChoice, delegate (int v)
		{
			OConfig.Instance.saturationChoice = v;
			// Same mapping onto saturation 0.7–1.3: a choice of 50 gives 1.0, and 100 gives 1.3.
			float saturationRatio = (float)OConfig.Instance.saturationChoice / 100f;
			float saturation = Mathf.Lerp(0.7f, 1.3f, saturationRatio);
			UIUtils.uiCamera.GetComponent<ColorCorrectionCurves>().saturation = saturation;
		}, 1, 100);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("showSingleResMods", newPivot_UI, () => OConfig.Instance.ShowSingleResMods, delegate (bool v)
		{
			OConfig.Instance.ShowSingleResMods = v;
			Game.I.resourcesPoolGui.RefreshAllModifiersPostSetting();
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("allowCameraEdgePanning", newPivot_Controls, () => OConfig.Instance.AllowCameraEdgePanning, delegate (bool v)
		{
			OConfig.Instance.AllowCameraEdgePanning = v;
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("useHardwareCursor", newPivot_UI, () => OConfig.Instance.useHardwareCursor, delegate (bool v)
		{
			OConfig.Instance.useHardwareCursor = v;
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("allowCursorClickAnimation", newPivot_Accessibility, () => OConfig.Instance.allowCursorClickAnimation, delegate (bool v)
		{
			OConfig.Instance.allowCursorClickAnimation = v;
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("invertHighlightToggle", newPivot_UI, () => OConfig.Instance.invertHighlightToggle, delegate (bool v)
		{
			OConfig.Instance.invertHighlightToggle = v;
			Game.I.resourcesPoolGui.RefreshAllModifiersPostSetting();
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		// The two pass-turn confirmation toggles are created only when the matching GConfig flag
		// is on.
		if (GConfig.I.workersPassTurnConfirmation)
		{
			GenerateOption("confirmPassTurnOnWorkers", newPivot_Game, () => OConfig.Instance.confirmPassTurnOnWorkers, delegate (bool v)
			{
				OConfig.Instance.confirmPassTurnOnWorkers = v;
			});
		}
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		if (GConfig.I.hungerPassTurnConfirmation)
		{
			GenerateOption("confirmPassTurnOnHunger", newPivot_Game, () => OConfig.Instance.confirmPassTurnOnHunger, delegate (bool v)
			{
				OConfig.Instance.confirmPassTurnOnHunger = v;
			});
		}
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("inputSensitivity", newPivot_Controls, () => OConfig.Instance.inputSensitivityChoice, delegate (int v)
		{
			OConfig.Instance.inputSensitivityChoice = v;
		}, 1, 10);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("zoomSensitivity", newPivot_Controls, () => OConfig.Instance.zoomSensitivityChoice, delegate (int v)
		{
			OConfig.Instance.zoomSensitivityChoice = v;
		}, 1, 30);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("controllerPassTurnDelay", newPivot_Controls, () => OConfig.Instance.controllerPassTurnDelay, delegate (int x)
		{
			OConfig.Instance.controllerPassTurnDelay = x;
		}, 0, 2);
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("enableNativeController", newPivot_Controls, () => OConfig.Instance.enableNativeController, delegate (bool v)
		{
			OConfig.Instance.enableNativeController = v;
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		GenerateOption("allowHolidayChanges", newPivot_Game, () => OConfig.Instance.allowHolidayChanges, delegate (bool v)
		{
			OConfig.Instance.allowHolidayChanges = v;
		});
		if (MapController.SCheckFrameElapsed())
		{
			yield return null;
		}
		StaticInput.SwitchInputSystem(StaticInput.CurrentInputSystem);
		// All GameInput values are sorted into a display order before one binding row is made for
		// each system that supports that input.
		GameInput[] allInputs = (GameInput[])System.Enum.GetValues(typeof(GameInput));
		List<GameInput> sortedInputs = allInputs.ToList();
		// Listed inputs get small fixed ranks; every other input gets 10000 plus its enum value,
		// so it comes after them in enum order.
		sortedInputs.SortBy(delegate(GameInput x)
		{
			switch (x)
			{
			case GameInput.mainAction:
				return 0;
			case GameInput.secondaryAction:
				return 1;
			case GameInput.optionAgepedia:
				return 2;
			case GameInput.passTurn:
				return 3;
			case GameInput.pause:
				return 4;
			case GameInput.openResearch:
				return 5;
			case GameInput.optionHints:
				return 6;
			case GameInput.cameraPan:
				return 7;
			case GameInput.cameraZoomIn:
				return 8;
			case GameInput.cameraZoomOut:
				return 9;
			case GameInput.cameraZoomHold:
				return 10;
			case GameInput.cameraUp:
				return 10;
			case GameInput.cameraDown:
				return 11;
			case GameInput.cameraLeft:
				return 12;
			case GameInput.cameraRight:
				return 13;
			default:
				return 10000 + (int)x;
			}
		});
		// Separate counters, so controller and keyboard rows each fill their own columns from
		// zero.
		int controllerSeq = 0;
		int keyboardSeq = 0;
		int i = 0;
		while (i < sortedInputs.Count)
		{
			GameInput gameInput = sortedInputs[i];
			// Skips inputs that have no entry in StaticInput.Bindings, as well as the NONE and
			// COUNT markers.
			if (StaticInput.Bindings.ContainsKey(gameInput) && gameInput != GameInput.NONE && gameInput != GameInput.COUNT)
			{
				// Kept as an int so the closures can index the binding arrays in OConfig.
				int _gameInput = (int)gameInput;
				if (StaticInput.IsKeyValidForSystem(gameInput, InputSystem.Controller))
				{
					// Copies the counter before the increment, so this row's column comes from its
					// own position.
					int iControllerSeq = controllerSeq;
					// The option key becomes "bind_" plus the input name plus "controller", which
					// keeps it apart from the keyboard row for the same input; applying writes the
					// config array and rebinds the input.
					GenerateOption($"bind_{gameInput}", controlsPivotsController[iControllerSeq / nItemsPerBindingColumn], () => OConfig.Instance.KeyBindings_Controller[_gameInput], delegate (int v)
					{
						OConfig.Instance.KeyBindings_Controller[_gameInput] = v;
						StaticInput.SetBinding(gameInput, (SharedKey)v, InputSystem.Controller);
					}, 0, 1, true, true, InputSystem.Controller, gameInput, "controller");
					controllerSeq++;
					if (MapController.SCheckFrameElapsed())
					{
						yield return null;
					}
				}
				if (StaticInput.IsKeyValidForSystem(gameInput, InputSystem.MouseAndKeyboard))
				{
					int iKeyboardSeq = keyboardSeq;
					if (VERBOSE)
					{
						Cat.Debug.LogError($"[Options] generating Keyboard option for {_gameInput}");
					}
					// Keyboard version of the controller row: it stores into KeyBindings_Keyboard
					// and rebinds for MouseAndKeyboard, with the "keyboard" suffix.
					GenerateOption($"bind_{gameInput}", controlsPivotsKeyboard[iKeyboardSeq / nItemsPerBindingColumn], () => OConfig.Instance.KeyBindings_Keyboard[_gameInput], delegate (int v)
					{
						OConfig.Instance.KeyBindings_Keyboard[_gameInput] = v;
						StaticInput.SetBinding(gameInput, (SharedKey)v, InputSystem.MouseAndKeyboard);
					}, 0, 1, true, true, InputSystem.MouseAndKeyboard, gameInput, "keyboard");
					keyboardSeq++;
					if (MapController.SCheckFrameElapsed())
					{
						yield return null;
					}
				}
			}
			i++;
		}
	}

	/// <summary>
	/// Passes true to GetComponentsInChildren, so inactive text under the main GUI also gets the
	/// new font.
	/// </summary>
	private void ChangeFont(FontChoice choice)
	{
		foreach (TextUI textUI in Game.I.guiMain.GetComponentsInChildren<TextUI>(true))
		{
			textUI.SetFont(choice);
		}
	}

	/// <summary>
	/// Creates a toggle under the given pivot, sets its tooltip key to "tp_option_" plus the key,
	/// and stores the key, callbacks and flags on a bool holder that goes into allOptions.
	/// </summary>
	private void GenerateOption(string key, Transform parentTr, Func<bool> readFunc, Action<bool> onApply, bool applyManually = true, bool localSetting = false)
	{
		ToggleOptionUI toggleOptionUI = boolPrefab.Clone(parentTr);
		toggleOptionUI.autoTooltipKey = "tp_option_" + key;
		ParamOptionsBoolHolder orAddComponent = toggleOptionUI.GetOrAddComponent<ParamOptionsBoolHolder>();
		orAddComponent.options_key = key;
		orAddComponent.loc_key = key;
		orAddComponent.readFunc = readFunc;
		orAddComponent.onApply = onApply;
		orAddComponent.gameObject.name = "Option_" + key;
		orAddComponent.applyManually = applyManually;
		orAddComponent.localSetting = localSetting;
		allOptions.Add(orAddComponent);
	}

	/// <summary>
	/// Only the UI and Video pivots count as local, and ShouldBeLocal is used just by the int
	/// overload.
	/// </summary>
	private bool ShouldBeLocal(Transform parentTr)
	{
		if (parentTr == newPivot_UI)
		{
			return true;
		}
		if (parentTr == newPivot_Video)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Creates a slider, or a binding row when isBinding is set, and gives it an int holder with
	/// the read and apply callbacks and the range min..max.
	/// </summary>
	private void GenerateOption(string key, Transform parentTr, Func<int> readFunc, Action<int> onApply, int min, int max, bool applyManually = true, bool isBinding = false, InputSystem inputSystem = InputSystem.MouseAndKeyboard, GameInput input = GameInput.NONE, string keysuffix = "", bool localSetting = false)
	{
		// This replaces the localSetting argument, so an int option is local only when its pivot
		// is the UI or Video pivot.
		localSetting = ShouldBeLocal(parentTr);
		OptionUI optionUI = ((!isBinding) ? ((OptionUI)intPrefab.Clone(parentTr)) : ((OptionUI)bindingPrefab.Clone(parentTr)));
		if (!isBinding)
		{
			// Binding rows get no automatic tooltip key; only sliders do.
			optionUI.autoTooltipKey = "tp_option_" + key;
		}
		if (isBinding)
		{
			(optionUI as BindingOptionUI).InputSystem = inputSystem;
			(optionUI as BindingOptionUI).AssignedGameInput = input;
		}
		ParamOptionsIntHolder orAddComponent = optionUI.GetOrAddComponent<ParamOptionsIntHolder>();
		// The suffix is added only to the storage key; loc_key and the object name keep the bare
		// key.
		orAddComponent.options_key = key + keysuffix;
		orAddComponent.loc_key = key;
		orAddComponent.readFunc = readFunc;
		orAddComponent.onApply = onApply;
		orAddComponent.minimum = min;
		orAddComponent.maximum = max;
		orAddComponent.gameObject.name = "Option_" + key;
		orAddComponent.applyManually = applyManually;
		orAddComponent.localSetting = localSetting;
		allOptions.Add(orAddComponent);
		// Binding rows are also registered with the options message in its keyboard or controller
		// list, chosen by the input system.
		if (isBinding)
		{
			if (inputSystem == InputSystem.MouseAndKeyboard)
			{
				Game.I.optionsMessage.keyboardBindingUIs.Add(optionUI as BindingOptionUI);
			}
			else
			{
				Game.I.optionsMessage.controllerBindingUIs.Add(optionUI as BindingOptionUI);
			}
		}
	}

	/// <summary>
	/// Creates a dropdown whose holder keeps the raw values, optional display strings or
	/// localisation keys, and an optional generator that can replace values and keys later.
	/// </summary>
	private void GenerateOption(string key, Transform parentTr, Func<string> readFunc, Action<string> onApply, string[] values, string[] locValues = null, string[] locValuesKeys = null, bool applyManually = true, bool localSetting = false, Action<OptionsStringHolder> generator = null)
	{
		DropdownOptionUI dropdownOptionUI = stringPrefab.Clone(parentTr);
		dropdownOptionUI.autoTooltipKey = "tp_option_" + key;
		ParamOptionsStringHolder orAddComponent = dropdownOptionUI.GetOrAddComponent<ParamOptionsStringHolder>();
		orAddComponent.options_key = key;
		orAddComponent.loc_key = key;
		orAddComponent.readFunc = readFunc;
		orAddComponent.onApply = onApply;
		orAddComponent.values = values;
		orAddComponent.locValues = locValues;
		orAddComponent.locValuesKeys = locValuesKeys;
		orAddComponent.gameObject.name = "Option_" + key;
		orAddComponent.applyManually = applyManually;
		orAddComponent.localSetting = localSetting;
		orAddComponent.generator = generator;
		allOptions.Add(orAddComponent);
	}

	/// <summary>
	/// Asks each holder to apply its pending change, then calls RefreshUI.
	/// </summary>
	public void ApplyOptions()
	{
		foreach (OptionsValueHolder allOption in allOptions)
		{
			allOption.CheckPendingApply();
		}
		RefreshUI();
	}

	private void RefreshUI()
	{
	}

	/// <summary>
	/// Reloads the saved options before telling each holder to go back to its previous value.
	/// </summary>
	public void ReloadOptions()
	{
		Game.I.saveSystemOptions.Load();
		foreach (OptionsValueHolder allOption in allOptions)
		{
			allOption.ReloadPreviousValue();
		}
	}

	/// <summary>
	/// Saves the options store, then has every holder take its current value as the new previous
	/// value.
	/// </summary>
	public void ConfirmOptions()
	{
		Game.I.saveSystemOptions.Save();
		foreach (OptionsValueHolder allOption in allOptions)
		{
			allOption.ConfirmPreviousValue();
		}
	}

	/// <summary>
	/// Shows the base settings area again and hides both binding areas.
	/// </summary>
	public void CloseBindings()
	{
		baseArea.SetActive(true);
		keyboardArea.SetActive(false);
		controllerArea.SetActive(false);
	}

	/// <summary>
	/// Shows only the controller binding area and moves input focus to the first option in the
	/// options message's focus group.
	/// </summary>
	public void OpenControllerBindings()
	{
		baseArea.SetActive(false);
		keyboardArea.SetActive(false);
		controllerArea.SetActive(true);
		StaticInput.ForceInGameStartFocusOn<OptionUI>(Game.I.optionsMessage.GetComponentInChildren<OptionUIFocusGroup>(true));
	}

	/// <summary>
	/// Shows only the keyboard binding area, with the same focus move as the controller version.
	/// </summary>
	public void OpenKeyboardBindings()
	{
		baseArea.SetActive(false);
		keyboardArea.SetActive(true);
		controllerArea.SetActive(false);
		StaticInput.ForceInGameStartFocusOn<OptionUI>(Game.I.optionsMessage.GetComponentInChildren<OptionUIFocusGroup>(true));
	}

	/// <summary>
	/// Activates only the pivot at the given index; an index outside the list hides every pivot and
	/// leaves insideInnerSettings as it was.
	/// </summary>
	public void ShowGroup(int index)
	{
		for (int i = 0; i < newPivots.Count; i++)
		{
			Transform transform = newPivots[i];
			transform.SetActive(index == i);
			// For the pivot that is now active, the scroll rect gets it as content, its focus
			// group is pushed and focused, and the back input is armed.
			if (transform.gameObject.activeSelf)
			{
				transform.GetComponentInParent<AdvancedScrollRect>().content = transform.GetComponent<RectTransform>();
				StaticInput.AddToStackAndFocus(transform.GetComponentInParent<OptionUIFocusGroup>(true));
				insideInnerSettings = true;
			}
		}
	}

	/// <summary>
	/// Runs each frame: it counts down the back-press lockout, and it leaves the open category when
	/// back is pressed.
	/// </summary>
	public void Update()
	{
		if (insideInnerSettings_countdown > 0)
		{
			insideInnerSettings_countdown--;
			// When the countdown reaches zero, the category is marked closed, so the back check
			// below does nothing until ShowGroup opens one again.
			if (insideInnerSettings_countdown == 0)
			{
				insideInnerSettings = false;
			}
		}
		// Back is handled only inside a category, outside a lockout, and when no special focus is
		// active.
		if (insideInnerSettings && insideInnerSettings_countdown == 0 && !FocusGroupStatics.InSpecialFocus && StaticInput.InputDown(GameInput.back))
		{
			StaticInput.RevertToLastInStack();
			// Starts a three-frame lockout: further back presses are ignored, and
			// insideInnerSettings is cleared on the third frame.
			insideInnerSettings_countdown = 3;
		}
	}
}
