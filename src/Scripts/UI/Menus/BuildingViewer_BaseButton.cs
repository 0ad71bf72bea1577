/*
 * Base class for building viewer menu buttons that act on the placed buildings selected by a
 * subclass's Matches, which accepts every building by default. Entering the button writes the
 * matching count into infoText. SpecialModeAction pulses every match among the current buildings
 * and moves the camera to the next match, so repeated calls cycle through them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BuildingViewer_BaseButton : AbstractMenuButton
{
    public Image infoTextBG;
    public TextUI infoText;
    List<Building> relatedBuildings = new();
    int zoomIndex = 0;

    public override void Enter()
    {
        base.Enter();

        var nBuildings = 0;
        var nBuildingsFunctioning = 0;
        var nBuildingsWIP = 0;

        foreach (var b in Game.I.buildingsHandler.AllBuildings())
        {
            if (Matches(b))
            {
                nBuildings++;
                if (b.Activated)
                {
                    nBuildingsFunctioning++;
                }

                if (b.IsState(BuildingState.WIP))
                {
                    nBuildingsWIP++;
                }
            }
        }

        infoText.Text = nBuildings.ToString();
    }

    protected void SpecialModeAction()
    {
        relatedBuildings.Clear();
        foreach (var b in Game.I.buildingsHandler.currentBuildings)
        {
            if (Matches(b))
            {
                b.Pulse();
                relatedBuildings.Add(b);
            }
        }

        if (relatedBuildings.Count > 0)
        {
            // Example: zoomIndex 0 with 3 matches moves to 1, then 2, then wraps back to 0.
            zoomIndex = (int) Mathf.Repeat(zoomIndex + 1, relatedBuildings.Count);
            Game.I.cameraZoomer.MoveTo(relatedBuildings[zoomIndex].tr.position);
        }
    }
    protected virtual bool Matches(Building building)
    {
        return true;
    }
}
