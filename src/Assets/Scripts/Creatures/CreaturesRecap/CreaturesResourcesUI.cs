/*
 * Side panel with one row for each farm-animal definition that has, or once had, creatures.
 * UpdateResourceValues first sets the resource amounts of farm-animal and machine definitions to
 * their counts of living creatures. It then creates rows on demand and refreshes each row's
 * numbers. UpdateSize hides the panel when there are no rows and sets the slide distance from the
 * row count. Initialise must run before the other methods because it allocates the row list and
 * dictionary. Clear destroys every row, so the next update rebuilds them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CreaturesResourcesUI : HidingMenuHandler, IClearable
{
    public GameObject singleCreatureUIPrefab;
    public Transform uiPivot;

    Dictionary<CreatureDefinition, CreaturesResourcesSingleUI> creaturesUIsDict;
    List<GameObject> spawnedGos;

    public void Clear()
    {
        foreach (var go in spawnedGos)
        {
            Object.Destroy(go);
        }
        spawnedGos.Clear();
        creaturesUIsDict.Clear();
    }

    public override void Initialise()
    {
        InitIdlePosition(GetAnchoredPos());

        SetPositionDeltas(Vector3.left * -300f, Vector3.zero, Vector3.left * 1f);
        // The panel starts with no shown offset; UpdateSize sets the real offset once rows exist.
        SetShownDelta(0f);

        DisableManualControlForever();

        spawnedGos = new List<GameObject>();
        creaturesUIsDict = new Dictionary<CreatureDefinition, CreaturesResourcesSingleUI>();

        // The prefab is hidden so the template itself never shows; each clone is activated on its
        // own.
        singleCreatureUIPrefab.gameObject.SetActive(false);

        base.Initialise();

    }

    public override void SetPhaseShown(bool testing = false, bool resetAutoBlock = false)
    {
        // Values are refreshed first because UpdateSize can deactivate the object, in which case
        // showing is skipped.
        UpdateResourceValues();
        if (gameObject.activeSelf)
        {
            base.SetPhaseShown(testing, resetAutoBlock);
        }
    }

    public void UpdateResourceValues()
    {
        var handler = Game.I.creaturesHandler;
        var allDefinitions = handler.GetAllDefinitions();

        // First force each creature resource to the number of living creatures of its definition
        foreach (var definition in allDefinitions)
        {
            if (definition.HasTrait(handler.farmAnimalTrait) || definition.HasTrait(handler.machineTrait))
            {
                // Child definitions are skipped. For example, 5 cows with one dead and one marked
                // for animated killing force the cow resource to 3.
                if (!definition.HasTrait(handler.childTrait))
                {
                    var creatures = handler.GetCreaturesOfDefinition(definition);
                    var resourceType = definition.resourceDef;
                    if (resourceType != null)
                    {
                        int delta = creatures.Count(x => x.IsAlive && !x.IsMarkedForAnimatedKilling);
                        Game.I.resourcesHandler.ForceTo(resourceType, delta);
                    }
                }
            }
        }


        foreach (var definition in allDefinitions)
        {
            if (definition.HasTrait(handler.farmAnimalTrait) && !definition.HasTrait(handler.childTrait))
            {
                var creatures = handler.GetCreaturesOfDefinition(definition);
                // Once a row exists it is kept even when the creature list is empty, so it can
                // show zeros.
                if (creatures.Count > 0 || creaturesUIsDict.ContainsKey(definition))
                {
                    if (!creaturesUIsDict.ContainsKey(definition))
                    {
                        var singleCreatureUI = singleCreatureUIPrefab.Clone(uiPivot);
                        singleCreatureUI.SetActive(true);
                        spawnedGos.Add(singleCreatureUI);
                        creaturesUIsDict[definition] = singleCreatureUI.GetComponent<CreaturesResourcesSingleUI>();
                        creaturesUIsDict[definition].Initialise(definition);
                    }

                    var creaturesUI = creaturesUIsDict[definition];

                    // Total counts living creatures in the village, including this definition's
                    // own children. Available and busy exclude children. Dead counts every dead
                    // creature, in the village or not.
                    var totalAmount = creatures.Count(x => x.IsAlive && x.InVillage);
                    var freeAdults = creatures.Count(x => x.IsAlive && x.InVillage && x.Free && !x.IsChild);

                    creaturesUI.SetTotal(totalAmount);
                    creaturesUI.SetAvailable(freeAdults);
                    creaturesUI.SetBusy(creatures.Count(x => x.IsAlive && x.InVillage && !x.Free && !x.IsChild));
                    creaturesUI.SetDead(creatures.Count(x => x.IsDead()));

                    // Children are counted from a separate definition whose name adds "Child",
                    // e.g. "Cow" gives "CowChild". If no such definition exists, the children cell
                    // is left unchanged.
                    var childDefinitionName = definition.name + "Child";
                    var childDefinition = handler.GetDefinitionByName(childDefinitionName);
                    if (childDefinition.NotNull())
                    {
                        var childAmount = handler.GetCreaturesOfDefinition(childDefinition).Count(x => x.IsAlive);
                        creaturesUI.SetChildren(childAmount);
                    }
                }
            }
        }


        UpdateSize();
    }

    void UpdateSize()
    {
        gameObject.SetActive(creaturesUIsDict.Count > 0);

        var width = singleCreatureUIPrefab.GetComponent<RectTransform>().rect.width;
        // The shown delta is the row count times the prefab width; for example, 3 rows at 120
        // units wide give 360.
        var shownDelta = creaturesUIsDict.Count * width;

        SetShownDelta(shownDelta);
        SetHintedDelta(shownDelta);
    }

    public CreaturesResourcesSingleUI GetUIForCreatureResource(ResourceType type)
    {
        var relatedCt = type.GetRelatedCreatureDefinition();
        // Rows are keyed by creature definition, so the resource type is first mapped to its
        // related definition.
        return creaturesUIsDict.SafeGet(relatedCt);
    }
}
