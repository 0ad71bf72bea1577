/*
 * Shows the Agepedia details for one game definition inside a reusable panel. ShowInfoFor first
 * resets everything through HideAreas. For a definition that is not locked it shows a "not
 * encountered" text, and if it is also encountered it shows the real description, the matching
 * tagged UIs, the type-specific info panel and pip, and the traits. Initialise must run before any
 * display call, because it fills the private info-UI fields and the tagged-UI list that HideAreas
 * and the display code use without null checks. AssignTo is the entry point for embedding the
 * panel: it reparents it, picks large or small size and then calls ShowInfoFor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;

public class CustomAreaPanel : MonoSingleton<CustomAreaPanel>
{
    public Image bg2;
    public RectTransform textDescRectUI;
    public AnimatedTextUI textDescriptionUI;
    /// <summary>
    /// Type-specific info panels, all filled by Initialise from this object's children; only the
    /// one matching the shown definition type is opened by ShowEncounteredInfoFor.
    /// </summary>
    private AgepediaBuildingInfoUI buildingInfoUI;
    private AgepediaEventInfoUI eventInfoUI;
    private AgepediaResourceInfoUI resourceInfoUI;
    private AgepediaCSSInfoUI cssInfoUI;
    private AgepediaBSSInfoUI bssInfoUI;
    private AgepediaElderInfoUI elderInfoUI;
    private AgepediaTerrainInfoUI terrainInfoUI;
    private AgepediaVIPInfoUI vipInfoUI;
    private AgepediaClassInfoUI classInfoUI;
    private AgepediaRaceInfoUI raceInfoUI;
    private AgepediaScaleInfoUI scaleInfoUI;
    private AgepediaGodInfoUI godInfoUI;
    private AgepediaCreatureInfoUI creatureInfoUI;
    private AgepediaJobInfoUI jobInfoUI;
    private AgepediaTraitInfoUI traitInfoUI;
    private AgepediaMechanicInfoUI mechanicInfoUI;
    private AgepediaLabelInfoUI labelInfoUI;
    private UnlockTriggerUI unlockTriggerUI;
    /// <summary>
    /// Every AgepediaTaggedUI under this panel, inactive ones included; HideAreas turns all of them
    /// off, and ShowEncounteredInfoFor turns back on those whose type equals the definition type.
    /// </summary>
    private List<AgepediaTaggedUI> taggedUIs;

    /// <summary>
    /// SetSizeLarge and SetSizeSmall toggle entries 1 and 2, so this list needs at least three
    /// entries.
    /// </summary>
    public List<GameObject> vLayoutGOs;

    public InfoContainerUI traitsInfoUI;
    public InfoContainerUI dynamicTraitsInfoUI;
    public TraitsAreaUI largeTraitsAreaUI;
    public TraitsAreaUI smallTraitsAreaUI;
    public UIPip uiPip;
    public Transform uiPipPivotSideTr;

    /// <summary>
    /// Yields the seventeen type-specific info UIs so HideAreas can close each one; unlockTriggerUI
    /// is not part of this set.
    /// </summary>
    private IEnumerable<AgepediaCustomInfoUI> EnumerateCustomUIs()
    {
        yield return buildingInfoUI;
        yield return eventInfoUI;
        yield return resourceInfoUI;
        yield return cssInfoUI;
        yield return bssInfoUI;
        yield return elderInfoUI;
        yield return terrainInfoUI;
        yield return vipInfoUI;
        yield return classInfoUI;
        yield return raceInfoUI;
        yield return scaleInfoUI;
        yield return creatureInfoUI;
        yield return godInfoUI;
        yield return jobInfoUI;
        yield return labelInfoUI;
        yield return mechanicInfoUI;
        yield return traitInfoUI;
    }

    /// <summary>
    /// The true argument makes GetComponentInChildren also find components on inactive children,
    /// since most info panels start hidden. Of these UIs, only the building panel gets its own
    /// Initialise call here.
    /// </summary>
    public void Initialise()
    {
        buildingInfoUI = gameObject.GetComponentInChildren<AgepediaBuildingInfoUI>(true);
        buildingInfoUI.Initialise();
        eventInfoUI = gameObject.GetComponentInChildren<AgepediaEventInfoUI>(true);
        resourceInfoUI = gameObject.GetComponentInChildren<AgepediaResourceInfoUI>(true);
        cssInfoUI = gameObject.GetComponentInChildren<AgepediaCSSInfoUI>(true);
        bssInfoUI = gameObject.GetComponentInChildren<AgepediaBSSInfoUI>(true);
        elderInfoUI = gameObject.GetComponentInChildren<AgepediaElderInfoUI>(true);
        terrainInfoUI = gameObject.GetComponentInChildren<AgepediaTerrainInfoUI>(true);
        vipInfoUI = gameObject.GetComponentInChildren<AgepediaVIPInfoUI>(true);
        classInfoUI = gameObject.GetComponentInChildren<AgepediaClassInfoUI>(true);
        raceInfoUI = gameObject.GetComponentInChildren<AgepediaRaceInfoUI>(true);
        godInfoUI = gameObject.GetComponentInChildren<AgepediaGodInfoUI>(true);
        creatureInfoUI = gameObject.GetComponentInChildren<AgepediaCreatureInfoUI>(true);
        scaleInfoUI = gameObject.GetComponentInChildren<AgepediaScaleInfoUI>(true);
        jobInfoUI = gameObject.GetComponentInChildren<AgepediaJobInfoUI>(true);
        traitInfoUI = gameObject.GetComponentInChildren<AgepediaTraitInfoUI>(true);
        labelInfoUI = gameObject.GetComponentInChildren<AgepediaLabelInfoUI>(true);
        mechanicInfoUI = gameObject.GetComponentInChildren<AgepediaMechanicInfoUI>(true);
        unlockTriggerUI = gameObject.GetComponentInChildren<UnlockTriggerUI>(true);

        // The large area lists traits vertically with names, and the small area lists them
        // horizontally without names; both hide traits that have no content.
        largeTraitsAreaUI.horizontal = false;
        largeTraitsAreaUI.showName = true;
        largeTraitsAreaUI.hideEmptyTraits = true;
        largeTraitsAreaUI.SetActive(true);
        
        smallTraitsAreaUI.horizontal = true;
        smallTraitsAreaUI.showName = false;
        smallTraitsAreaUI.hideEmptyTraits = true;
        smallTraitsAreaUI.SetActive(true);

        taggedUIs = gameObject.GetComponentsInChildren<AgepediaTaggedUI>(true).ToList();
    }

    /// <summary>
    /// Brings the panel to its blank state: every custom info UI hidden, all tagged UIs and the pip
    /// off, and the description set at once (without animation) to the "unknown" text. A locked
    /// definition is left in exactly this state.
    /// </summary>
    public void HideAreas()
    {
        foreach (var customUI in EnumerateCustomUIs())
        {
            // Calls HidePanel on every yielded UI, so each of them must have been found by
            // Initialise.
            customUI.HidePanel();
        }

        taggedUIs.ForEach(x=>x.SetActive(false));
        
        uiPip.SetActive(false);
        textDescriptionUI.Text = LocalizationEngine.GetText("agepedia_desc_unknown");
    }

    private void ShowUnlockedInfoFor(GameElementDefinition gDef)
    {
        // Moves the pip under the side pivot transform before any type-specific code positions,
        // scales or animates it.
        TransformUtils.AssignParent(uiPip.transform, uiPipPivotSideTr);
        // Placeholder for unlocked but not yet encountered definitions; when the definition is
        // encountered, ShowEncounteredInfoFor replaces it with another AnimateText call.
        textDescriptionUI.AnimateText(LocalizationEngine.GetText("agepedia_desc_notencountered"), TextBoxType.InGameCharacter);
    }

    private void ShowEncounteredInfoFor(GameElementDefinition gDef)
    {
        var desc = gDef.GetDescription();
        // An empty description falls back to the localized "unavailable" text, so the box never
        // animates an empty string.
        if (desc == String.Empty)
            desc = LocalizationEngine.GetText("agepedia_desc_unavailable");
        textDescriptionUI.AnimateText(desc, TextBoxType.InGameCharacter);
        // refresh tagged UIs
        for (int idx = 0; idx < taggedUIs.Count; idx++)
        {
            var taggedUI = taggedUIs[idx];
            // Matching is by exact definition type; the content fitter, when present, is triggered
            // right after activation so the newly shown element gets sized.
            if (taggedUI.type == gDef.DefType)
            {
                taggedUI.gameObject.SetActive(true);
                taggedUI.GetComponent<ActualContentFitter>()?.Trigger();
            }
        }

        // set particular UIs.
        TraitsShowType traitsShowType = TraitsShowType.List;
        // Traits default to the list display; only buildings, terrains and labels switch to the
        // large area. Types without a case of their own simply keep the description, tagged UIs
        // and traits.
        switch (gDef.DefType)
        {
            case GameDefinitionType.BuildingDefinition:
                var bDef = gDef as BuildingDefinition;
                buildingInfoUI.ShowPanel();
                buildingInfoUI.SetDefinition(bDef);

                // Buildings show the default pip at double scale holding the building's items,
                // playing the job's work animation when the building has a job and the Active
                // animation otherwise.
                uiPip.SetActive(true);
                uiPip.ResetToDefaultPip();
                uiPip.SetItemsOf(bDef);
                uiPip.transform.localScale = Vector3.one * 2f;
                uiPip.PlayAnimation( bDef.jobDefinition!=null ? bDef.jobDefinition.workAnim : AnimChoice.Active );

                traitsShowType = TraitsShowType.LargeArea;
                break;
            case GameDefinitionType.EventDefinition:
                var evDef = gDef as EventDefinition;
                eventInfoUI.ShowPanel();
                eventInfoUI.SetDefinition(evDef);

                break;
            case GameDefinitionType.CreatureDefinition:
                creatureInfoUI.ShowPanel();
                creatureInfoUI.SetDefinition(gDef as CreatureDefinition);

                break;
            case GameDefinitionType.ResourceType:
                var resDef = gDef as ResourceType;

                // Only resources that stand for a creature get a pip: the related creature,
                // hinted, idling at four times scale.
                if (resDef.IsCreature)
                {
                    uiPip.SetActive(true);
                    uiPip.SetDefinition(resDef.GetRelatedCreatureDefinition(), hinted:true);
                    uiPip.PlayAnimation( AnimChoice.Idle );
                    uiPip.transform.localScale = Vector3.one * 4f;
                }

                resourceInfoUI.ShowPanel();
                resourceInfoUI.SetDefinition(resDef);
                
                break;
            case GameDefinitionType.TerrainDefinition:
                terrainInfoUI.ShowPanel();
                terrainInfoUI.SetDefinition(gDef as TerrainDefinition);
                
                traitsShowType = TraitsShowType.LargeArea;
                break;
            case GameDefinitionType.ScaleDefinition:
                scaleInfoUI.ShowPanel();
                scaleInfoUI.SetDefinition(gDef as ScaleDefinition);

                break;
            case GameDefinitionType.ElderDefinition:
                elderInfoUI.ShowPanel();
                elderInfoUI.SetDefinition(gDef as ElderDefinition);

                break;
            case GameDefinitionType.VIPDefinition:
                vipInfoUI.ShowPanel();
                vipInfoUI.SetDefinition(gDef as VipDefinition);

                break;
            case GameDefinitionType.ClassDefinition:
                classInfoUI.ShowPanel();
                classInfoUI.SetDefinition(gDef as ClassDefinition);

                break;
            case GameDefinitionType.CSSDefinition:
                cssInfoUI.ShowPanel();
                cssInfoUI.SetDefinition(gDef as CreatureSpecialStateDefinition);

                break;
            case GameDefinitionType.BSSDefinition:
                bssInfoUI.ShowPanel();
                bssInfoUI.SetDefinition(gDef as BuildingSpecialStateDefinition);
                // Special building states reuse the default pip at double scale with the Scared
                // animation.
                uiPip.ResetToDefaultPip();
                uiPip.SetActive(true);
                uiPip.transform.localScale = Vector3.one * 2f;
                uiPip.PlayAnimation(AnimChoice.Scared);
                break;
            case GameDefinitionType.JobDefinition:
                jobInfoUI.ShowPanel();
                jobInfoUI.SetDefinition(gDef as JobDefinition);

                break;
            case GameDefinitionType.RaceDefinition:
                raceInfoUI.ShowPanel();
                raceInfoUI.SetDefinition(gDef as RaceDefinition);

                break;
            case GameDefinitionType.MechanicDefinition:
                mechanicInfoUI.ShowPanel();
                mechanicInfoUI.SetDefinition(gDef as MechanicDefinition);

                break;
            case GameDefinitionType.LabelDefinition:
                labelInfoUI.ShowPanel();
                labelInfoUI.SetDefinition(gDef as LabelDefinition);

                traitsShowType = TraitsShowType.LargeArea;
                break;
            case GameDefinitionType.Trait:
                traitInfoUI.ShowPanel();
                traitInfoUI.SetDefinition(gDef as TraitDefinition);

                break;
            // These types get no dedicated info panel here and fall through to the shared trait
            // display below.
            case GameDefinitionType.MorphDefinition:
            case GameDefinitionType.GodDefinition:
            case GameDefinitionType.PipDefinition:
            case GameDefinitionType.MusicDefinition:
            case GameDefinitionType.ActionDefinition:
            case GameDefinitionType.OutStructureDefinition:
            case GameDefinitionType.RuleDefinition:
            case GameDefinitionType.MetaDefinition:
            case GameDefinitionType.NONE:
                break;
            default:
                // Any DefType value not listed above throws, so adding a new definition type needs
                // a case here.
                throw new ArgumentOutOfRangeException("sectionType", gDef.DefType, null);
        }

        // Traits are filled after the type panel, and the layout of the whole panel is rebuilt
        // last so it measures the final content.
        ShowTraits(gDef, traitsShowType);
        UIUtils.RefreshLayout(transform as RectTransform);
    }

    // Disabling / Enabling stuff disables updating and destroys layouting
    public void ShowInfoFor(GameElementDefinition gDef)
    {
        // Trait displays are switched off here and again in ShowTraits, so a locked or
        // unencountered definition never shows traits left over from the previous one.
        largeTraitsAreaUI.SetActive(false);
        smallTraitsAreaUI.SetActive(false);
        traitsInfoUI.Hide();
        dynamicTraitsInfoUI.Hide();
        
        HideAreas();

        // Locked definitions stop after HideAreas; an unlocked one also hides the unlock trigger
        // and gets at least the "not encountered" text.
        if (!gDef.IsLocked())
        {
            unlockTriggerUI.SetActive(false);
            ShowUnlockedInfoFor(gDef);

            if (gDef.IsEncountered())
            {
                ShowEncounteredInfoFor(gDef);
            }
        }
    }

    enum TraitsShowType
    {
        List,
        SmallArea,
        LargeArea
    }
    
    /// <summary>
    /// Clears every trait display, shows the definition's static Agepedia traits in the chosen
    /// mode, then adds a separate container for dynamic traits when the definition has any.
    /// </summary>
    private void ShowTraits(GameElementDefinition gDef, TraitsShowType traitShowType)
    {
        largeTraitsAreaUI.SetActive(false);
        smallTraitsAreaUI.SetActive(false);
        traitsInfoUI.Hide();
        dynamicTraitsInfoUI.Hide();
        
        var traitsList = gDef.AllStaticAgepediaTraits();

        switch (traitShowType)
        {
            case TraitsShowType.List:
                // In list mode the container stays hidden when there are no static traits at all.
                if (traitsList.Any())
                {
                    traitsInfoUI.Show();
                    traitsInfoUI.SetTitle("trait", "info_traits",true);
                    
                    // Disable refreshing because AddItem below
                    // causes a complete refresh.
                    // See InfoContainerUI for more info.
                    traitsInfoUI.skipRefresh = true;

                    foreach (var t in traitsList)
                    {
                        traitsInfoUI.AddItem(t.trait);
                    }
                    // Refresh is re-enabled only after the last item is added, and RefreshFitters
                    // then runs once instead of once per trait.
                    traitsInfoUI.skipRefresh = false;
                    traitsInfoUI.RefreshFitters();
                }

                break;
            case TraitsShowType.SmallArea:
                // Both area modes go through the IUITraitsList interface, and CheckShow decides
                // whether the area appears for the assigned traits.
                IUITraitsList listS = smallTraitsAreaUI;
                listS.AssignTraits(traitsList);
                listS.CheckShow();
                break;
            case TraitsShowType.LargeArea:
                IUITraitsList listL = largeTraitsAreaUI;
                listL.AssignTraits(traitsList);
                listL.CheckShow();
                
                break;
            default:
                throw new ArgumentOutOfRangeException("traitShowType", traitShowType, null);
        }

        if (gDef.HasDynTraits)
        {
            dynamicTraitsInfoUI.Show();
            // The title key is built from the definition type name in lower case, e.g.
            // BuildingDefinition gives "buildingdefinition_traitdyn", and the same key is passed
            // as both title arguments.
            var prefix = gDef.DefType.ToString().ToLower();
            dynamicTraitsInfoUI.SetTitle(prefix +"_traitdyn", prefix + "_traitdyn", true );

            foreach (DynamicTraits.TraitPair pair in gDef.DynamicTraits.Pairs)
            {
                dynamicTraitsInfoUI.AddItem(pair.ptr);
            }
        }
    }

    /// <summary>
    /// Large size activates the second and third layout objects; small size deactivates them.
    /// </summary>
    public void SetSizeLarge()
    {
        vLayoutGOs[1].SetActiveFast(true);
        vLayoutGOs[2].SetActiveFast(true);
    }

    public void SetSizeSmall()
    {
        vLayoutGOs[1].SetActiveFast(false);
        vLayoutGOs[2].SetActiveFast(false);
    }

    /// <summary>
    /// The panel moves under targetTr at zero local position with zero sizeDelta, so its rect spans
    /// exactly its anchor area in the new parent; the size must be set before ShowInfoFor rebuilds
    /// the layout.
    /// </summary>
    public void AssignTo(Transform targetTr, bool large, GameElementDefinition gDef)
    {
        TransformUtils.AssignParent(transform, targetTr);
        transform.localPosition = Vector3.zero;
        GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        if (large)
        {
            SetSizeLarge();
        }
        else
        {
            SetSizeSmall();
        }
        ShowInfoFor(gDef);
    }
}
