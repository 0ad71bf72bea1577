using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The trees of a forest terrain: their sprites follow the season (YearController) and they can burn
/// </summary>
public class ChangeForest : MonoBehaviour
{
    public SpriteRenderer[] treeRenderers = new SpriteRenderer[0];
    public SpriteRenderer[] treeBottomRenderers; // optional, same order as treeRenderers
    public GameObject[] fireObjects = new GameObject[0]; // shown while burning
    public float fireSpreadDelay = 0.15f;

    [System.NonSerialized] public SpritesList chosenSprites; // variants: the tree sprite, then its bottom if any
    [System.NonSerialized] public bool burning;

    /// Gives each tree a random variant among chosenSprites
    public void Trigger()
    {
        if (chosenSprites == null || chosenSprites.Count == 0) return;
        for (int i = 0; i < treeRenderers.Length; i++)
        {
            List<Sprite> variant = chosenSprites[CRandom.I.IntCosmetic(chosenSprites.Count)];
            treeRenderers[i].sprite = variant[0];
            if (treeBottomRenderers != null && i < treeBottomRenderers.Length && treeBottomRenderers[i] != null)
            {
                treeBottomRenderers[i].sprite = variant.Count > 1 ? variant[1] : null;
            }
        }
    }

    public void ForceSeasonSprites(Season season)
    {
        chosenSprites = Game.I.yearController.LoadSeasonSprites(season, "Tree");
        Trigger();
    }

    /// Lights (or puts out) the fires: at once if instant, else spreading one fire after the other
    public void SetBurning(bool choice, bool instant)
    {
        burning = choice;
        StopAllCoroutines();
        if (choice && !instant && gameObject.activeInHierarchy)
        {
            StartCoroutine(SpreadFireCO());
            return;
        }
        foreach (GameObject fire in fireObjects) fire.SetActive(choice);
    }

    IEnumerator SpreadFireCO()
    {
        foreach (GameObject fire in fireObjects)
        {
            fire.SetActive(true);
            yield return new WaitForSeconds(fireSpreadDelay);
        }
    }
}
