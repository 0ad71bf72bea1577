/*
 * Describes one exchange of a building definition, turning input resources into output resources
 * over nProductionStages. Locked decides whether the exchange is available. It can lock on any
 * locked input or output type. Otherwise only StartsLocked exchanges are checked, against the
 * per-building unlock flags.
 */
using UnityEngine;

[System.Serializable]
public class ResourceExchange
{
    public bool LOCK_EXCHANGES_WITH_LOCKED_RESOURCES = false;

	public int bDefID;
	public int sequentialID;
	public Resource[] inputResources;
	public Resource[] outputResources;
    public int nProductionStages = 1;

    public bool StartsLocked;

    public bool Locked
    {
        get
        {

            if (LOCK_EXCHANGES_WITH_LOCKED_RESOURCES)
            {
                for (int i = 0; i < inputResources.Length; i++)
                {
                    var res = inputResources[i];
                    if (res.type.IsLocked())
                    {
                        return true;
                    }
                }

                for (int i = 0; i < outputResources.Length; i++)
                {
                    var res = outputResources[i];
                    if (res.type.IsLocked())
                    {
                        return true;
                    }
                }

            }

            if (!StartsLocked)
            {
                return false;
            }
            
            // When Game.I is not set, the handler is found in the scene instead.
            var buildingsHandler = ObjectUtils.IsNull(Game.I)? GameObject.FindObjectOfType<BuildingsHandler>() : Game.I.buildingsHandler;
            if (buildingsHandler.additionalBuildingDefData == null)
            {
                // Without additional building data, even a StartsLocked exchange counts as
                // unlocked.
                return false;
            }
            
            // Flags are indexed by building definition ID, then by this exchange's sequentialID.
            return buildingsHandler.additionalBuildingDefData[bDefID].unlockedExchanges[sequentialID] == false;
        }
    }
}
