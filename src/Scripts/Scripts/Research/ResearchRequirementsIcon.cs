/*
 * Acts as a hover tooltip listing a building's unmet research requirements. Assign stores the
 * definition; Enter shows the shared extra-details panel, anchors its Hoverer to this element and
 * adds each missing requirement; Exit hides the panel. Assign must run before Enter, since Enter
 * reads bDef.
 */
using UnityEngine;

public class ResearchRequirementsIcon : InteractableUIElement
{
    private BuildingDefinition bDef;

    public void Assign(BuildingDefinition bDef)
    {
        this.bDef = bDef;
    }

    public override void Enter()
    {
        UIExtraDetails getIcon = Game.I.extraDetails;
        getIcon.SetActive(true);
        var getInfo = getIcon.Info;
        getInfo.Show(true);
        getInfo.SetTitle("research_requirements_title");

        Hoverer hoverer = getIcon.GetComponent<Hoverer>();
        hoverer.hoverTransform = transform;
        hoverer.CheckLimits();

        foreach (var missingReq in bDef.MissingRequirements)
            getInfo.AddItem(missingReq);

        base.Enter();
    }

    public override void Exit()
    {
        UIExtraDetails getIcon = Game.I.extraDetails;
        getIcon.SetActive(false);
        getIcon.Info.Show(false);
        base.Exit();
    }
}
