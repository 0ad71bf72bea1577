/*
 * Small panel that stages a prediction battle between an attack popup and a defense popup.
 * PreparePopUps shows the panel and places both popups at their ready pivots. They get gem sprites
 * for the scale's value and its negation, or only the attack appears, at the battle pivot, when
 * the event cannot be prevented. BattleAttackAndDefenseCO squashes the chance icon and, if
 * preventable, moves both popups together. It then shows and pulses the winner, flies it to the
 * prediction's pivot, reveals the level and hides the panel. RepositionTo lines the panel up
 * horizontally with a prediction.
 */
using System.Collections;
using UnityEngine;

public class SmallPredictionBattleUI : HidingMenuHandler
{
    [Header("References")] 
    
    public ValuedFloatingPopUp popUpAttack;
    public ValuedFloatingPopUp popUpDefense;
    public GameObject unpreventableIconGO;
    public GameObject arrowBattleGO;
    public Transform pivotAttackReady;
    public Transform pivotDefenseReady;
    public AnimationCurve battleCurve;
    public Transform pivotBattle;
    public ValuedIconUI chanceUI;
    

    [Header("Battle Timing")] 
    
    public float battleMoveSpeed = 2;
    public float afterBattleRealizationSeconds = 1.5f;
    public float attackOnlyWaitTime = 2;

    public override void Initialise()
    {
        // The current anchored position becomes the idle spot, hiding slides 300 units north, and
        // the panel starts hidden.
        InitIdlePosition(GetAnchoredPos());
        SetHidingDirection(Direction.N,300);
        base.Initialise();
        SetPhaseHidden(false, false, false, false);
    }

    public void PreparePopUps(EventPrediction eventPrediction, bool eventIsPreventable)
    {
        SetPhaseShown(false, false);
        chanceUI.SetActive(false);
        // Takes the popups back from the floating controller they are moved under during a battle.
        popUpDefense.transform.SetParent(transform);
        popUpAttack.transform.SetParent(transform);
        
        var sh = Game.I.scalesHandler;
        ScaleDefinition def = eventPrediction.ScaleDef;
        // One magnitude chooses both gems: the value for attack and its negation for defense.
        var absVal = sh.GetRawAndCounterProductiveValue(def);

        popUpAttack.gameObject.SetActive(true);
        popUpAttack.transform.position = pivotAttackReady.transform.position;
        popUpAttack.SetValue(0);
        popUpAttack.SetSprite(def.GetGemForValue(absVal).sprite);
        popUpAttack.ShowValue();

        popUpDefense.gameObject.SetActive(true);
        popUpDefense.SetSprite(def.GetGemForValue(-absVal).sprite);
        var trDef = popUpDefense.transform;
        trDef.SetParent(transform);
        trDef.position = pivotDefenseReady.transform.position;
        popUpDefense.SetFromWorldPos(trDef.position);
        popUpDefense.SetValue(0);
        popUpDefense.ShowValue();

        // Unpreventable events hide the arrow and the defense popup and show the unpreventable
        // icon instead.
        arrowBattleGO.SetActive(eventIsPreventable);
        popUpDefense.gameObject.SetActive(eventIsPreventable);
        unpreventableIconGO.SetActive(!eventIsPreventable);

        if (!eventIsPreventable)
        {
            popUpAttack.transform.position = pivotBattle.transform.position;
        }
    }

    public IEnumerator BattleAttackAndDefenseCO(bool eventFulfilled, IUIPrediction uiPrediction, bool preventable)
    {
        // An unpreventable event always lets attack win; otherwise attack wins only when the event
        // was fulfilled.
        bool attackWins = eventFulfilled || !preventable;
        
        Game.I.audioController.Play("roll", 0, 0, false, false, 1, false, SfxType.UI, false);
        
        yield return chanceUI.SquashItCO(chanceUI.iconUI, chanceUI.dataBgImageUI, false);
        
        if (preventable)
        {
            //battle!!
            var trAtk = popUpAttack.transform;
            // Both popups move under the floating controller and head to pivotBattle at
            // battleMoveSpeed.
            trAtk.SetParent(Game.I.floatingManager.floatController.transform);
            popUpAttack.SetFromWorldPos(trAtk.position);
            popUpAttack.SetSpeed(battleMoveSpeed);
            popUpAttack.SetTargetTransform(pivotBattle);
            // The attack move runs in parallel; only the defense move is awaited.
            StartCoroutine(popUpAttack.NewMoveCO(0f));

            var trDef = popUpDefense.transform;
            trDef.SetParent(Game.I.floatingManager.floatController.transform);
            popUpDefense.SetFromWorldPos(trDef.position);
            popUpDefense.SetSpeed(battleMoveSpeed);
            popUpDefense.SetTargetTransform(pivotBattle);
            yield return popUpDefense.NewMoveCO(0f);
        }
        else // attack only
        {
            // With no defense popup there is no clash to animate, so a fixed wait of
            // attackOnlyWaitTime seconds takes its place.
            yield return new WaitForSeconds(attackOnlyWaitTime);
        }

        var winnerPopUp = attackWins ? popUpAttack : popUpDefense;
        if (attackWins)
        {
            popUpAttack.Show();
            popUpDefense.Hide();
        }
        else
        {
            popUpDefense.Show();
            popUpAttack.Hide();
        }

        StartCoroutine(winnerPopUp.SquashItCO(winnerPopUp.imageUI, winnerPopUp.textBackUI, false));
                    
        // The squash runs alongside while the red pulse is awaited, and the result then stays on
        // screen for afterBattleRealizationSeconds.
        yield return winnerPopUp.PulseMaterialCO(winnerPopUp.textBackUI, PulseColor.RED, PulseColor.NONE, 0, 1, true);
        yield return new WaitForSeconds(afterBattleRealizationSeconds);

        // The winner's current spot becomes the start of its flight to the prediction's target
        // pivot.
        winnerPopUp.SetFromWorldPos(winnerPopUp.transform.position);
        winnerPopUp.SetSpeed(battleMoveSpeed);
        winnerPopUp.SetTargetTransform(uiPrediction.targetPivot);
        yield return winnerPopUp.NewMoveCO(0f);
        // The level appears only after the winner arrives.
        uiPrediction.ShowLevel();
        
        yield return winnerPopUp.SquashItCO(winnerPopUp.imageUI, winnerPopUp.textBackUI, false);
        winnerPopUp.Hide();
        // Both popups return to this panel before it hides, ready for the next PreparePopUps.
        popUpDefense.transform.SetParent(transform);
        popUpAttack.transform.SetParent(transform);
        SetPhaseHidden(false, true, false, false);
    }

    public void RepositionTo(IUIPrediction uiPrediction)
    {
        // Only x follows the prediction. The idle x is updated as well, so later show and hide
        // animations stay in the new column.
        transform.position = new Vector3(uiPrediction.transform.position.x, transform.position.y, transform.position.z);
        var idle = idlePosition;
        idle.x = GetAnchoredPos().x;
        SetIdlePosition(idle);
    }
}
