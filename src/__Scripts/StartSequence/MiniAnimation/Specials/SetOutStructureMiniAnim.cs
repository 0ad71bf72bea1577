/*
 * Finds or creates the out structure that later steps read through ssga.sharedOutStructure. With
 * CreateIt, it walks DirectionHelper.AllDirections in order. It generates the structure on the
 * first outer terrain that has no structure and whose definition lists a land structure with the
 * same ID, and it throws if none qualifies. Otherwise it takes the first existing out structure
 * with a matching ID and leaves null if there is none.
 */
using System.Linq;
using Cat;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class SetOutStructureMiniAnim : AbstractMiniAnimation
{
    [Header("Parameters")]
    public bool CreateIt;
    public OutStructure RequiredStructure;



    void OnValidate()
    {
        if (!gameObject.scene.IsValid()) return;
        if (GetComponentInParent<StartSequenceGeneralAnimation>() == null) return;

        name = "SetOutStructure_";
        if (CreateIt)
        {
            name += "Create";
        }
        if (RequiredStructure != null)
        {
            name += RequiredStructure.PrettyName;
        }
    }

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        OutStructure chosen = null;
        if (CreateIt)
        {
            bool created = false;
            for (int i = 0; i < DirectionHelper.AllDirections.Length; i++)
            {
                var dir = DirectionHelper.AllDirections[i];
                var terr = Game.I.mapController.GetOuterTerrain(dir);
                if (terr.Structure == null && terr.Definition.LandStructures.Any(x => x.ID == RequiredStructure.ID))
                {

                    // The first qualifying direction wins, so the order of AllDirections decides
                    // where the structure appears.
                    chosen = Game.I.mapController.GenerateOutStructure(dir, RequiredStructure);
                    created = true;
                    break;
                }
            }

            if (!created) throw new System.Exception("Could not generate out structure!");

        }
        else
        {
            foreach (var o in Game.I.mapController.EnumerateOutStructures())
            {
                if (o.ID == RequiredStructure.ID)
                {
                    chosen = o;
                    break;
                }
            }
        }
        ssga.sharedOutStructure = chosen;

        yield break;
    }
}
