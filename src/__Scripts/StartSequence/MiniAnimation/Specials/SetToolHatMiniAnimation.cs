/*
 * Gives or removes job tools and hats on each selected creature, treating each as a Pipo. With
 * removeThem, the tool is removed and the hat is reset to the current one. Otherwise the tool and
 * hat come from jobDefinition, with keepForever passed through. changeTool and changeHat choose
 * which of the two is affected.
 */
using System.Collections;
using System.Collections.Generic;
using Cat;
using UnityEngine;

public class SetToolHatMiniAnimation : AbstractMiniAnimation
{
    public bool changeTool;
    public bool changeHat;
    public bool keepForever;
    public bool removeThem;
    public JobDefinition jobDefinition;

    void OnValidate()
    {
        if (!gameObject.scene.IsValid()) return;
        if (GetComponentInParent<StartSequenceGeneralAnimation>() == null) return;
        // With removeThem cleared and both change flags set, the name becomes "Assign_Hat_Tool".
        if (removeThem)
        {
            name = "Remove";
        }
        else
        {
            name = "Assign";

        }

        if (changeHat)
        {
            name += "_Hat";
        }

        if (changeTool)
        {
            name += "_Tool";
        }
    }

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        foreach (var targetCreature in creatures)
        {
            if (removeThem)
            {
                if (changeTool)
                {
                    (targetCreature as Pipo).RemoveTool();
                }

                if (changeHat)
                {
                    (targetCreature as Pipo).ClearToCurrentHat();
                }
            }
            else
            {
                if (changeTool)
                {
                    (targetCreature as Pipo).SetToolFor(jobDefinition, keepForever);
                }

                if (changeHat)
                {
                    (targetCreature as Pipo).SetHatFor(jobDefinition, keepForever);
                }
            }

        }



        yield return null;

    }

}
