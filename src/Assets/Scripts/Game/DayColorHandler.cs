/*
 * Drives the camera's color-correction curves and several global shader values from a blend of
 * world color sources and the current lighting time. Colors from gameplay scales are weighted by
 * their squared normalized value and merged, then blended with the current-day and season data
 * into worldColorTarget. Each Update eases worldColorCurrent toward that target and copies it into
 * the ColorCorrectionCurves channels. ApplyCurrentColor also packs lit buildings into a light
 * array and sends a discretized daytime value and a sun direction to shaders. Initialise must run
 * first, since it finds the camera effect and subscribes to day-cycle and scale-change events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Handles the color changes in the sky over the days.
/// </summary>
public class DayColorHandler : MonoBehaviour, IClearable
{
    /// <summary>
    /// Number of steps used when GetLerpValueForTimeOfTheDay discretizes the curve value.
    /// </summary>
    public int LIGHT_COLOR_DISCRETIZATION_PHASES = 8;
    /// <summary>
    /// Added to the time of day before it is clamped and daylightColorCurve is evaluated.
    /// </summary>
    public float LIGHT_SHIFT = 0.1f;
    /// <summary>
    /// Added to the time of day before it is discretized into the _DaytimeSwap shader value.
    /// </summary>
    public float DAYTIME_SHIFT = 0.3f;

	[Header("Test")]
	[Range( 0, 1 )] 
	public float testDayLighting;
	/// <summary>
	/// When set, LightingTime returns testDayLighting instead of reading the day-night cycle, and
	/// Update re-applies it every frame.
	/// </summary>
	public bool useTestLighting;

    public AnimationCurve daylightColorCurve;

    public AnimationCurve daylightDesaturationCurve;

    private DayNightCycle dayNightCycle;

    /// <summary>
    /// Lighting time last passed to ApplyCurrentColor through SetUpdateLightTime;
    /// RefreshCurrentColor re-applies it.
    /// </summary>
    float lastLightingTime = 0;

    /// <summary>
    /// Lets Update keep easing colors during the PLAY_TIME phase, where it otherwise returns early.
    /// </summary>
    public bool ALWAYS_UPDATE;

    float cooldown = 0;
    /// <summary>
    /// Static switch for the Debug.Log tracing across the color pipeline.
    /// </summary>
    public static bool VERBOSE;

    [Header("Lighting")]
    private int MAX_LIGHT_POINTS = 30;
    /// <summary>
    /// Each entry holds a light's world x and y, with its strength in z. ApplyCurrentColor replaces
    /// this array only when Game.Ready, so until then these entries are sent as they stand.
    /// </summary>
    public Vector4 [] lightPositions = new Vector4 [] { new Vector4 (0,0), new Vector4 (0,2), new Vector4 (2,0) };
    /// <summary>
    /// Step count for discretizing the shifted daytime that is sent as _DaytimeSwap.
    /// </summary>
    public int nDiscretizationsForLight = 32;
    /// <summary>
    /// Sun angle as a fraction of a full turn: it is multiplied by 360 before Vector2.up is
    /// rotated, so 0.25 gives a quarter turn.
    /// </summary>
    public float TEST_SHADOW_TIME = 0;

    /// <summary>
    /// Image effect on the main camera whose red, green and blue curves receive worldColorCurrent.
    /// </summary>
    private ColorCorrectionCurves colorCurves;

    /// <summary>
    /// Baseline used for resets, as the starting point each scale's color is blended from, and as
    /// the fallback when no scale contributes.
    /// </summary>
    public WorldColorData defaultWorldColor;
    /// <summary>
    /// Day-specific data; its min and max lighting limits also clamp the time in ApplyCurrentColor.
    /// </summary>
    public WorldColorData currentDayWorldColorData;
    public WorldColorData seasonWorldColorData;
    /// <summary>
    /// Only its hue is used, with that hue's alpha as the blend amount, while a boss is shown.
    /// </summary>
    public WorldColorData apocalypseColorData;
    public WorldColorData dayData;
    public WorldColorData nightData;

    /// <summary>
    /// Weighted merge of the colors of all scales, rebuilt by RegenerateScaleWorldColorData.
    /// </summary>
    WorldColorData totalScalesWorldColorData = new WorldColorData();
    
    [Serializable]
    public class WorldColorTarget
    {
        public AnimationCurve rCurve = null;
        public AnimationCurve gCurve = null;
        public AnimationCurve bCurve = null;
        public float saturation;
        public Color hue;
        public float minLighting = 0;
        public float maxLighting;
    }

    /// <summary>
    /// Recomputed blend that the display settles on.
    /// </summary>
    public WorldColorTarget worldColorTarget = new WorldColorTarget();
    /// <summary>
    /// Value actually shown; LerpToTarget eases it toward worldColorTarget and ApplyCurvesColorStep
    /// copies it into the camera curves.
    /// </summary>
    public WorldColorTarget worldColorCurrent = new WorldColorTarget();

    private float currentLerpValue = 0;

    public void Initialise(DayNightCycle _dayNightCycle)
    {
        dayNightCycle = _dayNightCycle;
        _dayNightCycle.onUpdatePhaseTime += HandleUpdatePhaseTime;                   

        CloneData(seasonWorldColorData, defaultWorldColor);
        
        // Must run before any color is applied, because it assigns colorCurves, which
        // ApplyCurvesColorStep writes into.
        InitColorCurves();

        // lastLightingTime starts at 0, so 0.5 differs by more than 0.01 and is applied here.
        SetUpdateLightTime(0.5f);
    }

    public void Clear()
    {
        // Resets to defaults, rebuilds the target, then copies it into the current value and
        // applies it, so no easing is left after a clear.
        RestoreDefaultColors(true);        
        RefreshColorData();
        ForceToTarget();
        RefreshCurrentColor();
    }

    // Refresh the colours from the scales after the scales are loaded.
    public void InitialisePostLoad()
    {
        RefreshColorsFromScales();
    }

    private float LightingTime
    {
        get
        {
            if ( useTestLighting )
            {
                return testDayLighting;
            }
            else
            {
                return dayNightCycle.LightingTime;
            }
        }
    }

    /// <summary>
    /// The phase time argument is ignored; the lighting time is read again through LightingTime.
    /// </summary>
    public void HandleUpdatePhaseTime( float phaseTime )
    {
        SetUpdateLightTime(LightingTime);
    }

    private void SetUpdateLightTime( float lightTime )
    {
        float target = lightTime;
        // Small changes are skipped: from 0.5, a new time of 0.505 is ignored while 0.52 is
        // applied and stored.
        if ( Math.Abs(lastLightingTime - target) > 0.01f )
        {
            ApplyCurrentColor(target);
            lastLightingTime = target;
        }
    }

    private void Update()
    {
        if ( !Game.I.GameIsStarted() )
        {
            return;
        }

        // Easing runs only once the game has started, and during PLAY_TIME only with ALWAYS_UPDATE
        // set.
        if ( !ALWAYS_UPDATE && Game.I.IsPhase( Game.GamePhase.PLAY_TIME ) )
        {
            return;
        }

        if ( useTestLighting )
        {
		    SetUpdateLightTime( LightingTime );
            // Stored even when the 0.01 threshold skipped the apply, since RefreshCurrentColor
            // below re-applies it each frame.
            lastLightingTime = LightingTime;
        }

		StepWorldColors(Time.deltaTime);

        RefreshCurrentColor();
    }

    public void RefreshCurrentColor() 
    {
        ApplyCurrentColor(lastLightingTime);
    }

    private void ApplyCurrentColor( float timeOfTheDay )
    {
        if ( VERBOSE )
        {
            Debug.Log( "Applying current color for time of the day "+timeOfTheDay );
        }

        // The day data's limits clamp the time: with maxLighting 0.6, a time of 0.8 is applied as
        // 0.6.
        if ( currentDayWorldColorData.useMaxLighting )
        {
            timeOfTheDay = Mathf.Min( timeOfTheDay, currentDayWorldColorData.maxLighting );
        }

        if ( currentDayWorldColorData.useMinLighting )
        {
            timeOfTheDay = Mathf.Max( timeOfTheDay, currentDayWorldColorData.minLighting );
        }


        if ( Game.Ready )
        {
            var allbuildings = Game.I.buildingsHandler.AllBuildings();
            // A fresh array on each call; unused slots keep x at 2000 with y and strength at zero.
            lightPositions = new Vector4 [ MAX_LIGHT_POINTS];

            for( int i = 0; i < MAX_LIGHT_POINTS; i ++ )
            {
                lightPositions[i].x = 2000;
            }

            int j = 0;
            for( int i = 0; i < allbuildings.Count; i ++ )
            {
                // Stops after MAX_LIGHT_POINTS lit buildings; later buildings in the list get no
                // light.
                if ( j == MAX_LIGHT_POINTS )
                {
                    break;
                }
                var building = allbuildings[i];
                // Dwellings count only once creatures have entered, other buildings only once
                // activated, and either needs a positive lightStrength.
                if ( building.definition.IsDwelling() && building.HasCreaturesEntered || 
                     ( !building.definition.IsDwelling() && building.Activated )  )
                {
                    if ( building.definition.lightStrength > 0 )
                    {
                        Vector3 pos = building.transform.position;
                        lightPositions[j].x = pos.x;
                        lightPositions[j].y = pos.y;
                        lightPositions[j].z = building.definition.lightStrength;
                        j ++;

                    }
                }
            }
        }
         

        float discretized = MathController.DiscretizeValue( timeOfTheDay + DAYTIME_SHIFT, nDiscretizationsForLight );

        Shader.SetGlobalFloat("_DaytimeSwap", discretized);
        Shader.SetGlobalVectorArray("_LightPositions", lightPositions );

        Vector2 sunDirection = Vector2.up;
        float time = TEST_SHADOW_TIME;
        sunDirection = sunDirection.Rotate(time*360);

        // A negative y is flattened to 0, so a sun rotated below the horizon points sideways.
        if ( sunDirection.y < 0 )
        {
            sunDirection.y = 0;
        }

        Shader.SetGlobalVector("_SunDirection", (Vector4)sunDirection);
        Shader.SetGlobalColor("_ShadeColor", ColorHelper.Dell);
        
        // Every lighting update also pushes worldColorCurrent into the camera curves.
        ApplyCurvesColorStep();
    }

	private float GetLerpValueForTimeOfTheDay( float timeOfTheDay )
	{
		// Example: a time of 0.95 with LIGHT_SHIFT 0.1 clamps to 1 before the curve is evaluated;
		// the result is then discretized into LIGHT_COLOR_DISCRETIZATION_PHASES steps.
		var reduction = Mathf.Clamp01( timeOfTheDay + LIGHT_SHIFT );
		var lerpValue = daylightColorCurve.Evaluate( reduction );

		return MathController.DiscretizeValue( lerpValue, LIGHT_COLOR_DISCRETIZATION_PHASES );
	}

    public void RestoreDefaultColors( bool instant = false ) 
    {
        if ( VERBOSE )
        {
            Debug.Log( "[DayColor] Restore Default Colors" );
        }

        // Resets the day data and scale totals to defaults, then recomputes the scales, which
        // rebuilds the totals from the current scale values.
        RestoreDefaultWorldColorData();
        CloneData(totalScalesWorldColorData, defaultWorldColor);

        RefreshColorsFromScales();

        if (instant)
        {            
            currentLerpValue = 0;
            // With instant set, the shown colors snap to the target; otherwise Update eases toward
            // it.
            ForceToTarget();
        }
    }

    public System.Collections.IEnumerator RestoreDefaultColorsCO()
    {
        // Completes in a single step; nothing is awaited.
        RestoreDefaultColors(false);
        yield break;
    }

    void OnApplicationQuit()
    {
        // Resets the target colors at quit without snapping the current ones.
        RestoreDefaultColors(false);
    }

    void InitColorCurves()
    {
		colorCurves = Game.I.MainCamera.GetComponent<ColorCorrectionCurves>();

        // Any scale value change rebuilds the scale colors and re-applies them.
        Game.I.scalesHandler.valueChangeHandler += HandleScaleValueChange;
        
        RestoreDefaultColors();
        RefreshColorData();
        ForceToTarget();
    }

    public void SetDayWorldColorData(WorldColorData worldColorData)
    {
        if ( VERBOSE )
        {
            Debug.Log( "[DayColor] Set Day World Color Data" );
        }

        // Curves are checked only when they will be copied. With useCurves off, only hue,
        // saturation and the lighting limits replace the day data, and its curves stay as they
        // were. Data whose curves do not each have exactly three keys is rejected with an error,
        // and nothing changes.
        if (worldColorData.useCurves)
        {
            if (worldColorData.bCurve.keys.Length != 3 || worldColorData.gCurve.keys.Length != 3 || worldColorData.rCurve.keys.Length != 3)
            {
                Debug.LogError("World Color Data Curves must have 3 keys");
                return;
            }
        }

        CloneData( currentDayWorldColorData, worldColorData, worldColorData.useCurves );
        RefreshColorsFromScales();
    }

    public void SetSeasonWorldColorData(WorldColorData worldColorData)
    {
        if ( VERBOSE )
        {
            Debug.Log( "[DayColor] Set Season World Color Data" );
        }

        // Same three-key rule as SetDayWorldColorData, applied to the season data.
        if (worldColorData.useCurves)
        {
            if (worldColorData.bCurve.keys.Length != 3 || worldColorData.gCurve.keys.Length != 3 || worldColorData.rCurve.keys.Length != 3)
            {
                Debug.LogError("Season Color Data Curves must have 3 keys");
                return;
            }
        }        

        CloneData(seasonWorldColorData, worldColorData, worldColorData.useCurves);
        RefreshColorsFromScales();
    }

    public void RestoreDefaultWorldColorData()
    {
        if ( VERBOSE )
        {
            Debug.Log( "[DayColor] Refresh Default World Color Data" );
        }

        // Also rebuilds the target, but does not re-apply the current colors.
        CloneData(currentDayWorldColorData, defaultWorldColor);
        RefreshColorData();
    }

    private void HandleScaleValueChange(object sender, bool animate, ScaleDefinition scale, int value)
    {
        // The arguments are ignored; every change rebuilds all scale colors.
        RefreshColorsFromScales();
    }

    public void RefreshColorsFromScales()
    {
        if ( VERBOSE )
        {
            Debug.Log( "[DayColor] Refresh colors from scales" );
        }

        // Order: merge the scale colors into the totals, blend them into the target, then re-apply
        // the current colors at the last lighting time.
        RegenerateScaleWorldColorData();
        RefreshColorData();
        RefreshCurrentColor();
    }

    void RegenerateScaleWorldColorData()
    {
        if ( VERBOSE )
        {
            Debug.Log( "[DayColor] Regenerate Scale World Color Data" );
        }

        ScalesHandler handler = Game.I.scalesHandler;

        List<WorldColorData> worldColorsFromScales = new List<WorldColorData>();
        for (int i = 0; i < handler.GameplayScales.Count; i++)
        {
            ScaleDefinition scale = handler.GameplayScales[i];
            WorldColorData worldColorData = handler.GetBalance(scale).Scale.worldColor;

            // Scales whose color data has affectsWorldColor off do not contribute.
            if (worldColorData.affectsWorldColor)
            {
                //Get colour and weight from Scale
                WorldColorData gatheredData = new WorldColorData();
                float weight = handler.GetBalance(scale).NormalizedScaleValue;
                // Squaring makes low values count little: a normalized value of 0.5 gives a weight
                // of 0.25, so the scale's color lies a quarter of the way from the default toward
                // its own color.
                weight *= weight;
                gatheredData.weight = weight;

                LerpInto( gatheredData, defaultWorldColor , worldColorData, weight);
                worldColorsFromScales.Add(gatheredData);
            }
        }

        MergeInto(totalScalesWorldColorData, worldColorsFromScales);
    }

    /// <summary>
    /// Finish merge  
    /// </summary>
    private void RefreshColorData()
    {
        if ( VERBOSE )
        {
            Debug.Log( "[DayColor] Refresh Color Data from totalScalesWorldColorData" );
        }

        // With seasonal colors disabled, the target is just the defaults, and scale, day and
        // season data are ignored.
        if (OConfig.Instance.disableSeasonalColors)
        {
            CloneData(worldColorTarget, defaultWorldColor);
        }
        else
        {            
            CloneData(worldColorTarget, totalScalesWorldColorData);

            // The two half-way blends leave the target at 25% scale totals, 25% current day and
            // 50% season for every interpolated field, curve key times included.
            LerpInto(worldColorTarget, worldColorTarget, currentDayWorldColorData, 0.5f);
            LerpInto(worldColorTarget, worldColorTarget, seasonWorldColorData, 0.5f);
        }

        //ApocalypseMode        
        if ((Game.I != null) && (Game.I.scalesHandlerGUI != null) && Game.I.scalesHandlerGUI.IsShowingBoss())
        {
            // The hue moves toward the apocalypse hue by that hue's alpha: an alpha of 0.3 moves
            // it 30% of the way.
            worldColorTarget.hue = Color.Lerp(worldColorTarget.hue, apocalypseColorData.hue, apocalypseColorData.hue.a);
        }
    }

    /// <summary>
    /// Mathf.Lerp and Color.Lerp clamp lerp to [0,1]. Curves are matched key by key through
    /// LerpCurve, so c2's curves need at least as many keys as c1's. The target may be c1 itself,
    /// because each field of c1 is read before that field is written.
    /// </summary>
    private void LerpInto(WorldColorTarget target, WorldColorTarget c1, WorldColorTarget c2, float lerp)
    {
        target.rCurve = LerpCurve(c1.rCurve, c2.rCurve, lerp);
        target.gCurve = LerpCurve(c1.gCurve, c2.gCurve, lerp);
        target.bCurve = LerpCurve(c1.bCurve, c2.bCurve, lerp);

        target.saturation = Mathf.Lerp(c1.saturation, c2.saturation, lerp);
        target.minLighting = Mathf.Lerp(c1.minLighting, c2.minLighting, lerp);
        target.maxLighting = Mathf.Lerp(c1.maxLighting, c2.maxLighting, lerp);
        target.hue = Color.Lerp(c1.hue, c2.hue, lerp);
    }

    private void MergeInto(WorldColorData target, List<WorldColorData> toMerge)
    {
        // With no contributing scale, or with weights summing to 0, the totals fall back to the
        // defaults; this also keeps WeighCurves from reading curves[0] of an empty array.
        if (toMerge.Count == 0 || toMerge.Sum(_ => _.weight) == 0)  
        {
            CloneData(target, defaultWorldColor);
            return;
        }

        // Each field is combined by WeightedSum with the same weights, in list order.
        float[] weights = toMerge.ConvertAll(wcd => wcd.weight).ToArray();

        target.rCurve = WeighCurves(toMerge.ConvertAll(wcd => wcd.rCurve).ToArray(), weights);
        target.gCurve = WeighCurves(toMerge.ConvertAll(wcd => wcd.gCurve).ToArray(), weights);
        target.bCurve = WeighCurves(toMerge.ConvertAll(wcd => wcd.bCurve).ToArray(), weights);
        target.saturation = toMerge.WeightedSum(c => c.saturation, weights);
        target.hue = WeighColors(toMerge.ConvertAll(wcd => wcd.hue).ToArray(), weights);
        target.minLighting = toMerge.WeightedSum(c => c.minLighting, weights);
        target.maxLighting = toMerge.WeightedSum(c => c.maxLighting, weights);   
    }

    private void ForceToTarget()
    {
        if ( VERBOSE )
        {
            Debug.Log( "[DayColor] Forced to target" );
        }

        // Copies the target into the current value, which ends any easing.
        CloneData(worldColorCurrent, worldColorTarget);
    }

    private void CloneData(WorldColorTarget toData, WorldColorTarget fromData, bool copyCurves = true)
    {
        // Curves are written into the existing destination curve objects through OverrideCurve, so
        // the two objects do not share curve references.
        if (copyCurves)
        {            
            toData.rCurve = OverrideCurve( fromData.rCurve, ref toData.rCurve );        
            toData.gCurve = OverrideCurve( fromData.gCurve, ref toData.gCurve );
            toData.bCurve = OverrideCurve( fromData.bCurve, ref toData.bCurve );
        }

        toData.hue = fromData.hue;
        toData.saturation = fromData.saturation;
        toData.minLighting = fromData.minLighting;
        toData.maxLighting = fromData.maxLighting;
    }

    private void StepWorldColors(float time)
	{
		const float speed = 4f;
        // At 60 frames per second, a deltaTime of about 0.0167 gives v of about 0.067, so each
        // frame closes roughly 6.7% of the remaining gap. A frame longer than 0.25 seconds gives v
        // above 1, which the clamped lerps treat as a jump to the target.
        float v = speed * time;
		LerpToTarget( v );
	}

    bool CurvesAreEqual( AnimationCurve c1, AnimationCurve c2 )
    {
        // Compares key time and value only; tangents are not checked.
        if ( c1.length != c2.length )
        {
            return false;
        }

        for( int i = 0; i < c1.length; i ++ )
        {
            if( !Mathf.Approximately( c1[i].time, c2[i].time ) || !Mathf.Approximately( c1[i].value, c2[i].value ) )
            {
                return false;
            }
        }

        return true;
    }

    bool ColorsAreEqual( Color c1, Color c2 )
    {
        return Mathf.Approximately( c1.r, c2.r ) &&
               Mathf.Approximately( c1.g, c2.g ) &&
               Mathf.Approximately( c1.b, c2.b ) &&
               Mathf.Approximately( c1.a, c2.a );
    }

    private void LerpToTarget(float v)
    {
        if ( VERBOSE )
        {
            Debug.Log( "[DayColor] Lerp to target with value "+v );
        }

        //Only lerping if curves are different
        bool lerpCurves = false;
        // Only the curves and the hue decide this, so a change in saturation or the lighting
        // limits alone does not start easing.
        if( !CurvesAreEqual( worldColorCurrent.rCurve, worldColorTarget.rCurve ) )
        {
            lerpCurves = true;
        }
        else if( !CurvesAreEqual( worldColorCurrent.gCurve, worldColorTarget.gCurve ) )
        {
            lerpCurves = true;

        }
        else if( !CurvesAreEqual( worldColorCurrent.bCurve, worldColorTarget.bCurve ) )
        {
            lerpCurves = true;
        }
        else if( !ColorsAreEqual( worldColorCurrent.hue, worldColorTarget.hue ) )
        {
            lerpCurves = true;
        }

        if ( !lerpCurves )
        {
            return;
        }


        LerpInto(worldColorCurrent, worldColorCurrent, worldColorTarget, v );
        ApplyCurvesColorStep();
    }

    private void ApplyCurvesColorStep()
    {
        if ( VERBOSE )
        {
            Debug.Log( "[DayColor] Applying Curves Color Step" );
        }

        // Keys are copied into the effect's own curves, and UpdateParameters is called once all
        // three channels are set.
        colorCurves.redChannel = OverrideCurve( worldColorCurrent.rCurve, ref colorCurves.redChannel );
        colorCurves.greenChannel = OverrideCurve( worldColorCurrent.gCurve, ref colorCurves.greenChannel );
        colorCurves.blueChannel = OverrideCurve( worldColorCurrent.bCurve, ref colorCurves.blueChannel );
        colorCurves.UpdateParameters();
    }
    

    private Color WeighColors(Color[] colors, float[] weights)
    {
        // Each channel, alpha included, is a separate weighted sum over the same weights.
        return new Color()
        {
            r = colors.WeightedSum(c => c.r, weights),
            g = colors.WeightedSum(c => c.g, weights),
            b = colors.WeightedSum(c => c.b, weights),
            a = colors.WeightedSum(c => c.a, weights)
        };
    }

    private AnimationCurve WeighCurves( AnimationCurve[] curves, float[] weights )
    {
        //We assume all the curves have the same ammount of keys
        Keyframe [] keyframes = new Keyframe [ curves[0].length ];

        for( int i = 0; i < curves[0].keys.Length; i ++ )
        {
            // Key times come from the first curve; only values and tangents are weighted.
            float time = curves[0].keys[i].time;
            float value = curves.WeightedSum(c => c.keys[i].value, weights);
            float inTangent = curves.WeightedSum(c => c.keys[i].inTangent, weights);
            float outTangent = curves.WeightedSum(c => c.keys[i].outTangent, weights);

            keyframes[i] = new Keyframe(time, value, inTangent, outTangent);
        }

        return new AnimationCurve( keyframes );
    }

    private AnimationCurve LerpCurve( AnimationCurve curve1, AnimationCurve curve2, float lerpValue )
    {
        //We assume all the curves have the same ammount of keys
        Keyframe [] keyframes = new Keyframe [ curve1.length ];

        Keyframe [] keyframes1 = curve1.keys;
        Keyframe [] keyframes2 = curve2.keys;

        for( int i = 0; i < keyframes1.Length; i ++ )
        {
            // Key times are interpolated as well as values and tangents.
            float time = Mathf.Lerp( keyframes1[i].time, keyframes2[i].time, lerpValue );
            float value = Mathf.Lerp( keyframes1[i].value, keyframes2[i].value, lerpValue );
            float inTangent = Mathf.Lerp( keyframes1[i].inTangent, keyframes2[i].inTangent, lerpValue );
            float outTangent = Mathf.Lerp( keyframes1[i].outTangent, keyframes2[i].outTangent, lerpValue );

            keyframes[i] = new Keyframe(time, value, inTangent, outTangent);
        }

        return new AnimationCurve( keyframes );
    }

    private AnimationCurve CloneCurve( AnimationCurve curve )
    {
        
        // Builds an independent copy, key by key, with the same times, values and tangents.
        Keyframe [] keyframes = new Keyframe [ curve.length ];
        Keyframe [] curveKeyframes = curve.keys;
        for( int i = 0; i < keyframes.Length; i ++ )
        {
            float time = curveKeyframes[i].time;
            float value = curveKeyframes[i].value;
            float inTangent = curveKeyframes[i].inTangent;
            float outTangent = curveKeyframes[i].outTangent;

            keyframes[i] = new Keyframe(time, value, inTangent, outTangent);
        }

        return new AnimationCurve( keyframes );
    }

    private AnimationCurve OverrideCurve(AnimationCurve fromCurve, ref AnimationCurve toCurve )
    {        
        bool clearing = false;

        // When the key counts differ, the destination is emptied and one key is added per source
        // key; otherwise its existing keys are moved in place.
        if( toCurve.length != fromCurve.length )
        {
            toCurve.keys = new Keyframe [ 0 ];
            clearing = true;
        }

        for( int i = 0; i < fromCurve.length; i ++ )
        {
            float time = fromCurve[i].time;
            float value = fromCurve[i].value;
            float inTangent = fromCurve[i].inTangent;
            float outTangent = fromCurve[i].outTangent;

            if ( clearing )
            {
                toCurve.AddKey( time, value );
            }

            // AddKey sets only time and value, so MoveKey then writes the full keyframe with its
            // tangents.
            toCurve.MoveKey( i, new Keyframe( time, value, inTangent, outTangent ) );
        }

        return toCurve;
    }
    
}
