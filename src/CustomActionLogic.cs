/*
 * Base for custom building actions. An action is supported only if the base check passes, the
 * building is built and it lists the action as custom. It can never be performed in the tutorial
 * scene.
 */
using System;
using UnityEngine;


public abstract class CustomActionLogic : ActionLogic {
    public override bool CanPipPerformActionInBuilding(Pipo pipo) {
        // A pip may act here when the building allows it Use work.
        return building.CanWorkHere(pipo, WorkAction.Use);
    }

    public override bool SupportsAction(bool pop = false) {
        if (!base.SupportsAction(pop)) return false;

        if (!building.IsBuilt) return false;
        
        if (!building.HasAsCustomAction(Definition.Action)) return false;

        return true;
    }

    public override bool CouldPerform(bool pop = false) {
        if (!base.CouldPerform(pop)) return false;

        if (Config.IN_TUTORIAL_SCENE) return false;

        return true;
    }
}
