/*
 * Palette ints become Color fields once, at static initialisation, through FromHex. The Colorize
 * overloads chain from a definition to its kind, from a kind to a palette colour, from a colour to
 * a hex string, and from that to a color tag around the text. The other mappings pick a palette
 * entry for a danger level, an event nature, a pulse or a text colour, each with a fallback for
 * the cases it does not list.
 */
using UnityEngine;

/// <summary>
/// The game's colours: the DawnBringer 32 palette under its colour names, a colour per kind of definition,
/// and the rich-text (&lt;color=#..&gt;) helpers that paint strings with them.
/// </summary>
public static class ColorHelper
{
    public static readonly Color Black = FromHex(0x000000);
    public static readonly Color Valhalla = FromHex(0x222034);
    public static readonly Color Loulou = FromHex(0x45283c);
    public static readonly Color OiledCedar = FromHex(0x663931);
    public static readonly Color Rope = FromHex(0x8f563b);
    public static readonly Color TahitiGold = FromHex(0xdf7126);
    public static readonly Color Twine = FromHex(0xd9a066);
    public static readonly Color Pancho = FromHex(0xeec39a);
    public static readonly Color GoldenFizz = FromHex(0xfbf236);
    public static readonly Color Atlantis = FromHex(0x99e550);
    public static readonly Color Christi = FromHex(0x6abe30);
    public static readonly Color ElfGreen = FromHex(0x37946e);
    public static readonly Color Dell = FromHex(0x4b692f);
    public static readonly Color DeepKoamaru = FromHex(0x3f3f74);
    public static readonly Color VeniceBlue = FromHex(0x306082);
    public static readonly Color RoyalBlue = FromHex(0x5b6ee1);
    public static readonly Color Cornflower = FromHex(0x639bff);
    public static readonly Color Viking = FromHex(0x5fcde4);
    public static readonly Color LightSteelBlue = FromHex(0xcbdbfc);
    public static readonly Color White = FromHex(0xffffff);
    public static readonly Color Heather = FromHex(0x9badb7);
    public static readonly Color Topaz = FromHex(0x847e87);
    public static readonly Color DimGray = FromHex(0x696a6a);
    public static readonly Color SmokeyAsh = FromHex(0x595652);
    public static readonly Color Clairvoyant = FromHex(0x76428a);
    public static readonly Color BrownRed = FromHex(0xac3232);
    public static readonly Color Mandy = FromHex(0xd95763);
    public static readonly Color Plum = FromHex(0xd77bba);
    public static readonly Color RainForest = FromHex(0x8f974a);

    /// <summary> White with no alpha: a character that is laid out but not yet shown </summary>
    public static readonly Color Invisible = new Color(1f, 1f, 1f, 0f);

    /// <summary> A pink outside the palette (the one EventEffect paints vague threats with) </summary>
    public const string AddedPink_Hex = "#ff8099";

    /// <summary> An event that was completely prevented: greyed out, no longer a threat </summary>
    public static Color PreventedColor => Heather;

    /// <summary>
    /// Splits the int into bytes: 0xff8000 gives r 255, g 128, b 0, always with full alpha.
    /// </summary>
    static Color FromHex(int rgb) => ColorFromInts((rgb >> 16) & 0xff, (rgb >> 8) & 0xff, rgb & 0xff, 255);

    /// <summary>
    /// Each channel is divided by 255, so 0 to 255 maps to 0 to 1; 128 becomes about 0.502.
    /// </summary>
    public static Color ColorFromInts(int r, int g, int b, int a) => new Color(r / 255f, g / 255f, b / 255f, a / 255f);

    /// <summary> "#rrggbb" (and "aa" when not opaque) </summary>
    static string ToHex(Color c)
    {
        // The Color32 conversion clamps each channel and rounds it to a byte; alpha is written
        // only when it is below 255, so Invisible gives "#ffffff00".
        Color32 c32 = c;
        return c32.a == 255 ? $"#{c32.r:x2}{c32.g:x2}{c32.b:x2}" : $"#{c32.r:x2}{c32.g:x2}{c32.b:x2}{c32.a:x2}";
    }

    /// <summary>
    /// Wraps the text with the hex as given: "Farm" with AddedPink_Hex gives
    /// "&lt;color=#ff8099&gt;Farm&lt;/color&gt;".
    /// </summary>
    public static string HTMLColor(this string txt, string hex) => $"<color={hex}>{txt}</color>";

    /// <summary>
    /// E.g. White becomes "#ffffff", so the text is wrapped in &lt;color=#ffffff&gt;.
    /// </summary>
    public static string Colorize(this string txt, Color color) => HTMLColor(txt, ToHex(color));

    public static string Colorize(this string txt, GameDefinitionType defType) => Colorize(txt, DefTypeColor(defType));

    /// <summary>
    /// Goes through the definition's DefType, so every definition of one kind gets the same colour.
    /// </summary>
    public static string Colorize(this string txt, GameElementDefinition def) => Colorize(txt, GameDefColor(def));

    /// <summary>
    /// A null def throws here when DefType is read.
    /// </summary>
    public static Color GameDefColor(GameElementDefinition def) => DefTypeColor(def.DefType);

    /// <summary>
    /// Several kinds share a colour (creatures and pips, jobs and classes), and any kind not listed
    /// is white.
    /// </summary>
    public static Color DefTypeColor(GameDefinitionType defType) => defType switch
    {
        GameDefinitionType.EventDefinition => Mandy,
        GameDefinitionType.BuildingDefinition => TahitiGold,
        GameDefinitionType.TerrainDefinition => Christi,
        GameDefinitionType.CreatureDefinition => Atlantis,
        GameDefinitionType.PipDefinition => Atlantis,
        GameDefinitionType.ResourceType => GoldenFizz,
        GameDefinitionType.ScaleDefinition => Viking,
        GameDefinitionType.Trait => Plum,
        GameDefinitionType.ElderDefinition => LightSteelBlue,
        GameDefinitionType.VIPDefinition => Twine,
        GameDefinitionType.MorphDefinition => Clairvoyant,
        GameDefinitionType.GodDefinition => Pancho,
        GameDefinitionType.BSSDefinition => BrownRed,
        GameDefinitionType.CSSDefinition => Clairvoyant,
        GameDefinitionType.JobDefinition => Cornflower,
        GameDefinitionType.ClassDefinition => Cornflower,
        GameDefinitionType.RaceDefinition => Twine,
        GameDefinitionType.ActionDefinition => Viking,
        GameDefinitionType.OutStructureDefinition => Rope,
        GameDefinitionType.LabelDefinition => Heather,
        GameDefinitionType.MechanicDefinition => RoyalBlue,
        _ => White,
    };

    /// <summary> From mild (level 1) to deadly: yellow, orange, red, dark red, purple </summary>
    public static Color DangerHue(int level)
    {
        // Zero and negative levels share level 1's yellow.
        if (level <= 1) return GoldenFizz;
        switch (level)
        {
            case 2: return TahitiGold;
            case 3: return Mandy;
            case 4: return BrownRed;
            // Level 5 and every level above it are purple.
            default: return Clairvoyant;
        }
    }

    /// <summary>
    /// Preventable threats are orange and unpreventable ones dark red.
    /// </summary>
    public static Color PreventableColor(bool preventable) => preventable ? TahitiGold : BrownRed;

    /// <summary>
    /// Any nature not listed falls back to Mandy; several share a colour, such as Lucky and
    /// ApocalypticLucky.
    /// </summary>
    public static Color EventNatureColor(EventNature nature) => nature switch
    {
        EventNature.Lucky => Atlantis,
        EventNature.ApocalypticLucky => Atlantis,
        EventNature.Boon => Christi,
        EventNature.Minor => LightSteelBlue,
        EventNature.Weather => Viking,
        EventNature.Season => Viking,
        EventNature.Choice => Plum,
        EventNature.Apocalyptic => Loulou,
        EventNature.Boss => Loulou,
        EventNature.ScaleFlow => Heather,
        _ => Mandy,
    };

    /// <summary> As GameWorldElement pulses: correct in green, error in red, else white </summary>
    public static PulseColor PulseToColor(PulseType pulseType) => pulseType switch
    {
        PulseType.Correct => PulseColor.GREEN,
        PulseType.Error => PulseColor.RED,
        _ => PulseColor.WHITE,
    };

    /// <summary>
    /// Any text colour not listed maps to White.
    /// </summary>
    public static Color ColorFromTextColor(TextColor col) => col switch
    {
        TextColor.BLACK => Black,
        TextColor.BROWN => Rope,
        TextColor.GREEN => Atlantis,
        TextColor.YELLOW => GoldenFizz,
        TextColor.RED => Mandy,
        _ => White,
    };
}
