/*
 * Holds index enums for the interpreter, one private enum per sheet: building and creature special
 * states, labels, mechanics, elders, event tags and rules. Apart from EVENTTAG_LABEL, each
 * member's value is its position counted from zero, so inserting or reordering a member shifts
 * every later index.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class CSVAssetInterpreter
{
    // Building specialstate indices
    private enum BSS_LABEL
    {
        NAME,
        EXPANSION,
        ALIGNMENT,
        SUBTYPE,
        DESC,
        DURATION,
        AFFECTS_PRODUCTIONS,
        AFFECTS_DWELLINGS,
        AFFECTS_SUSCEPTIBLE,
        DAMAGE,
        PRODBLOCKED,
        PRODHALVED,
        ALLPIPS_BLOCKED,
        GROWTH_BLOCKED,
        DWELLING_BLOCKED,
        ADDS_CSS,
        EXPANDS,
        EXPANDS_TERRAIN,
        PROBABILITY,
        VISUAL_PRIORITY,
        OVERRIDEN_BY_TAG,
        TRAIT_TAG,
        CURING,
        SCALE_AFFECTED,
        /// <summary>
        /// SCALE_BONUS is 24, the last of 25 indices.
        /// </summary>
        SCALE_BONUS
    }

    /// <summary>
    /// Uses the same scheme for creature special states, but CLASS comes before ALIGNMENT here, so
    /// ALIGNMENT is 4 rather than 2 as in BSS_LABEL.
    /// </summary>
    private enum CSS_LABEL
    {
        NAME,
        EXPANSION,
        SUBTYPE,
        CLASS,
        ALIGNMENT,
        DESC,
        DURATION,
        WILLDIE,
        CANNOTWORK,
        CANNOTMOVE,
        VISUAL_PRIORITY,
        OVERRIDEN_BY_TAG,
        TRAIT_TAG,
        CURING_RES,
        PRODUCING_BUILDING,
        CURING_ACTION,
        SCALE_AFFECTED,
        SCALE_BONUS
    }

    private enum LABEL_LABEL
    {
        ID,
        NAME,
        EXPANSION,
        /// <summary>
        /// The eight loc members take the consecutive values 3 to 10, so TYPE is 11.
        /// </summary>
        loc1,
        loc2,
        loc3,
        loc4,
        loc5,
        loc6,
        loc7,
        loc8,
        TYPE,
        ALIGNMENT,
        PRIORITY,
        LOGIC,
        LEVEL,
        PARSUBSET,
        MECHANIC_EXTRA
    }

    private enum MECHANIC_LABEL
    {
        KEY,
        ID,
        EXPANSION,
        AUTO_SORT,
        EA_SORT,
        EA_GROUP,
        UNLOCK_MODE,
        RELATED_DEF,
    }

    private enum ELDER_LABEL
    {
        KEY,
        NAME,
        SORTING,
        FOCUS,
        DESCRIPTION,
        EXPANSION,
        MOD1,
        MOD2,
        MOD3,
        UNLOCK
    }

    private enum EVENTTAG_LABEL
    {
        /// <summary>
        /// Has explicit values, so only these indices are named and the ones in between are
        /// skipped.
        /// </summary>
        KEY = 3,
        WETAHER = 8,
        ALIGNMENT = 10,
    }

    private enum RULE_LABEL
    {
        KEY,
        NAME,
        EXPANSION
    }


}
