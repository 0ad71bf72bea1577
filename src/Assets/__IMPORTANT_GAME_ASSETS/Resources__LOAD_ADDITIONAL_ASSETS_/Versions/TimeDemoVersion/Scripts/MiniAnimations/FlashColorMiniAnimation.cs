/*
 * Picks one of four screen flash coroutines on the shared screen flash GUI from two settings,
 * speed (Fast or Slow) and scope (Game or All), and waits for it to finish using the configured
 * color.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// MiniAnimation that flashes the gui on an input color.
public class FlashColorMiniAnimation : AbstractMiniAnimation
{
    public enum FlashSpeed{ Fast, Slow };
    public enum FlashType { Game, All };

    public Color color = Color.white;
    public FlashSpeed flashSpeed;
    public FlashType flashType;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        // The outer switch picks the speed and the inner one the scope, so Fast with Game runs
        // FlashGameShortCO. A value outside either enum yields nothing and the animation ends at
        // once.
        switch (flashSpeed)
        {
            case FlashSpeed.Fast:
                switch (flashType)
                {
                    case FlashType.Game:
                        yield return Game.I.screenFlashGui.FlashGameShortCO(color);
                        break;
                    case FlashType.All:
                        yield return Game.I.screenFlashGui.FlashAllShortCO(color);
                        break;
                }
                break;
            case FlashSpeed.Slow:
                switch (flashType)
                {
                    case FlashType.Game:
                        yield return Game.I.screenFlashGui.FlashGameSlowCO(color);
                        break;
                    case FlashType.All:
                        yield return Game.I.screenFlashGui.FlashAllSlowCO(color);
                        break;
                }
                break;
        }
    }

}
