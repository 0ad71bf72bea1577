/*
 * Drives a balance-scale graphic that compares an attack value with a defence value. Exactly one
 * of three state objects is active at a time: balanced, small tilt or full tilt. The stored attack
 * and defence pop-ups are moved onto that state's pivot points. UpdateTilt compares the pop-up
 * values and picks either balanced or a small tilt toward the larger side. FinalBattleCO tilts
 * fully toward the winner and then waits postBattleWait seconds. With a direction other than 1,
 * the state is flipped on x, and attack goes to the defence pivot while defence goes to the attack
 * pivot.
 */
using System.Collections;
using UnityEngine;

public class BigScalePreventionUI : MonoBehaviour
{
   [Header("Timing")]
   public float postBattleWait = 1;

   public BigScaleStateUI balanced;
   public BigScaleStateUI tiltedSmall;
   public BigScaleStateUI tiltedFull;

   private ValuedFloatingPopUp popUpAttack;
   private ValuedFloatingPopUp popUpDefense;

   private void Awake()
   {
      balanced.SetActive(true);
      tiltedSmall.SetActive(false);
      tiltedFull.SetActive(false);
   }

   /// <summary>
   /// The tilt methods move both stored pop-ups without checks, so these must be set before them;
   /// SetBalanced skips any that are missing.
   /// </summary>
   public void SetPopups(ValuedFloatingPopUp popUpAttack, ValuedFloatingPopUp popUpDefense)
   {
      this.popUpAttack = popUpAttack;
      this.popUpDefense = popUpDefense;
   }
   
   public void SetBalanced()
   {
      balanced.SetActive(true);
      tiltedSmall.SetActive(false);
      tiltedFull.SetActive(false);

      if (popUpAttack != null)
      {
         popUpAttack.transform.position = balanced.attackPivotTr.position;         
      }
      
      if (popUpDefense != null)
      {
         popUpDefense.transform.position = balanced.defensePivotTr.position;         
      }
   }

   public void SetTiltedSmall(int direction)
   {
      balanced.SetActive(false);
      tiltedSmall.SetActive(true);
      tiltedFull.SetActive(false);
      
      if (direction == 1)
      {
         tiltedSmall.transform.localScale = new Vector3(1, 1, 1);
         popUpAttack.transform.position = tiltedSmall.attackPivotTr.position;
         popUpDefense.transform.position = tiltedSmall.defensePivotTr.position;
      }
      else
      {
         tiltedSmall.transform.localScale = new Vector3(-1, 1, 1);
         popUpAttack.transform.position = tiltedSmall.defensePivotTr.position;
         popUpDefense.transform.position = tiltedSmall.attackPivotTr.position;
      }
   }

   public void SetTiltedFull(int direction)
   {
      balanced.SetActive(false);
      tiltedSmall.SetActive(false);
      tiltedFull.SetActive(true);
      
      if (direction == 1)
      {
         tiltedFull.transform.localScale = new Vector3(1, 1, 1);
         popUpAttack.transform.position = tiltedFull.attackPivotTr.position;
         popUpDefense.transform.position = tiltedFull.defensePivotTr.position;
      }
      else
      {
         tiltedFull.transform.localScale = new Vector3(-1, 1, 1);
         popUpAttack.transform.position = tiltedFull.defensePivotTr.position;
         popUpDefense.transform.position = tiltedFull.attackPivotTr.position;
      }
   }

   /// <summary>
   /// Stores the pop-ups first, so that the full tilt positions these two.
   /// </summary>
   public IEnumerator FinalBattleCO(ValuedFloatingPopUp popUpAttack, ValuedFloatingPopUp popUpDefense, bool attackWins)
   {
      this.popUpAttack = popUpAttack;
      this.popUpDefense = popUpDefense;
      
      if (attackWins)
      {
         SetTiltedFull(1);
      }
      else
      {
         SetTiltedFull(-1);
      }

      // Gives the full tilt time on screen before the caller's coroutine continues.
      yield return new WaitForSeconds(postBattleWait);
   }
   
   /// <summary>
   /// The passed pop-ups are only read for their values; positions are applied to the pop-ups
   /// stored by SetPopups. Example: 5 against 3 tilts small toward attack, 3 against 5 tilts toward
   /// defence, and equal values balance.
   /// </summary>
   public void UpdateTilt(ValuedFloatingPopUp popUpAttack, ValuedFloatingPopUp popUpDefense)
   {
      var valueAttack = popUpAttack.GetValue();
      var valueDefense = popUpDefense.GetValue();
      
      if (valueAttack == valueDefense)
      {
         SetBalanced();
      }
      else if(valueAttack > valueDefense)
      {
         SetTiltedSmall(1);
      }
      else
      {
         SetTiltedSmall(-1);
      }
   }

   
}
