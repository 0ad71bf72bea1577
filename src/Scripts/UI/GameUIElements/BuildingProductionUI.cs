/*
 * Shows a building definition's production. For tasks it shows the end output, for definitions
 * without exchanges a blank group, and otherwise the selected resource exchange with its
 * production stages and its input and output popups. SetDefinition decides visibility and which
 * exchange to show, stores the definition, then draws. AdvanceExchangeId, called by hand or from a
 * one-second coroutine when AutoAdvanceExchanges is set, cycles through the exchanges and redraws
 * with the same methods. Initialise must run before any drawing, since it collects the popup
 * arrays that the draw methods index into.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public class BuildingProductionUI : GameUIElement
{
    [Header("Parameters")] public bool showWorkGearUI = true;
    /// <summary>
    /// FormerlySerializedAs keeps values saved under the old field name. When true, the view
    /// variants of the definition's input, output and stage queries are used.
    /// </summary>
    [FormerlySerializedAs("showAsInfo")] public bool ShowAsInfo = true;
    public bool showExchangeNumber = true;
    /// <summary>
    /// When true, output popups show a min to max range built from trait bonuses; it is off by
    /// default.
    /// </summary>
    public static bool SHOW_PRODUCTION_TRAITS_RANGE = false;

    public ResourceGroupUI blankProductionGroup;
    public ResourceGroupUI jobProductionGroup;
    public UnityEngine.UI.Image productionArrowImage;
    public ProductionArrowInfoUI productionArrowUI;
    ResourcePopUp[] inPopUps;
    ResourcePopUp[] outPopUps;
    /// <summary>
    /// Slots from the drawn count up to these limits are padded: slot 0 gets a blank placeholder
    /// and later slots are hidden.
    /// </summary>
    private static int MAX_INPUTS = 2;
    private static int MAX_OUTPUTS = 2;
    public Transform inPopUpsDummyTr;
    public Transform outPopUpsDummyTr;
    public GameObject productionAreaGO;
    public WorkGearUI workGearUI;
    public ValuedIconUI productionTurnsUI;
    public ValuedIconUI exchangeNumberUI;

    public int CurrentExchangeId => exchangeId;
    /// <summary>
    /// Index of the exchange being shown; it is kept across SetDefinition calls for the same
    /// definition.
    /// </summary>
    int exchangeId;
    private BuildingDefinition bDef;
    public bool AutoAdvanceExchanges = false;

    public void Initialise()
    {
        workGearUI.Initialise();
        workGearUI.SetActive(showWorkGearUI);
        jobProductionGroup.Initialise();

        // Passing true includes inactive children, so popups that start hidden are collected as
        // well.
        inPopUps = inPopUpsDummyTr.GetComponentsInChildren<ResourcePopUp>(true);
        for (int i = 0; i < inPopUps.Length; i++)
        {
            inPopUps[i].showMax = true;
        }
        outPopUps = outPopUpsDummyTr.GetComponentsInChildren<ResourcePopUp>(true);
        for (int i = 0; i < outPopUps.Length; i++)
        {
            outPopUps[i].showMax = true;
        }
        productionArrowUI.Initialise();
    }

    public void SetWholeVisible(bool choice)
    {
        tr.parent.SetActive(choice);
    }

    public bool IsWholeVisible()
    {
        return tr.parent.gameObject.activeSelf;
    }

    public bool HasProduction(BuildingDefinition buildingDefinition)
    {
        // Dwellings and definitions without output resources have no production, and neither do
        // definitions with zero exchanges. A task with end output counts as producing even with no
        // exchanges.
        var hasProduction = !buildingDefinition.IsDwelling() && buildingDefinition.HasAnyOutputResources();
        if (buildingDefinition.resourceExchanges.Count == 0)
        {
            hasProduction = false;
        }
        if (buildingDefinition.IsTask() && ListUtilities.HasElements(buildingDefinition.taskEndOutput))
        {
            hasProduction = true;
        }
        return hasProduction;
    }

    public void SetDefinition(BuildingDefinition bDef, int desiredExchangeId = -1)
    {
        if (ObjectUtils.IsNull(bDef)) return;
        var hasProduction = HasProduction(bDef);
        SetWholeVisible(hasProduction);

        // Returns before bDef is stored, so the stored definition and exchangeId stay as they were
        // from the previous call.
        if (!hasProduction) return;

        // Examples: a new definition with -1 starts at exchange 0; the same definition with -1
        // keeps the current index; an explicit 2 always selects 2.
        if (this.bDef != bDef && desiredExchangeId < 0)
        {
            desiredExchangeId = 0;
        }
        
        if(desiredExchangeId >= 0)
        {
            exchangeId = desiredExchangeId;
        }

        // The exchange counter appears only when more than one exchange is available in the view.
        exchangeNumberUI.SetActive(showExchangeNumber && bDef.NAvailableResourcesExchanges_View > 1);
        if (showWorkGearUI)
        {
            workGearUI.SetBuildingDef(bDef);
        }
        // Stored before ShowExchanges because ShowProductionStages reads the field rather than its
        // parameter.
        this.bDef = bDef;
        ShowExchanges(bDef);
        UpdateNumber();
    }

    public void ShowExchanges(BuildingDefinition def)
    {
        // Three layouts: tasks show the job group with taskEndOutput, definitions without
        // exchanges show only the blank group, and the rest show the production area.
        var isTask = def.IsTask();
        if (isTask)
        {
            blankProductionGroup.SetActive(false);
            jobProductionGroup.Show();
            jobProductionGroup.SetResources(def.taskEndOutput);
            productionAreaGO.SetActiveFast(false);
            return;
        }

        var hasExchanges = def.HasExchanges;
        if (!hasExchanges)
        {
            jobProductionGroup.Hide();
            productionAreaGO.SetActiveFast(false);
            blankProductionGroup.SetActive(true);
            return;
        }

        jobProductionGroup.Hide();
        productionAreaGO.SetActiveFast(true);
        blankProductionGroup.SetActive(false);

        ShowProductionStages(def);
        ShowInputResources(def);
        ShowOutputResources(def);
    }

    void ShowInputResources(BuildingDefinition def)
    {
        var inputResources = def.InputResources(exchangeId, ShowAsInfo);
        // A null result leaves the input popups as they were last drawn.
        if (inputResources == null)
        {
            return;
        }

        ResourcePopUp resourcePopUp;

        var i = 0;
        var nInputs = 0;
        for (i = 0; i < inputResources.Length; i++)
        {
            var rod = inputResources[i];
            // Inputs fill popup slots by index, so slot i shows input i.
            resourcePopUp = inPopUps[i];
            resourcePopUp.showMax = true;
            resourcePopUp.Set(rod);
            resourcePopUp.Show();
            nInputs++;
            resourcePopUp.ConnectResourceToAgepedia(rod.type);
            resourcePopUp.HideModifiedValue();
            // Depletion reserve inputs show current + 1 as a modified value while the global crop
            // size trait is present.
            if (rod.IsDepletionReserve && GameElementDefinition.HasGlobalTrait<CropSizeIncrease_BuildingTrait>())
            {
                var modifiedValue = rod.current + 1;
                resourcePopUp.ShowModifiedValue(modifiedValue);
            }
        }

        // Example with MAX_INPUTS 2: one input leaves slot 1 hidden; no inputs puts a blank
        // resource without max in slot 0 and hides slot 1.
        for (i = nInputs; i < MAX_INPUTS; i++)
        {
            if (i == 0)
            {
                inPopUps[i].showMax = false;
                inPopUps[i].Set(Game.I.resourcesHandler.blankResourceType);
                inPopUps[i].Show();
            }
            else
            {
                inPopUps[i].Hide();
            }
        }
    }

    void ShowOutputResources(BuildingDefinition bDef)
    {
        var outputResources = bDef.OutputResources(exchangeId, ShowAsInfo);
        if (outputResources == null)
        {
            return;
        }

        ResourcePopUp resourcePopUp;
        int i;

        var nOutputs = 0;
        for (i = 0; i < outputResources.Length; i++)
        {
            var rod = outputResources[i];
            resourcePopUp = outPopUps[i];
            resourcePopUp.showMax = true;
            // Takes the first trait with a nonzero ChangesOutputValuesWithX, or 0 if none has one.
            var changesOutput = 0;
            for(int j=0;j<bDef.traits.Count;j++)
			{
                var trait = bDef.traits[j];
				if (trait.ChangesOutputValuesWithX!=0)
				{
					changesOutput = trait.ChangesOutputValuesWithX;
					break;
				}
			}
            
            resourcePopUp.SetUnknownOutput(changesOutput);
            resourcePopUp.Set(rod, bDef.OutputIconOverride);
            resourcePopUp.Show();
            nOutputs++;

            resourcePopUp.ConnectResourceToAgepedia(rod.type);

            if (SHOW_PRODUCTION_TRAITS_RANGE)
            {
                // Both ends start at rod.max and add each output-changing trait's bonuses.
                // Example: max 4 with bonuses -1..2 gives 3..6. A negative trait with min -3 and
                // max -1 first gives 3 and 1, and the two are swapped below.
                var minPossibleValue = rod.max;
                var maxPossibleValue = rod.max;

                foreach (var trait in bDef.AllTraits.r)
                {
                    if (!trait.ChangesOutputValues) continue;

                    var minBonus = trait.MinOutputBonusForFeedback;
                    var maxBonus = trait.MaxOutputBonusForFeedback;
                    if (maxBonus < 0)
                    {
                        minPossibleValue += maxBonus;
                        maxPossibleValue += minBonus;
                    }
                    else
                    {
                        minPossibleValue += minBonus;
                        maxPossibleValue += maxBonus;
                    }
                }


                if (minPossibleValue > maxPossibleValue)
                {
                    (maxPossibleValue, minPossibleValue) = (minPossibleValue, maxPossibleValue);
                }

                // The lower end is clamped at 0, and equal ends hide the range.
                minPossibleValue = Mathf.Max(minPossibleValue, 0);
                if (maxPossibleValue != minPossibleValue)
                {
                    resourcePopUp.SetMinMax(minPossibleValue, maxPossibleValue);
                }
                else
                {
                    resourcePopUp.HideMinMax();
                }
            }
            else
            {
                resourcePopUp.HideMinMax();
            }

            resourcePopUp.HideModifiedValue();
            // Each dynamic trait filters the value produced by the previous one, and the result is
            // rounded up, so 2.5 shows as 3.
            if (rod.type.HasDynTraits)
            {
                float modifiedValue = rod.current;
                for (int j = 0; j < rod.type.DynamicTraits.Pairs.Count; j++)
                {
                    modifiedValue = rod.type.DynamicTraits.Pairs[j].ptr.FilterOutputValue(modifiedValue);
                }

                var doubleTileMaxValue = Mathf.CeilToInt(modifiedValue);

                resourcePopUp.ShowModifiedValue(doubleTileMaxValue);
            }


            resourcePopUp.Draw();
        }

        for (i = nOutputs; i < MAX_OUTPUTS; i++)
        {
            if (i == 0)
            {
                outPopUps[i].showMax = false;
                outPopUps[i].Set(Game.I.resourcesHandler.blankResourceType);
                outPopUps[i].Show();
            }
            else
            {
                outPopUps[i].Hide();
            }
        }
    }

    void ShowProductionStages(BuildingDefinition def)
    {

        // Reads the stored bDef, which SetDefinition assigns before drawing.
        int productionStages = ShowAsInfo ? bDef.MaxProductionStages_View(exchangeId) : bDef.MaxProductionStages(exchangeId);

        if (def.productionType == ProductionType.Creatures)
        {
            productionTurnsUI.HideText();
        }
        else
        {
            productionTurnsUI.ShowText();
            productionTurnsUI.SetNumber(productionStages);
        }


        // production
        productionArrowUI.SetProduction(productionStages, bDef.productionType);

        // The turns element is hidden for creatures, and for scales unless GConfig treats scales
        // like products.
        if (def.productionType == ProductionType.Creatures || (def.productionType == ProductionType.Scales && !GConfig.I.scalesLikeProducts))
        {
            productionTurnsUI.Hide();
        }
        else
        {
            productionTurnsUI.Show();
        }
    }

    void OnEnable()
    {
        if (AutoAdvanceExchanges)
        {
            // Unity stops a coroutine when its GameObject is deactivated, and each OnEnable starts
            // a new loop.
            StartCoroutine(AdvanceExchangesCO());
        }
    }

    IEnumerator AdvanceExchangesCO()
    {
        while (true)
        {
            AdvanceExchangeId(false);
            yield return new WaitForSeconds(1f);
        }
    }

    public void AdvanceExchangeId(bool mustPayNow)
    {
        if (ObjectUtils.IsNull(bDef)) return;
        
        // Wraps around, for example 2 of 3 exchanges becomes 3 and then 0. The mustPayNow argument
        // is not read here.
        exchangeId++;
        if (exchangeId >= bDef.NAvailableResourcesExchanges_View)
        {
            exchangeId = 0;
        }
        ShowExchanges(bDef);
        UpdateNumber();
    }

    private void UpdateNumber()
    {
        // Displayed one-based, for example exchangeId 0 of 3 shows 1/3.
        exchangeNumberUI.SetText($"{CurrentExchangeId + 1}/{bDef.NAvailableResourcesExchanges_View}");
    }
}
