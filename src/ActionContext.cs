/*
 * Carries the clicked target and its terrain, building or creature into a side action.
 */
using UnityEngine;

public class ActionContext
{
    public GameElement target;
    public MapTerrain terrain;
    public Building building;
    public Creature creature;
}
