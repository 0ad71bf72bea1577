/*
 * Test view that lists icons and names for every game definition of defType that is shown in the
 * agepedia. Resource types are also filtered by the show flags. Regenerate destroys the earlier
 * items and adds a copy of itemPrefabGo for each definition, then hides the template. When squash
 * is set, it also starts a coroutine that briefly lets the grid layout place the items, then
 * disables the layout and triggers each item's SquashPP in turn, over and over.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TestResourcesViewer : MonoBehaviour
{
    public GameObject itemPrefabGo;

    List<GameObject> addedGos = new List<GameObject>();

    public GameDefinitionType defType;
    public bool showNames;

    public bool showScales = true;
    public bool showCreatures = true;
    public bool showResBase = true;
    public bool showResClasses = true;
    public bool showResTraits = true;

    public bool showAllExpansions = false;

    public bool squash = true;

    void Awake()
    {
        Regenerate();
    }

    int index = 0;

    void Regenerate()
    {


        foreach (GameObject added in addedGos)
            Destroy(added);
        addedGos.Clear();

        // Gets all definitions of the chosen type; showAllExpansions decides whether other
        // expansions are included.
        List<GameElementDefinition> geds = DefinitionsHelper.GetAllGameDefinitions(defType, showAllExpansions, true);

        foreach (GameElementDefinition ged in geds)
        {
            // Definitions hidden from the agepedia are never listed.
            if (ged.shownInAgepedia == false) continue;

            if (defType == GameDefinitionType.ResourceType)
            {
                ResourceType res = ged as ResourceType;
                // A resource is skipped when the flag for any of its kinds is off, so a resource
                // that is both a trait and a class needs both flags on.
                if (res.IsTrait && !showResTraits) continue;
                if (res.IsClass && !showResClasses) continue;
                if (res.IsScale && !showScales) continue;
                if (res.IsCreature && !showCreatures) continue;
                if (res.IsProduct && !showResBase) continue;
            }

            AddSprite(ged);
            if (ged.SpecificIcon == null)
                Debug.LogWarning("No sprite for " + ged.name);
        }
        itemPrefabGo.SetActive(false);

        if (squash)
        {
            // Any earlier squash loop is stopped so only one runs after a regenerate.
            if (squashCo != null)
                StopCoroutine(squashCo);
            squashCo = StartCoroutine(SquashThemCO());
        }
    }

    Coroutine squashCo;
    IEnumerator SquashThemCO()
    {
        // The grid layout is on for 0.2 seconds to place the items, then turned off so it no
        // longer moves them.
        GetComponentInChildren<GridLayoutGroup>().enabled = true;
        yield return new WaitForSeconds(0.2f);
        GetComponentInChildren<GridLayoutGroup>().enabled = false;

        while (true)
        {
            // Items are triggered 0.2 seconds apart. The yield after each full pass keeps the
            // endless loop from blocking a frame when there are no items.
            foreach (SquashPP squash in GetComponentsInChildren<SquashPP>())
            {
                StartCoroutine(squash.TriggerCO());
                yield return new WaitForSeconds(0.2f);
            }           
            yield return null;
        }

    }

    void AddSprite(GameElementDefinition def)
    {

        Sprite sprite = def.SpecificIcon;

        // The copy is placed under this object and keeps its world position while being
        // reparented.
        GameObject itemGo = Instantiate<GameObject>(itemPrefabGo, transform, true);
        itemGo.name = def.name;
        itemGo.SetActive(true);

        Image image = itemGo.GetComponentInChildren<Image>();
        image.sprite = sprite;
        itemGo.transform.localScale = Vector3.one * 1f;
        // The item is sized to its sprite's native pixel size.
        image.SetNativeSize();
        itemGo.GetComponentInChildren<TextMeshProUGUI>().text = def.GetPrettyName(false);

        if (squash)
        {
            // Only items made while squash is on get a SquashPP for the squash loop to find.
            SquashPP sq = itemGo.AddComponent<SquashPP>();
            sq.iconImage = itemGo.GetComponentInChildren<Image>();
        }
        index++;

        addedGos.Add(itemGo);

    }
}
