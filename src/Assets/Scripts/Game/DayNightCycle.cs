using System;
using UnityEngine;
using Random = UnityEngine.Random;
// ReSharper disable InconsistentNaming

public enum DayCyclePhase
{
    Morning,
    Afternoon,
    Night,
    PostMidNight,
    COUNT
}

/// <summary>
/// Class to handle the day night cycle
/// </summary>
public class DayNightCycle : MonoBehaviour, IClearable {
    
    public int skipSpeed = 2;
    DayTimeAnimation dayTimeAnimation;

    float phaseTime = 0;
    public float PhaseTime
    {
        get
        {
            return phaseTime;
        }

        private set
        {        
            phaseTime = value;
            if ( PhaseTime < afternoonThreshold )
            {
                AdvanceCyclePhaseTo(DayCyclePhase.Morning);
            }
            else if ( PhaseTime < nightTimeThreshold )
            {
                AdvanceCyclePhaseTo(DayCyclePhase.Afternoon);
            }
            else if ( PhaseTime < midnightTimeThreshold )
            {
                AdvanceCyclePhaseTo(DayCyclePhase.Night);
            }
            else
            {
                AdvanceCyclePhaseTo(DayCyclePhase.PostMidNight);
            }

            onUpdatePhaseTime.Trigger( phaseTime );
        }
    }

    public void ForceTime( float t )
    {
        PhaseTime = t;
    }

    void AdvanceCyclePhaseTo( DayCyclePhase targetCyclePhase )
    {
        while( DayCyclePhase != targetCyclePhase )
        {
            DayCyclePhase = (DayCyclePhase)((int)DayCyclePhase + 1);

            if ( DayCyclePhase == DayCyclePhase.COUNT )
            {
                DayCyclePhase = DayCyclePhase.Morning;
            }

            switch(DayCyclePhase)
            {
                case DayCyclePhase.Morning : phaseTime = 0; break;
                case DayCyclePhase.Afternoon : phaseTime = afternoonThreshold; break;
                case DayCyclePhase.Night : phaseTime = nightTimeThreshold; break;
                case DayCyclePhase.PostMidNight : phaseTime = midnightTimeThreshold; break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            onChangeDayPhase.Trigger(DayCyclePhase);
        }
    }

    private bool timePassingEnabled = false;
    private bool timePassingPaused = false;
    
    private static bool HIDE_UI_AT_PAUSE = true;
    private static bool START_DURING_DAWN = false;

    public float LightingTime
    {
        get
        {
            return ( Mathf.Sin( ( PhaseTime + timeAtWhichTheTurnIsPlayed ) * 2 * Mathf.PI + Mathf.PI * 3 / 2 ) + 1 )/2;
        }
    }

    public float GetActualPhaseTime()
    {
        return PhaseTime - timeAtWhichTheTurnIsPlayed;
    }

   
    private float afternoonThreshold => GConfig.I.afternoonTimeThreshold;
    private float nightTimeThreshold => GConfig.I.nightTimeThreshold;
    private float midnightTimeThreshold => GConfig.I.midnightTimeThreshold;
    private float timeAtWhichTheTurnIsPlayed => GConfig.I.dayTurnTime;
    private float dawnTime => GConfig.I.dawnTime;
    
    public System.Action<DayCyclePhase> onChangeDayPhase;
    public System.Action<float> onUpdatePhaseTime;
    private DayCyclePhase DayCyclePhase { get; set; }

    public bool IsMorningTime()
    {
        return DayCyclePhase == DayCyclePhase.Morning;
    }

    public bool IsAfternoonTime()
    {
        return DayCyclePhase == DayCyclePhase.Afternoon;
    }

    public bool IsNightTime()
    {
        return DayCyclePhase == DayCyclePhase.Night;
    }

    public bool IsPostMidnightTime()
    {
        return DayCyclePhase == DayCyclePhase.PostMidNight;
    }

    public void Initialise( DayTimeAnimation dayTimeAnimation )
    {
        this.dayTimeAnimation = dayTimeAnimation;

        Clear();

        Game.I.onStartPhaseMorning += StartPhaseMorning;
    }

	public void Clear() 
    {
        if ( START_DURING_DAWN )
        {
            float timeWithOffset = -timeAtWhichTheTurnIsPlayed + dawnTime;
            PhaseTime = timeWithOffset;
        }
        else
        {
            PhaseTime = 0;
        }
        DayCyclePhase = DayCyclePhase.Morning;

        timePassingPaused = false;
        timePassingEnabled = false;
	}

    private bool skipIt = false;

    void Update ()
    {
        if (timePassingPaused)
        {
            return;
        }

        if (!timePassingEnabled)
        {
            return;
        }

        if (Pause.On)
        {
            return;
        }

        StepPhaseTime();
    }
    
    void StartPhaseMorning()
    {
        //Set the cycle to run its first cicle
        DayCyclePhase = DayCyclePhase.Morning;
        PhaseTime = 0;

        timePassingEnabled = true;
    }

    public float SkipAffectedSpeed
    {
        get
        {
            float newSpeed = 1;
            if ( skipIt )
            {
                newSpeed = skipSpeed;
            }

            return newSpeed;
        }
    }

	private void StepPhaseTime()
    {
        float skipSpeed = 1;
        if ( skipIt )
        {
            skipSpeed = this.skipSpeed;
        }

		float time = PhaseTime + Time.deltaTime * skipSpeed * FlowConfig.I.PassTurnSpeed;
        PhaseTime = time;
		if (PhaseTime >= 1f)
		{
			EndTimePassing();
		}
	}

	private void EndTimePassing()
	{
		PhaseTime = 0f;
		timePassingEnabled = false;
        DayCyclePhase = DayCyclePhase.Morning;
	}

    public void PauseTime( bool hideUI = false )
    {
        timePassingPaused = true;

        if ( hideUI && HIDE_UI_AT_PAUSE )
        {
            dayTimeAnimation.SetPhaseHidden( false, true, false, false );
        }
    }

    public void ResumeTime()
    {
        timePassingPaused = false;

        if ( HIDE_UI_AT_PAUSE )
        {
            dayTimeAnimation.SetPhaseShown( false, false );
        }
    }

    /// <summary>
    /// Set to skip as fast as possible
    /// </summary>
    public void Skip()
    {
        skipIt = true;
    }

    public override string ToString()
    {
        string result = "";
        
        result += "Pass Turn Speed "+FlowConfig.I.PassTurnSpeed.ToString()+"\n";
        
        result += "Phase Time: " + PhaseTime.ToString("0.00") + ( timePassingPaused ? " [paused]" : "" ) + "\n";

        result += "Lighting Time: " + LightingTime.ToString("0.00") + "\n";

        result += "Day Cycle Phase: " + DayCyclePhase + "\n";

        return result;
    }
}
