/*
 * Animates the elder figure in the detail pane. On enable, its two animation slots take the frames
 * of the default elder's Yell and Idle animations. StartTalking plays Yell and schedules a return
 * to Idle.
 */
using UnityEngine;
using System.Linq;

public class EventopediaElder : MonoBehaviour
{
    public SpriteSwapAnimator ssAnimator;

    void Awake()
    {
        InitialiseGraphics();
    }

    void InitialiseGraphics()
    {
        ssAnimator.Play("Idle");
    }

    private void OnEnable()
    {
        UpdateElderDef();
        ssAnimator.Play("Idle");
    }

    /// <summary>
    /// Slot 0 receives the Yell frames and slot 1 the Idle frames; a missing animation leaves a
    /// null frame. Nothing is copied until the game is ready.
    /// </summary>
    void UpdateElderDef()
    {
        if (!Game.Ready)
            return;

        SpriteSwapAnimation[] anims = Game.I.elderDefinitionHandler.GetDefaultElder().ssa.GetComponentsInChildren<SpriteSwapAnimation>();
        ssAnimator.animations[0].frames[0] = anims.FirstOrDefault(x => x.animationName == "Yell")?.frames[0];
        ssAnimator.animations[0].frames[1] = anims.FirstOrDefault(x => x.animationName == "Yell")?.frames[1];
        ssAnimator.animations[1].frames[0] = anims.FirstOrDefault(x => x.animationName == "Idle")?.frames[0];
        ssAnimator.animations[1].frames[1] = anims.FirstOrDefault(x => x.animationName == "Idle")?.frames[1];
    }

    public void StartTalking()
    {
        ssAnimator.Play("Yell");
        // Any pending StopTalking is cancelled first, so the yell ends after the latest call's
        // delay of 2.
        this.CancelInvokeM(StopTalking);
        this.InvokeM(StopTalking, 2);
    }

    public void StopTalking()
    {
        ssAnimator.Play("Idle");
    }
}
