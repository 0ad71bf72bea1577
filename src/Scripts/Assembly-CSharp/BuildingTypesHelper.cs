/*
 * Maps each top-level BuildingType to the ordered list of BuildingType2 subtypes that belong to
 * it. The map is built lazily on the first call and then cached in a static field for every later
 * call. Every enum value except UNDEFINED and COUNT first gets an empty list, and the categories
 * listed explicitly then replace that list with their subtypes. A type with no explicit list
 * therefore returns an empty list rather than failing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class BuildingTypesHelper
{
    static Dictionary<BuildingType, List<BuildingType2>> types2_dict;

    public static List<BuildingType2> GetBuildingType2ListFor(BuildingType buildingType1)
    {
        // The build runs only once. Callers receive the cached list objects themselves, so any
        // change a caller makes to a returned list shows up in every later call.
        if (types2_dict == null)
        {
            types2_dict = new Dictionary<BuildingType, List<BuildingType2>>();
            foreach (BuildingType type in Enum.GetValues(typeof(BuildingType)))
            {
                // UNDEFINED and COUNT never get a key, so looking them up at the end throws a
                // KeyNotFoundException from the Dictionary indexer.
                if (type != BuildingType.UNDEFINED && type != BuildingType.COUNT)
                    types2_dict[type] = new List<BuildingType2>();
            }

            // The order of entries in each list is the order in which callers receive the
            // subtypes.
            types2_dict[BuildingType.Dwelling] = new List<BuildingType2>()
            {
                BuildingType2.Dwelling_PipsPoor,
                BuildingType2.Dwelling_PipsBasic,
                BuildingType2.Dwelling_PipsMiddle,
                BuildingType2.Dwelling_PipsNoble,
                BuildingType2.Dwelling_Animal,
                BuildingType2.Dwelling_Burial,
                BuildingType2.Dwelling_Center,
                BuildingType2.Dwelling_Prison,
            };

            types2_dict[BuildingType.Raw] = new List<BuildingType2>()
            {
                BuildingType2.Raw_WoodGathering,
                BuildingType2.Raw_StoneGathering,
                BuildingType2.Raw_Woodwork,
                BuildingType2.Raw_Mine,
                BuildingType2.Raw_Metalwork,
                BuildingType2.Raw_Miscellaneous,
                BuildingType2.Raw_Storage,
            };

            types2_dict[BuildingType.Food] = new List<BuildingType2>()
            {
                BuildingType2.Food_Field,
                BuildingType2.Food_Fruits,
                BuildingType2.Food_Gathering,
                BuildingType2.Food_WheatProcessing,
                BuildingType2.Food_Hunting,
                BuildingType2.Food_AnimalProcessing,
                BuildingType2.Food_Miscellaneous,
                BuildingType2.Food_Cooking,
            };

            types2_dict[BuildingType.Crafts] = new List<BuildingType2>()
            {
                BuildingType2.Crafts_Paper,
                BuildingType2.Crafts_Rope,
                BuildingType2.Crafts_Fabric,
                BuildingType2.Crafts_Toolmaking,
                BuildingType2.Crafts_Clothing,
                BuildingType2.Crafts_Jewelry,
                BuildingType2.Crafts_Machines,
                BuildingType2.Crafts_Miscellaneous,
                BuildingType2.Crafts_Spirits,
            };

            types2_dict[BuildingType.Special] = new List<BuildingType2>()
            {
                BuildingType2.Special_Research,
                BuildingType2.Special_Exploration,
                BuildingType2.Special_Expansion,
                BuildingType2.Special_Trade,
                BuildingType2.Special_Guild,
                BuildingType2.Special_Task,
                BuildingType2.Special_VIP,
                BuildingType2.Special_Bonus,
                BuildingType2.Special_Elder,
            };

            types2_dict[BuildingType.Tasks] = new List<BuildingType2>()
            {
                BuildingType2.Tasks_Pavementing,
                BuildingType2.Tasks_Roads,
                BuildingType2.Tasks_Cleanup,
                BuildingType2.Tasks_Mods,
                BuildingType2.Tasks_Terrains,
            };

            types2_dict[BuildingType.Scale] = new List<BuildingType2>()
            {
                BuildingType2.Scale_Research,
                BuildingType2.Scale_Cold,
                BuildingType2.Scale_Heat,
                BuildingType2.Scale_Health,
                BuildingType2.Scale_Serenity,
                BuildingType2.Scale_Nature,
                BuildingType2.Scale_Defense,
                BuildingType2.Scale_Paganism,
                BuildingType2.Scale_Mixed,
                BuildingType2.Scale_Apocalypse,
            };

            types2_dict[BuildingType.Culture] = new List<BuildingType2>()
            {
                BuildingType2.Culture_Social,
                BuildingType2.Culture_Leisure,
                BuildingType2.Culture_Arts,
                BuildingType2.Culture_Beauty,
                BuildingType2.Culture_Services,
                BuildingType2.Culture_Justice,
            };
        }

        return types2_dict[buildingType1];
    }
}
