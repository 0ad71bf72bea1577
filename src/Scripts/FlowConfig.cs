using UnityEngine;

public class FlowConfig : MonoBehaviour
{
    private static FlowConfig _instance;
    public static FlowConfig I
    {
        get
        {
            if ( ObjectUtils.IsNull(_instance) )
            {
                _instance = FindObjectOfType<FlowConfig>();
            }
            return _instance;
        }
    }
    private void Awake()
    {
        // Awake always overwrites the cached instance, so the last instance to wake becomes I.
        _instance = this;
    }

    [Header("Flow - Events")]
    public float globalAnticipationTime;

    public bool PauseEveryoneWhenEventComes;
    public bool PauseEveryoneWhenEventStarts;

    [Header("Flow - Free Courses")]

    public float MinCourseRndDelay;
    public float MaxCourseRndDelay;

    public float MinPostCourseDelay;
    public float MaxPostCourseDelay;

    [Foldout("Timing", true)]
    [Header("Flow - Pass Turn")]

    public float dayPassTurnSpeed = 0.1f;

    public float eveningPassTurnSpeed = 0.2f;

    public float nightPassTurnSpeed = 0.2f;

    public float productionStageAnimationPeriod = 0.5f;

    public float productionStagePopOutPeriod = 0.25f;

    public float wipStagePeriod = 1f;

    public float productionRealization = 1f;
    public float foodRealization = 1f;

    [Header("Flow - Arrived Event")]
    public float eventui_strongWaitTime = 1.15f;

    public float eventui_easyWaitTime = 1f;

    public float eventui_strongArrivalTime = 1f;

    public float eventui_easyArrivalTime = 0.5f;

    public float eventui_toPredictionTime = 0.2f;

    public float eventui_endgameAppearTime = 1f;

    public float eventui_animSpeed
    {
        get
        {
            // With PassTurnSpeed at 0.1 this gives 0.25.
            return 2.5f * PassTurnSpeed;
        }
    }

    public float noTargetsRealizationTime = 5f;

    /// <summary>
    /// No effects event fx - global, extra time for the all tile bg intro-appear anim (time of the base).
    /// </summary>
    public float globalRealizationTime = 1f;

    /// <summary>
    /// No effects event fx - targets, extra time of the center intro-appear anim (time of center only anim. target*target* 4+4 OFFSETS.)
    /// </summary>
    public float eventArrivalRealizationTime = 1f;

    public float miniAnimationWaitTime = 2f;

    public float skipEventPeriodMultiplier = 0.5f;

    public float removeEventFxDelay = 1f;

    public float PassTurnSpeed
    {
        get
        {
            // Day speed is the fallback when no other phase matches; afternoon is checked before
            // night and post-midnight.
            float speed = dayPassTurnSpeed;

            if ( Game.I.dayNightCycle.IsAfternoonTime() )
            {
                speed = eveningPassTurnSpeed;
            }
            else if ( Game.I.dayNightCycle.IsNightTime() || Game.I.dayNightCycle.IsPostMidnightTime() )
            {
                speed = nightPassTurnSpeed;
            }

            float timeOffsetSpeed = Game.I.dayNightCycle.SkipAffectedSpeed;
            if (TConfig.I.FastPassTurn_PassTurnSpeed)
            {
                speed *= 4;
            }
            // For example, night speed 0.2 with the fast flag on gives 0.8, and a skip-affected
            // speed of 1.5 gives 1.2.
            return speed*timeOffsetSpeed;

        }
    }
    [Header("Flow - Pass Turn")]
    public float postWorkWaitTime = 1f;

    public float afternoonWaitTime = 1f;

    public float midNightWaitTime = 1f;

    public float minimumWorkTime = 1f;

    public float perBuildingWorkTime = .25f;

    public float PostWorkHideProductionDelay = 1f;
    public float PerBuildingGroupWaitTime = .25f;
}
