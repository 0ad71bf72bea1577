/*
 * Drives a season timeline strip from a day number. SetDay turns the day into a horizontal scroll
 * offset, written to this image's own copy of the timeline material, and into a local x position
 * for a marker object. That marker is shown only while a particular elder is current. Update
 * offers debug keys that step one day forward or jump to fixed days, all routed through SetDay.
 * Every YearController lookup in SetDay uses the given day plus daysOffset.
 */
using System;
using UnityEngine.UI;
using UnityEngine;

public class TimelineGui : MonoBehaviour
{
    /// <summary>
    /// Sum of the configured first-season offset and the inspector test offset; SetDay adds it to
    /// the given day before each YearController query.
    /// </summary>
    public int daysOffset
    {
        get { return GConfig.I.FirstSeasonDayOffset + TEST_day_offset; }
    }

    public Transform tickTr;
    public int TEST_day_offset;
    public Image timelineImage;
    public Ref<Material> timelineMaterialInstance;
    public GameObject santaGO;

    /// <summary>
    /// Advanced only by the up arrow, so the number-key jumps don't move where the next step starts
    /// from.
    /// </summary>
    private int testday = 0;
    private static readonly int Offset = Shader.PropertyToID("_Offset");

    public void Update()
    {
        if (Config.DEBUG_KEYS)
        {
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                testday++;
                SetDay(testday);
            }

            if (Input.GetKeyDown(KeyCode.Alpha0))
                SetDay(0);
            if (Input.GetKeyDown(KeyCode.Alpha1))
                SetDay(40);
            if (Input.GetKeyDown(KeyCode.Alpha2))
                SetDay(80);
            if (Input.GetKeyDown(KeyCode.Alpha3))
                SetDay(120);
            if (Input.GetKeyDown(KeyCode.Alpha4))
                SetDay(160);
            
            if (Input.GetKeyDown(KeyCode.Alpha5))
                SetDay(200);
        }
    }

    public void SetDay(int absDay)
    {
        float seasonTime = 0;
        seasonTime = YearController.PercentDayInSeason(absDay + daysOffset);
        SeasonPeriod p = YearController.I.SeasonSequence.PeriodAt(absDay + daysOffset);
        // Array.IndexOf gives -1 if the period isn't found in Periods, which then shifts the
        // marker one step to the right.
        int periodIndex = Array.IndexOf(YearController.I.SeasonSequence.Periods, p);
        
        // fullYearCut keeps the raw in-season fraction for the marker, while seasonTime is scaled
        // so each season fills one quarter of the 0..1 strip.
        float fullYearCut = seasonTime;
        seasonTime *= 0.25f;

        switch (YearController.I.SeasonSequence.SeasonAt(absDay + daysOffset))
        {
            case Season.SPRING:
                // Example: halfway through autumn gives 0.5 * 0.25 + 0.5 = 0.625, which becomes
                // 0.375 after the shift below.
                seasonTime += 0 / 4f;
                break;
            case Season.SUMMER:
                seasonTime += 1 / 4f;
                break;
            case Season.AUTUMN:
                seasonTime += 2 / 4f;
                break;
            case Season.WINTER:
                seasonTime += 3 / 4f;
                break;
            default:
                throw new ArgumentOutOfRangeException();
            // NONE and APOCALYPSE add no quarter, leaving only the scaled in-season fraction.
            case Season.NONE:
            case Season.APOCALYPSE:
                break;
        }

        // A quarter is subtracted and Repeat wraps into [0, 1), so the start of spring, 0 - 0.25,
        // becomes 0.75.
        seasonTime += -0.25f;
        seasonTime = Mathf.Repeat(seasonTime, 1);
        // The material is copied once and cached in the Ref, so later offset changes touch only
        // this image and not the shared material.
        if (timelineMaterialInstance.isSet == false)
        {
            Material mat = new Material(timelineImage.material);
            timelineImage.material = mat;
            timelineMaterialInstance.Set(mat);
        }

        timelineMaterialInstance.reference.SetFloat(Offset, seasonTime);

        santaGO.SetActiveFast(Game.I.elderDefinitionHandler.IsCurrent(ElderID.Santa));
        // Example: periodIndex 1 with fraction 0.5 gives 50 - 50 - 25 = -25 on x.
        santaGO.transform.localPosition =
            Vector3.right * (50 - 50 * periodIndex - 50f * fullYearCut);
    }

}
