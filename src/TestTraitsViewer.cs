/*
 * Test view that shows one TraitGUI for each loaded trait definition, sorted by name and grouped
 * under a pivot for its trait category. Start waits until Game.I.FinishedPostAwake and turns on
 * TraitGUI.TEST_DESCRIPTIONS_TOO. It destroys the entries from any earlier run, then sets up the
 * pivots. With names they become vertical lists spaced 5 apart; without names they become grids of
 * 40 by 40 cells. Reload runs Start again to rebuild the whole view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TestTraitsViewer : MonoBehaviour
{
    List<TraitGUI> traitUIs = new List<TraitGUI>();

    public bool withNames;
    public bool hideUnused;

    public GameObject traitPrefabGo;
    public GameObject traitPrefabNameGO;
    public RectTransform buildingsPivot;
    public RectTransform creaturesPivot;
    public RectTransform terrainsPivot;
    public RectTransform resourcesPivot;
    public RectTransform eventsPivot;
    public RectTransform anyPivot;

    void Reload()
    {
        // Start is a coroutine, so Reload must start it with StartCoroutine to rebuild.
        StartCoroutine(Start());
    }

    IEnumerator Start()
    {
        // Waits one frame at a time until the game has finished its post-awake setup.
        while (!Game.I.FinishedPostAwake)
            yield return null;

        TraitGUI.TEST_DESCRIPTIONS_TOO = true;

        foreach (TraitGUI t in traitUIs)
            Destroy(t.gameObject);
        traitUIs.Clear();

        List<TraitDefinition> traitDefs = DataLoader.LoadAllTraits(true);
        // Sorts by asset name with string.CompareTo, so items appear alphabetically within each
        // pivot.
        traitDefs.Sort((d1, d2) => d1.name.CompareTo(d2.name));

        // The name template is visible only when names are shown, so copies made from it follow
        // the same setting.
        traitPrefabNameGO.SetActive(withNames);
        if (withNames)
        {
            buildingsPivot.GetOrAddComponent<VerticalLayoutGroup>().spacing = 5;
            creaturesPivot.GetOrAddComponent<VerticalLayoutGroup>().spacing = 5;
            terrainsPivot.GetOrAddComponent<VerticalLayoutGroup>().spacing = 5;
            resourcesPivot.GetOrAddComponent<VerticalLayoutGroup>().spacing = 5;
            eventsPivot.GetOrAddComponent<VerticalLayoutGroup>().spacing = 5;
            anyPivot.GetOrAddComponent<VerticalLayoutGroup>().spacing = 5;
        }
        else
        {
            buildingsPivot.GetOrAddComponent<GridLayoutGroup>().cellSize = new Vector2(40, 40);
            creaturesPivot.GetOrAddComponent<GridLayoutGroup>().cellSize = new Vector2(40, 40);
            terrainsPivot.GetOrAddComponent<GridLayoutGroup>().cellSize = new Vector2(40, 40);
            resourcesPivot.GetOrAddComponent<GridLayoutGroup>().cellSize = new Vector2(40, 40);
            eventsPivot.GetOrAddComponent<GridLayoutGroup>().cellSize = new Vector2(40, 40);
            anyPivot.GetOrAddComponent<GridLayoutGroup>().cellSize = new Vector2(40, 40);
        }


        int index = 0;
        foreach (TraitDefinition trait in traitDefs)
        {
            // Traits hidden from the agepedia are always skipped; unused traits are skipped only
            // when hideUnused is set.
            if (trait.shownInAgepedia == false) continue;       
            if (hideUnused && trait.unused) continue;

            GameObject pipGo = GameObject.Instantiate<GameObject>(traitPrefabGo);
            TraitGUI tgui = pipGo.GetComponent<TraitGUI>();
            // Each copy is activated itself because the template is inactive after the first run.
            pipGo.SetActive(true);
            // Types are tested in this order; a trait that is none of these types goes under
            // anyPivot.
            if (trait is BuildingTrait)
            {
                pipGo.transform.SetParent(buildingsPivot);

            }
            else if (trait is TerrainTrait)
            {
                pipGo.transform.SetParent(terrainsPivot);
            }
            else if (trait is CreatureTrait)
            {
                pipGo.transform.SetParent(creaturesPivot);
            }
            else if (trait is ResourceTrait)
            {
                pipGo.transform.SetParent(resourcesPivot);
            }
            else if (trait is EventTrait)
            {
                pipGo.transform.SetParent(eventsPivot);
            }
            else
            {
                pipGo.transform.SetParent(anyPivot);
            }

            pipGo.name = trait.name;
            // Each trait is shown with its default parameters.
            tgui.SetTrait(trait.DefaultParameterized);
            index++;
            traitUIs.Add(tgui);
        }
        traitPrefabGo.SetActive(false);
    }
}
