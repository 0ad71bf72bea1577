/*
 * Base for side actions. It holds the terrain, building, creature and element given through
 * SetTargets. Its defaults make an action shown, activated, unlocked, unselected, non-repeatable
 * and successful, with empty tooltip texts. Subclasses override only what they need, and
 * SideActionButton calls SetTargets on each new target before it runs its checks.
 */
using UnityEngine;

public class SideActionLogic
{ 
    protected MapTerrain terrain;
    protected Building building;
    protected Creature creature;
    
    protected GameElement ge;

    public virtual void SetTargets(MapTerrain terrain, Building building, Creature creature, GameElement ge)
    {
        this.terrain = terrain;
        this.building = building;
        this.creature = creature;

        this.ge = ge;
    }
    
    public virtual bool Action(ActionContext context)
    {
        return true;
    }

    public virtual bool ShowCheck()
    {
        return true;
    }

    public virtual bool ActivatedCheck()
    {
        return true;
    }
    
    public virtual bool SelectedCheck()
    {
        return false;
    }
    
    public virtual bool LockedCheck(bool pop = false)
    {
        return false;
    }

    /// <summary>
    /// Empty text makes SideActionButton fall back to the localised tpKey texts.
    /// </summary>
    public virtual string TooltipText => "";
    
    public virtual string TooltipText2 => "";

    public virtual bool IsRepeatable()
    {
        return false;
    }

    public virtual bool ShowTooltip => true;

    public virtual void ShowHoverInfo()
    {
        
    }

    public virtual void HideHoverInfo()
    {
        
    }
}
