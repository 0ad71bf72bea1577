/*
 * Drives a moving lane effect that carries creatures parented to it. UpdateParameters must run
 * first: it tunes the attached Move, spawns the over particles (and crash particles when
 * crashing), tints the back sprite and particle gradients, and hands eventLogic to the hit
 * handler. Initialise then points the move away from the incoming side and mirrors offsets and
 * scales onto that side; it reads overParticlesTr, so calling it before UpdateParameters fails.
 * While crashing, Update waits half an elastic period, then stops the lane and swaps in crash
 * particles. On destruction, child creatures go back under the world transform.
 */
using System;
using UnityEngine;

public class FXTerrainLane : ParameterizedFX
{
    public OnHitTerrainExecution onHitTerrainExecution;
    public Action<Creature> onCreatureHit;

    public Transform tail;
    public Transform head;
    public Transform headSoft;
    public Transform overParticlesTr;
    public Transform crashParticlesTr;
    public SpriteRenderer backColor;

    /// <summary>
    /// Cleared once the crash fires, so Update swaps the visuals a single time.
    /// </summary>
    public bool crashing;
    public float crashPeriod;

    /// <summary>
    /// Seconds accumulated toward crashPeriod; advances only while a crash is pending.
    /// </summary>
    float t;

    public override void UpdateParameters(GameObject parametersGo)
    {
        FXTerrainLaneParams pars = parametersGo.GetComponent<FXTerrainLaneParams>();
        Move move = GetComponent<Move>();
        move.elastic = pars.elastic;
        move.elasticReach = pars.elasticReach;
        // The cast truncates: speed 10 with multiplier 1.25 gives 12, not 12.5.
        move.pixelsSpeed = (int)(move.pixelsSpeed * pars.speedMultiplier);
        // The elastic period is scaled by the same factor, e.g. 2 × 1.5 = 3.
        move.elasticPeriod *= pars.speedMultiplier;
        GameObject overParticles = Instantiate(pars.overParticlesPrefab);
        overParticlesTr = overParticles.transform;
        overParticlesTr.AssignParent(transform);
        overParticlesTr.transform.localPosition = new Vector3(0, 0, -0.7f);
        // Read after the period was scaled above, so a period of 3 makes the crash fire 1.5 s
        // after Update starts counting.
        crashPeriod = GetComponent<Move>().elasticPeriod / 2;
        crashing = pars.crashing;
        // Crash particles exist only when crashing is set and a prefab is given; Update checks
        // crashParticlesTr for the same reason.
        if (crashing && pars.crashingParticlesPrefab != null)
        {
            GameObject crashParticles = Instantiate(pars.crashingParticlesPrefab);
            crashParticlesTr = crashParticles.transform;
            crashParticlesTr.AssignParent(transform);
            // Kept hidden until Update reaches crashPeriod.
            crashParticlesTr.SetActive(false);
        }
        backColor.color = pars.backColor;
        onHitTerrainExecution.eventLogic = eventLogic;
        FXBasicParticles.ApplyGradient(overParticlesTr.GetComponentInChildren<ParticleSystem>(), pars.gradient);
        FXBasicParticles.ApplyGradient(tail.GetComponentInChildren<ParticleSystem>(), pars.gradient);
        FXBasicParticles.ApplyGradient(head.GetComponentInChildren<ParticleSystem>(), pars.gradient);
        FXBasicParticles.ApplyGradient(headSoft.GetComponentInChildren<ParticleSystem>(), pars.gradient);
        // A back colour with alpha of 0.1 or less hides the tail and both heads; otherwise
        // useSoftHead selects exactly one of the two heads.
        tail.SetActive(pars.backColor.a > 0.1f);
        head.SetActive(pars.backColor.a > 0.1f && !pars.useSoftHead);
        headSoft.SetActive(pars.backColor.a > 0.1f && pars.useSoftHead);
    }

    public void Initialise(Direction incomingDirection)
    {
        // W and N keep the prefab offsets (sign 1); E and S mirror them (sign -1) along the lane's
        // axis, y for N/S and x for E/W.
        int sign = incomingDirection == Direction.W || incomingDirection == Direction.N ? 1 : -1;
        bool isVertical = incomingDirection == Direction.N || incomingDirection == Direction.S;
        // The lane travels away from the side it entered from, hence the negated direction vector.
        GetComponent<Move>().direction = (Vector3)(-DirectionHelper.DirToV2(incomingDirection));

        Transform backColorTr = backColor.transform;
        Vector3 backPos = backColorTr.localPosition;
        if (isVertical)
        {
            backPos.y *= sign;
        }
        else
        {
            backPos.x *= sign;
        }
        backColorTr.localPosition = backPos;
        backColor.enabled = true;

        // Tail and head are mirrored in both position and scale, so their sprites flip as well as
        // move.
        Vector3 tailPos = tail.localPosition;
        if (isVertical)
        {
            tailPos.y *= sign;
        }
        else
        {
            tailPos.x *= sign;
        }
        tail.localPosition = tailPos;
        Vector3 tailScale = tail.localScale;
        if (isVertical)
        {
            tailScale.y *= sign;
        }
        else
        {
            tailScale.x *= sign;
        }
        tail.localScale = tailScale;

        Vector3 headPos = head.localPosition;
        if (isVertical)
        {
            headPos.y *= sign;
        }
        else
        {
            headPos.x *= sign;
        }
        head.localPosition = headPos;
        Vector3 headPosSoft = headSoft.localPosition;
        if (isVertical)
        {
            headPosSoft.y *= sign;
        }
        else
        {
            headPosSoft.x *= sign;
        }
        headSoft.localPosition = headPosSoft;
        Vector3 headScale = head.localScale;
        if (isVertical)
        {
            headScale.y *= sign;
        }
        else
        {
            headScale.x *= sign;
        }
        head.localScale = headScale;
        Vector3 headScaleSoft = headSoft.localScale;
        if (isVertical)
        {
            headScaleSoft.y *= sign;
        }
        else
        {
            headScaleSoft.x *= sign;
        }
        headSoft.localScale = headScaleSoft;

        Vector3 partPos = overParticlesTr.localPosition;
        if (isVertical)
        {
            partPos.y *= sign;
        }
        else
        {
            partPos.x *= sign;
        }
        overParticlesTr.localPosition = partPos;
        // Both the inner particle system and the over-particles root are flipped on the same axis.
        Component particlesChild = overParticlesTr.GetComponentInChildren<ParticleSystem>();
        Vector3 particlesChildScale = particlesChild.transform.localScale;
        if (isVertical)
        {
            particlesChildScale.y *= sign;
        }
        else
        {
            particlesChildScale.x *= sign;
        }
        particlesChild.transform.localScale = particlesChildScale;
        Vector3 particlesScale = overParticlesTr.localScale;
        if (isVertical)
        {
            particlesScale.y *= sign;
        }
        else
        {
            particlesScale.x *= sign;
        }
        overParticlesTr.transform.localScale = particlesScale;
        // Vertical lanes additionally turn the over particles 90° about z.
        if (isVertical)
        {
            overParticlesTr.transform.Rotate(new Vector3(0, 0, 90));
        }
    }

    void Update()
    {
        // The timer runs only when a crash was requested and its particles were spawned.
        if (crashing && crashParticlesTr != null)
        {
            t += Time.deltaTime;
            if (t > crashPeriod)
            {
                // Cleared first so this block runs once; destroying Move stops the lane's
                // movement.
                crashing = false;
                Destroy(GetComponent<Move>());
                crashParticlesTr.SetActive(true);
                overParticlesTr.SetActive(false);
                backColor.SetActive(false);
                tail.SetActive(false);
                head.SetActive(false);
            }
        }
    }

    public void AddCreature(Creature creature)
    {
        // Parented so the creature travels with the lane.
        creature.transform.AssignParent(transform);
    }

    public void OnDestroy()
    {
        // Every creature still under the lane is moved back under the world transform and has its
        // position depth-corrected by the grid.
        foreach (Creature creature in GetComponentsInChildren<Creature>())
        {
            Transform trans;
            trans = creature.transform;
            trans.AssignParent(Game.I.WorldTransform);
            trans.position = Game.I.grid.FixPosDepthOnGrid(trans.position);
        }
    }


}
