/*
 * Forwards on and off calls to a DayTimeAnimation's sun popping; Initialize must run before either
 * call.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActionsNextTurnAnimation : MonoBehaviour
{
   
   private DayTimeAnimation dayTimeAnimation;
   
   public void Initialize(DayTimeAnimation dayTimeAnimation)
   {
      this.dayTimeAnimation = dayTimeAnimation;
   }

   public void AnimationOn()
   {
      dayTimeAnimation.StartPoppingSun();
   }

   public void AnimationOff()
   {
      dayTimeAnimation.StopPoppingSun();
   }
   

   
}
