/*
 * Shows unlock progression from the player profile: a gauge fill, a counter against the next
 * unlock target, and a highlight image once the counter reaches that target.
 */
using Age.Exploration;
using UnityEngine;
using UnityEngine.UI;


public class UnlockGaugeUI : MonoBehaviour
{
    public GaugeBarUI gaugeUI;
    public ValuedIconUI iconUI;
    public Image ImportantImage;
    public void UpdateWithCurrent()
    {
        PlayerProfileData profileData = Game.I.PlayerProfileData;
        float percent = profileData.ProgressionPercent;
        int progressionCounter = profileData.CurrentProgressionCounter;

        gaugeUI.SetValue(percent);
        iconUI.SetFactor(progressionCounter, profileData.ProgressionTargetPerNextUnlock);
        ImportantImage.enabled = progressionCounter >= profileData.ProgressionTargetPerNextUnlock;
    }

    public void EnableIt()
    {
        // Refreshes the next-unlock data before the parent menu is enabled and this object is
        // shown.
        Game.I.passTurnController.RefreshNextUnlock();
        HidingMenuHandler hmh = GetComponentInParent<HidingMenuHandler>();
        hmh.Enable();
        hmh.SetPhaseShown(false);
        gameObject.SetActiveFast(true);
    }
}
