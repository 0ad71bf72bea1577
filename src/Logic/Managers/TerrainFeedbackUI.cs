/*
 * Wraps a resource-cost display shown over terrain: Initialise prepares and hides it,
 * ShowResources fills and shows it, and the clear methods hide both the costs and the whole
 * object.
 */
#region

using System.Collections.Generic;
using UnityEngine;

#endregion

public class TerrainFeedbackUI : MonoBehaviour {
    #region Public Fields

    public FollowTransformUI followUI;
    public BuildingCostsUI   resourcesUI;

    #endregion

    #region Public Methods

    public void Initialise() {
        resourcesUI.Initialise();
        ClearResources();

        gameObject.SetActiveFast(false);
    }

    /// <summary>
    /// Same effect as ClearResources, which already deactivates the object.
    /// </summary>
    public void ClearAll() {
        ClearResources();

        gameObject.SetActiveFast(false);
    }

    public void ClearResources() {
        resourcesUI.SetActive(false);
        resourcesUI.HideCostResources();

        gameObject.SetActiveFast(false);
    }

    public void ShowResources(List<Resource>       resources, bool signPositive,
                              Sprite               actionIcon, int actionNumber) {
        resourcesUI.SetActive(true);
        // withSign is forced on before every display.
        resourcesUI.withSign = true;
        resourcesUI.ShowFeedback(resources, signPositive, actionIcon, actionNumber);

        gameObject.SetActiveFast(true);
    }

    #endregion
}
