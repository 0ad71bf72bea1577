/*
 * Test scene helper that spawns a batch of creatures at random offsets and attaches the
 * definition's sprite-swap animator to each. Keypad keys then switch all of them between idle and
 * walking while stopping or starting their wandering.
 */
#region

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#endregion

public class TestCreatureAnimations : MonoBehaviour {
    public GameObject creaturePrefabGo;

    public CreatureDefinition definition;

    public int nCreatures = 10;
    public int span       = 10;

    /// <summary>
    /// Animators only exist after spawning, so idle is set afterwards; the source prefab is then
    /// hidden.
    /// </summary>
    private void Awake() {
        SpawnCreatures();
        SetAnim(AnimChoice.Idle);
        creaturePrefabGo.SetActive(false);
    }

    private void SpawnCreatures() {
        for (var i = 0; i < nCreatures; i++) {
            var lGo = Instantiate(creaturePrefabGo);


            lGo.SetActive(true);
            lGo.transform.parent = transform;
            // Integer Random.Range excludes its maximum, so each axis offset is -5..4 steps of
            // span/64; with span 10 that is -0.78 to 0.625.
            lGo.transform.localPosition =
                new Vector3(
                    1/64f *
                    UnityEngine.Random.Range(-5, 5) * span,
                    1/64f *
                    UnityEngine.Random.Range(-5, 5) * span);
            lGo.name = definition.name;

            var renderer = lGo.GetComponent<SpriteRenderer>();

            // A definition without an animator ends the whole loop, leaving this creature without
            // an animator and the remaining ones unspawned.
            if (definition.ssAnimatorGo == null) {
                Debug.Log($"{definition} has no animator!");
                return;
            }
            var ssAnimator = Instantiate(definition.ssAnimatorGo);
            ssAnimator.transform.parent        = lGo.transform;
            ssAnimator.transform.localPosition = Vector3.zero;
            var s2 = ssAnimator.GetComponent<SpriteSwapAnimator>();
            // The animator swaps sprites on the creature's own renderer.
            s2.renderer = renderer;
            animators.Add(s2);
        }
    }

    private List<SpriteSwapAnimator> animators = new List<SpriteSwapAnimator>();
    
    #region SET
    void SetAnim(AnimChoice ac) {
        if (animators != null) {
            foreach (var animator in animators) {
                if (animator == null) continue;
                // Idle is played before the requested clip, so the requested one is the clip left
                // playing.
                animator.Play(AnimChoice.Idle.ToString());
                animator.Play(ac.ToString());
            }
        }
    }
    #endregion

    void Update() {
        if (Input.GetKeyDown(KeyCode.Keypad0)) {
            SetAnim(AnimChoice.Idle);
            foreach (var animator in animators) {
                // Each animator needs a ConstrainedWander on its own object or on an ancestor.
                animator.GetComponentInParent<ConstrainedWander>().StopIt();
            }
        }

        if (Input.GetKeyDown(KeyCode.Keypad1)) {
            StartCoroutine(AnimWalkCO());
            foreach (var animator in animators) {
                animator.GetComponentInParent<ConstrainedWander>().StartIt();
            }
        }
    }

    private IEnumerator AnimWalkCO() {
        var ac = AnimChoice.Walk;
        foreach (var ssa in animators) {
            if (ssa == null) continue;
            // Waits 0.01 s before each creature, so the walk starts staggered rather than all at
            // once.
            yield return new WaitForSeconds(0.01f);
            ssa.Play(AnimChoice.Idle.ToString());
            ssa.Play(ac.ToString());
        }
    }
}
