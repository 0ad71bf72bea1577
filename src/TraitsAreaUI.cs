/*
 * Shows a list of trait widgets taken from a static pool shared by all instances. Initialise runs
 * lazily from each public entry point, once per instance. It sets background visibility, adds a
 * horizontal or vertical layout group unless a custom layout is used, and fetches the pool once
 * for all instances. AddTrait filters traits, then takes and configures a widget; ClearTraits and
 * RemoveTrait return widgets to the pool. AssignTraits replaces the whole list, and CheckShow
 * activates the object only while it holds widgets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// For displaying of multiple traits in a list
/// </summary>
public class TraitsAreaUI : MonoBehaviour, IUITraitsList
{
    public TraitGUI traitUIPrefab;

    public Image bg1;
    public Image bg2;
    
    [HeaderAttribute("Options")]
    public bool horizontal = true;
    public bool useCustomLayout = false;
    public bool showName = false;
    public bool hideEmptyTraits;
    public bool showCustomValue;
    public bool showGridType = true;
    public bool showBG = true;
    public bool showValue = true;
    /// <summary>
    /// Keeps layout components from being added more than once.
    /// </summary>
    private bool initialized = false;
    public List<TraitGUI> traitUIs = new List<TraitGUI>();

    /// <summary>
    /// Static, so the pool fetched by the first Initialise serves every instance.
    /// </summary>
    public static Ref<ObjectPool> pool;

    public void Initialise()
    {
        if (initialized)
        {
            return;
        }

        initialized = true;

        bg1.enabled = showBG; 
        bg2.enabled = showBG;
        
        if (!useCustomLayout)
        {
            if (horizontal)
            {
                HorizontalLayoutGroup hl = gameObject.AddComponent<HorizontalLayoutGroup>();
                hl.spacing = 6;
                hl.childControlHeight = false;
                hl.childControlWidth = false;
                hl.padding = new RectOffset(6, 6, 6, 6);
            }
            else
            {
                VerticalLayoutGroup vl = gameObject.AddComponent<VerticalLayoutGroup>();
                vl.spacing = 4;
                vl.childControlHeight = false;
                vl.childControlWidth = true;

                // In a vertical list the pivot sits at the top centre, with 20 units of top
                // padding.
                GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1);
                vl.padding = new RectOffset(6, 6, 20, 6);
            }
        }

        if (pool.isNull)
            pool.Set(ObjectPoolsHandler.I.GetPool("TraitUI"));
    }

    public void ClearTraits()
    {
        Initialise();

        // Widgets are freed in the loop and the list is cleared only afterwards, so the indices
        // stay valid.
        for (int i = 0; i < traitUIs.Count; i++)
        {
            TraitGUI traitUI = traitUIs[i];
            FreeTrait(traitUI);
        }

        traitUIs.Clear();
    }

    void FreeTrait(TraitGUI traitUI)
    {
        traitUI.GetComponent<PooledObject>().Free(false);
    }

    public void CheckShow()
    {
        Initialise();

        bool displaysTraits = HasTraits();
        // SetActive is called only when the state actually changes.
        if (displaysTraits != gameObject.activeSelf)
        {
            gameObject.SetActive(displaysTraits);
        }
    }

    public void AssignList(IEnumerable<ParameterizedTrait> traits)
    {
        AssignTraits(traits);
    }

    public void AddTraits<T>(List<T> traits) where T : ParameterizedTrait
    {
        for (int i = 0; i < traits.Count; i++)
        {
            var trait = traits[i];
            AddTrait(trait);
        }
    }

    public void AddTrait(ParameterizedTrait trait)
    {
        // Buildable-on-terrain traits, always-hidden traits and traits not shown in the Agepedia
        // are skipped before any widget is taken from the pool.
        if (trait.trait is BuildableOnTerrain_BuildingTrait)
        {
            return;
        }

        if(trait.trait.AlwaysHidden) return;
        if(!trait.trait.shownInAgepedia) return;

        Initialise();

        // Pooled objects are expected to carry TraitGUI, ActualContentFitter and PooledObject
        // components.
        var traitUI = pool.r.Take().GetComponent<TraitGUI>();
        traitUI.transform.AssignParent(transform);

        traitUI.SetTrait(trait);
        traitUIs.Add(traitUI);
        
        traitUI.ShowGridImage(showGridType);
        traitUI.ShowName(showName);
        
        // The fitter is triggered after the name and grid settings are applied; showValue is set
        // after it.
        traitUI.GetComponent<ActualContentFitter>().Trigger();
        
        traitUI.showValue = showValue;
    }

    public void RemoveTrait(ParameterizedTrait trait)
    {
        Initialise();
        for (int i = 0; i < traitUIs.Count; i++)
        {
            TraitGUI traitUI = traitUIs[i];
            // Only the first matching widget is removed, and the immediate return makes removing
            // it inside the loop harmless.
            if (traitUI.HasTrait(trait))
            {
                FreeTrait(traitUI);
                traitUIs.Remove(traitUI);
                return;
            }
        }
    }

    public void AssignTraits(IEnumerable<ParameterizedTrait> traits)
    {
        Initialise();

        // Clearing comes before the null check, so passing null just empties the list.
        ClearTraits();

        if (traits == null)
        {
            return;
        }

        foreach (ParameterizedTrait trait in traits)
        {
            AddTrait(trait);
        }
    }

    public bool HasTraits()
    {
        Initialise();

        return (traitUIs.Count > 0);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        // Widgets go back to the pool before the object is deactivated.
        ClearTraits();
        gameObject.SetActive(false);
    }
}
