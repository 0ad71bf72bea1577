/*
 * Enums for work: slot layouts around a waypoint, actions a worker can perform, phases of working
 * at a building, and worker kinds.
 */
using UnityEngine;

    /// <summary>
    /// Nine slot layouts, with implicit values in declaration order from Circle at 0.
    /// </summary>
    public enum WaypointSlotPosition {
		Circle,
		LeftRows,
		RightRows,
		Center,
		CircleAroundFirst,
		FrontFacing,
        Line,
        FaceTargets,
        FrontFacing_TwoPips
	}



    /// <summary>
    /// Values run from 0 to 33 in declaration order, as the trailing comments record, so inserting
    /// a member in the middle shifts every later value.
    /// </summary>
    public enum WorkAction
    {
        NONE,//0,
        Use,//1,
        Build,//2,
        Repair,//3,
        Dismantle,//4,
        Growth,//5,
        CureCSS,//6,
        CureBSS,//7,
        TrainProfession,//8,
        PromoteClass,//9,
        UntrainProfession,//10,
        DemoteClass,//11,
        ChangeHome,//12,
        ClearRuins,//13,
        Food,//14,
        FoodRemove,//15,
        LureCreature,//16,
        Pet,//17,
        Upgrade,//18,
        RemovePlanned,//19,
        GrowthAnimals,//20,
        Plant,//21,
        Exile,//22,
        CorpseBury,//23,
        Execution,//24,
        Task,//25,
        Pyre,//26,
        Rebuild,//27,
        MoveBuilding,//28
        UnassignFromCurrent_Creature,//29
        UntrainProfession_Creature,//30
        DemoteClass_Creature,//31
        Imprison,//32
        /// <summary>
        /// MAX is 33, one past Imprison, so it equals the number of actions before it, NONE
        /// included.
        /// </summary>
        MAX//33
    }

    /// <summary>
    /// Five phases with implicit values from Start at 0 to Completed at 4.
    /// </summary>
    public enum WorkAtBuildingPhase
    {
        Start,
        FirstAction,
        Continue,
        End,
        Completed,
    }



public enum WorkerType
{
    Pip,
    Elder
}
