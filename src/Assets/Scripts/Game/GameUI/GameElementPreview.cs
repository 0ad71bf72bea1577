/*
 * SetPreview draws the definition with one of three renderers, chosen by class and type, and hides
 * the other two, then applies the hinted look. SetUnknown hides all three and shows the unknown
 * mark instead. Both paths call SetMarks, which clears the coming-soon mark, so SetComingSoon must
 * be called after them for the mark to stay.
 */
using UnityEngine;
using UnityEngine.UI;

// The picture of a game definition in messages, the agepedia and the menus: a building drawn by its composite sprite,
// a creature-like definition (creatures, elders, jobs, classes...) drawn as a pip, anything else by its icon;
// or the marks of an unknown definition and of one still to come.
public class GameElementPreview : GameUIElement
{
    public Image bgImage;
    public Transform contentPivotTr;
    public BuildingCompositeSprite buildingCompositeSprite;
    public UIPip uiPip;
    public Image iconImage;
    public GameObject unknownGO;
    public GameObject comingSoonGO;

    public GameElementDefinition Definition { get; private set; }

    public void SetPreview(GameElementDefinition def, bool hinted = false, bool animated = false)
    {
        Definition = def;
        SetMarks(false);
        // The building check comes first, so a BuildingDefinition is never drawn as a pip,
        // whatever its DefType.
        bool isBuilding = def is BuildingDefinition;
        bool isPip = !isBuilding && DrawnAsPip(def.DefType);
        buildingCompositeSprite.SetActive(isBuilding);
        uiPip.SetActive(isPip);
        iconImage.SetActive(!isBuilding && !isPip);
        // Only the selected renderer is configured; the hidden ones keep their previous state.
        if (isBuilding)
        {
            buildingCompositeSprite.LoadDefinition(def as BuildingDefinition, true);
            buildingCompositeSprite.EnableAnim(animated, true);
            // An unhinted building gets the base material back, so a reused preview loses an
            // earlier black hint.
            if (hinted) buildingCompositeSprite.SetBlackMaterial();
            else buildingCompositeSprite.SetBaseMaterial();
        }
        else if (isPip)
        {
            uiPip.SetDefinition(def);
            uiPip.SetHinted(hinted);
        }
        else
        {
            iconImage.sprite = def.SpecificIcon;
            // A hinted icon takes the black pulse material; otherwise null gives the Image its
            // default material again.
            iconImage.material = hinted ? Game.I.materialHelper.GetPulseMaterial(PulseColor.BLACK) : null;
        }
    }

    public void SetPreviewOrUnknown(GameElementDefinition def)
    {
        // A known definition is drawn with the defaults: not hinted and not animated.
        if (def.IsUnknown()) SetUnknown();
        else SetPreview(def);
    }

    public void SetUnknown()
    {
        // A null Definition tells callers that no definition is being displayed.
        Definition = null;
        buildingCompositeSprite.SetActive(false);
        uiPip.SetActive(false);
        iconImage.SetActive(false);
        SetMarks(true);
    }

    public void SetComingSoon()
    {
        comingSoonGO.SetActive(true);
    }

    public void SetHintedCreature(bool choice = true)
    {
        uiPip.SetHinted(choice);
    }

    public void PlayAnimation(AnimChoice choice)
    {
        uiPip.PlayAnimation(choice);
    }

    private void SetMarks(bool unknown)
    {
        unknownGO.SetActive(unknown);
        comingSoonGO.SetActive(false);
    }

    /// <summary>
    /// Creature-like types drawn as pips; any other non-building type falls back to its
    /// SpecificIcon.
    /// </summary>
    private static bool DrawnAsPip(GameDefinitionType type)
    {
        switch (type)
        {
            case GameDefinitionType.CreatureDefinition:
            case GameDefinitionType.ElderDefinition:
            case GameDefinitionType.VIPDefinition:
            case GameDefinitionType.MorphDefinition:
            case GameDefinitionType.ClassDefinition:
            case GameDefinitionType.ActionDefinition:
            case GameDefinitionType.CSSDefinition:
            case GameDefinitionType.LabelDefinition:
            case GameDefinitionType.JobDefinition:
            case GameDefinitionType.RaceDefinition:
                return true;
            default:
                return false;
        }
    }
}
