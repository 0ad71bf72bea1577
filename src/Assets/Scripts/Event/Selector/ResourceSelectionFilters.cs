using System.Collections.Generic;
using System.Linq;
using Cat.Localization;
using UnityEngine;
using static Cat.Localization.LocalizationEngine;

/// <summary>
/// Allows to specify criteria to alter a resources list into another. Basically a collection of LINQ query with pretty printing and introspection features.
/// </summary>
[System.Serializable]
public class ResourceSelectionFilters
{
    public static List<ResourceSelectionFilters> locsToClear = new List<ResourceSelectionFilters>();

    [Header("Filters")]
    public ResourceType[] onlyOfTypes;
    public ResourceTrait[] onlyWithTraits;
    public bool useRandomResources;
    public bool useRandomResType;
    ResourceType selectedRandomResType;

    [System.NonSerialized]
    Ref<string> _prettyNameRef;

    [System.NonSerialized]
    bool _prettyNameUsePlural;

    public void ClearLocalization()
    {
        this._prettyNameRef.Unset();
    }

    public string GetPrettyName(bool usePlural)
    {
        if (_prettyNameRef.isNull || _prettyNameUsePlural != usePlural)
        {
            string desc;
            if (selectedRandomResType != null)
            {
                desc = this.selectedRandomResType.GetPrettyName();
            }
            else if (this.useRandomResType)
            {
                desc = GetText("resource_random", this.onlyWithTraits[0].GetPrettyName());
            }
            else if (this.useRandomResources)
            {
                desc = GetText("resource_any");
            }
            else if (this.onlyOfTypes.HasElements())
            {
                desc = this.onlyOfTypes.Select(x => x.GetPrettyNameRes(usePlural)).ToJoinedString(separator: ", ");
            }
            else if (this.onlyWithTraits.HasElements())
            {
                desc = this.onlyWithTraits.Select(x => x.GetPrettyName()).ToJoinedString(separator: ", ");
            }
            else
            {
                desc = "TODO";
            }

            if (_prettyNameRef.isNull)
            {
                locsToClear.Add(this);
            }
            _prettyNameRef.Set(desc);
            _prettyNameUsePlural = usePlural;
        }
        return _prettyNameRef.reference;
    }

    public Sprite Icon
    {
        get
        {
            if (this.useRandomResType)
            {
                return SpritesHandler.Instance.GetGeneralIcon("chance");
            }
            if (this.useRandomResources)
            {
                return SpritesHandler.Instance.GetGeneralIcon("chance");
            }

            if (onlyOfTypes.HasElements())
            {
                return onlyOfTypes[0].SpecificIcon;
            }
            if (onlyWithTraits.HasElements())
            {
                return onlyWithTraits[0].SpecificIcon;
            }
            return null;
        }
    }


    public List<ResourceType> GetFiltered()
    {
        return ApplyFilters(Game.I.resourcesHandler.GetAllResourceTypes());
    }

    public List<ResourceType> ApplyFilters(List<ResourceType> list)
    {
        List<ResourceType> newList = new List<ResourceType>();

        if (this.useRandomResType)
        {
            if (selectedRandomResType == null)
            {
                var q = Game.I.resourcesHandler.GetAllResourceTypes().Where(rt => (MatchesFilters(rt) && Game.I.resourcesHandler.GetCurrentResourceValueForType(rt) > 0));

                selectedRandomResType = q.ChooseOne(true);
            }

            if (selectedRandomResType != null)
            {
                newList.Add(selectedRandomResType);
            }

            return newList;
        }

        for (var i = 0; i < list.Count; i++)
        {
            var rt = list[i];

            if (this.useRandomResources || MatchesFilters(rt))
            {
                newList.Add(rt);
            }
        }

        return newList;
    }

    bool FilterByTrait(ResourceType r)
    {
        if (!onlyWithTraits.HasElements())
        {
            return false;
        }

        bool b = false;

        foreach (ResourceTrait xd in onlyWithTraits)
        {
            if (r.HasTrait(xd))
            {
                b = true;
                break;
            }
        }

        return !b;

    }

    bool FilterByType(ResourceType r)
    {
        if (this.useRandomResType && selectedRandomResType != null)
        {
            return r != selectedRandomResType;
        }

        if (!onlyOfTypes.HasElements())
        {
            return false;
        }

        bool b = false;

        foreach (ResourceType rt in onlyOfTypes)
        {
            if (rt == r)
            {
                b = true;
                break;
            }
        }

        return !b;
    }

    public bool CheckEnough(out string errorStr, int value)
    {
        errorStr = "";

        if (this.useRandomResources)
        {
            bool r = Game.I.resourcesHandler.NextTurnTotalResources >= value;

            if (!r)
            {
                errorStr = $"Not enough total resources (requiring {value})";
            }
            return r;
        }

        if (this.useRandomResType)
        {
            var containers = Game.I.resourcesHandler.resourceContainers;
            bool success = false;
            foreach (var cont in containers)
            {
                var resType = cont.Value.ResourceType;
                if (this.MatchesFilters(resType))
                {
                    if (Game.I.resourcesHandler.GetCurrentResourceValueForType(resType) >= value)
                    {
                        success = true;
                        break;
                    }
                }
            }

            if (!success)
            {
                errorStr = $"Not enough of any resource (requiring {value})";
            }

            return success;
        }

        else
        {
            var l = ApplyFilters(Game.I.resourcesHandler.GetAllResourceTypes());

            bool r = l.Sum(rt => Game.I.resourcesHandler.GetCurrentResourceValueForType(rt)) >= value;

            if (!r)
            {
                errorStr = $"Not enough resources {l.Select(x => x.name).ToJoinedString(separator: ", ")} (requiring {value})";
            }

            return r;
        }
    }

    public bool MatchesFilters(ResourceType resType)
    {
        if (FilterByTrait(resType))
        {
            return false;
        }

        if (FilterByType(resType))
        {
            return false;
        }

        return true;
    }

    public List<ResourceType> GetFromAll()
    {
        return this.ApplyFilters(Game.I.resourcesHandler.GetAllResourceTypes());
    }
}
