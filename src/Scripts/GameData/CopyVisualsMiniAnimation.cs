/*
 * Makes every filtered creature copy the look of the last selected creature, which must be a Pipo.
 * It can also give each copy a variant of that creature's name. The variant lowercases the name
 * and replaces one randomly chosen letter using a fixed letter-for-letter table. OnValidate
 * renames the object when it sits under a StartSequenceGeneralAnimation in a scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CopyVisualsMiniAnimation : AbstractMiniAnimation
{
    [Header("Parameters")]
    public bool WeirdName;

    /// <summary>
    /// Skipped when the object is not in a valid scene, as with a prefab asset, and when there is
    /// no StartSequenceGeneralAnimation parent.
    /// </summary>
    private void OnValidate()
    {
        if (!gameObject.scene.IsValid())
        {
            return;
        }

        if (GetComponentInParent<StartSequenceGeneralAnimation>() == null)
        {
            return;
        }

        name = "CopyVisuals";
    }

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        // The source is the last of the unfiltered selected creatures; if it is also in the
        // filtered list, it copies itself.
        var original = data.selectedCreatures.Last() as Pipo;

        foreach (var c in creatures)
        {
            var pip = c as Pipo;
            pip.CopyVisualsFrom(original);

            // Each copy gets its own random pick from the original name, so each copy changes at
            // most one letter and copies may differ. Example: the name Lola with index 0 gives l,
            // which maps to r, so the copy is named rola.
            if (WeirdName)
            {
                string str = original.ownName.ToLower();
                int index = CRandom.I.IntControlled(0, str.Length - 1);
                char character = str[index];
                // Characters outside the table, such as digits, keep their value, so the name can
                // come out unchanged; some pairs map to each other, such as m and n.
                switch (character)
                {
                    case 'a':
                        character = 'e';
                        break;
                    case 'b':
                        character = 'p';
                        break;
                    case 'c':
                        character = 'k';
                        break;
                    case 'd':
                        character = 'b';
                        break;
                    case 'e':
                        character = 'a';
                        break;
                    case 'f':
                        character = 's';
                        break;
                    case 'g':
                        character = 'c';
                        break;
                    case 'h':
                        character = 'm';
                        break;
                    case 'i':
                        character = 'e';
                        break;
                    case 'j':
                        character = 'g';
                        break;
                    case 'k':
                        character = 'c';
                        break;
                    case 'l':
                        character = 'r';
                        break;
                    case 'm':
                        character = 'n';
                        break;
                    case 'n':
                        character = 'm';
                        break;
                    case 'o':
                        character = 'u';
                        break;
                    case 'p':
                        character = 'b';
                        break;
                    case 'q':
                        character = 'c';
                        break;
                    case 'r':
                        character = 'l';
                        break;
                    case 's':
                        character = 'z';
                        break;
                    case 't':
                        character = 'c';
                        break;
                    case 'u':
                        character = 'o';
                        break;
                    case 'v':
                        character = 'b';
                        break;
                    case 'x':
                        character = 'v';
                        break;
                    case 'y':
                        character = 'i';
                        break;
                    case 'w':
                        character = 'v';
                        break;
                    case 'z':
                        character = 's';
                        break;
                }
                // The whole name stays lowercased even when no letter changed.
                char[] charArr = str.ToCharArray();
                charArr[index] = character;
                pip.SetCreatureName(new string(charArr));
            }
        }
        yield return null;
    }
}
