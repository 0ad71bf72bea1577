using System.Collections;
using UnityEngine;

/// <summary>
/// The volcano out of the map: its state (quiet, smoking, erupting) drives its animator and its effects;
/// it can shake, and scale changes can pop out of its crater (popPivotTransform).
/// </summary>
public class VolcanoController : MonoBehaviour
{
    public enum State
    {
        Dormant,
        Smoking,
        Erupting
    }

    public Transform popPivotTransform;
    public Animator animator;
    public GameObject smokeGo;
    public GameObject eruptionGo;

    public float shakePeriod = 0.6f;
    public float shakeMagnitude = 0.03f;

    public State CurrentState { get; private set; }

    private Coroutine shaking;

    public void SetState(State state)
    {
        CurrentState = state;
        if (animator != null) animator.SetInteger("State", (int)state);
        if (smokeGo != null) smokeGo.SetActive(state != State.Dormant);
        if (eruptionGo != null) eruptionGo.SetActive(state == State.Erupting);
    }

    public void Shake()
    {
        if (shaking != null) return;
        shaking = StartCoroutine(ShakeCO());
    }

    private IEnumerator ShakeCO()
    {
        Vector3 start = transform.localPosition;
        for (float t = 0f; t < shakePeriod; t += Time.deltaTime)
        {
            float m = shakeMagnitude * (1f - t / shakePeriod);
            transform.localPosition = start + new Vector3(CRandom.I.FloatCosmetic(-m, m), CRandom.I.FloatCosmetic(-m, m), 0f);
            yield return null;
        }
        transform.localPosition = start;
        shaking = null;
    }
}
