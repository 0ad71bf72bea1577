/*
 * Drives one row of counts for a single creature definition: total, available adults, busy adults,
 * children and dead. Each cell is an ActionsUISingle whose click cycles through the matching
 * creatures with PulseUtilities. The parent fills the numbers through the Set methods, after
 * Initialise has wired clicks, icons and tooltips. All five click handlers share zoomIndex, so
 * switching category continues from the stored position instead of restarting.
 */
using UnityEngine;
using System.Linq;

public class CreaturesResourcesSingleUI : MonoBehaviour
{
    public ActionsUISingle totalUI;
    public ActionsUISingle availableUI;
    public ActionsUISingle busyUI;
    public ActionsUISingle childrenUI;
    public ActionsUISingle deadUI;

    ResourceType resType;

    CreatureDefinition definition;
    int zoomIndex;

    /// <summary>
    /// Handlers are attached with +=, so each call adds another subscription to every cell.
    /// </summary>
    public void Initialise(CreatureDefinition def)
    {
        definition = def;
        resType = def.resourceDef;
        totalUI.OnClick += Pulse_Total;
        totalUI.iconUI.sprite = resType.sprite;
        // Unlike the other cells, the total cell links to the definition's encyclopedia entry
        // instead of a tooltip key.
        totalUI.ConnectToAgepedia(def, InfoType.Name);
        
        availableUI.OnClick += Pulse_Available;
        availableUI.iconUI.sprite = def.availableIcon;
        availableUI.GetOrAddComponent<OhTooltip>().key = "creatures_adults";

        busyUI.OnClick += Pulse_Busy;
        busyUI.iconUI.sprite = def.busyIcon;
        busyUI.GetOrAddComponent<OhTooltip>().key = "creatures_busy";

        childrenUI.OnClick += Pulse_Children;
        childrenUI.iconUI.sprite = def.childIcon;
        childrenUI.GetOrAddComponent<OhTooltip>().key = "creatures_children";

        deadUI.OnClick += Pulse_Dead;
        deadUI.iconUI.sprite = def.deadIcon;
        deadUI.GetOrAddComponent<OhTooltip>().key = "creatures_dead";
    }

    public void SetTotal(int v)
    {
        totalUI.SetTotal(v);
    }
    
    public void SetAvailable(int v)
    {
        availableUI.SetTotal(v);
    }
    
    public void SetBusy(int v)
    {
        busyUI.SetTotal(v);
    }
    
    public void SetChildren(int v)
    {
        childrenUI.SetTotal(v);
    }
    
    public void SetDead(int v)
    {
        deadUI.SetTotal(v);
    }
    
    public Transform GetGuiTransform()
    {
        return totalUI.transform;
    }


    void Pulse_Children()
    {
        // zoomIndex is passed by ref, so PulseCycling can change the stored position between
        // clicks.
        PulseUtilities.PulseCycling(
            Game.I.creaturesHandler.GetCreaturesOfDefinition(definition).Where(x => x.IsChild),
            ref zoomIndex,
            PulseType.Neutral,
            true
        );
    }

    void Pulse_Busy()
    {
        PulseUtilities.PulseCycling(
            Game.I.creaturesHandler.GetCreaturesOfDefinition(definition).Where(x => x.IsAdult && !x.Free), 
            ref zoomIndex,
            PulseType.Neutral,
            true
        );
    }

    void Pulse_Available()
    {
        PulseUtilities.PulseCycling(
            Game.I.creaturesHandler.GetCreaturesOfDefinition(definition).Where(x => x.IsAdult && x.Free), 
            ref zoomIndex,
            PulseType.Neutral,
            true
        );
    }

    void Pulse_Total()
    {
        PulseUtilities.PulseCycling(
            Game.I.creaturesHandler.GetCreaturesOfDefinition(definition),
            ref zoomIndex,
            PulseType.Neutral,
            true
        );
    }

    void Pulse_Dead()
    {
        // Only creatures dead by DeathType.Death are cycled here.
        PulseUtilities.PulseCycling(
            Game.I.creaturesHandler.GetCreaturesOfDefinition(definition).Where(x => x.IsDead(DeathType.Death)), 
            ref zoomIndex,
            PulseType.Neutral,
            true
        );
    }
}
