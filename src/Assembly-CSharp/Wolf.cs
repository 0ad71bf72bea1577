/*
 * Moves the wolf straight toward its target creature at 3 units per second, scaled by frame time,
 * while a target is set.
 */
using UnityEngine;

public class Wolf : MonoBehaviour
{
    private Creature targetPipo;

    public void SetTarget(Creature pipo)
    {
        targetPipo = pipo;
    }

    private void Update()
    {
        if (targetPipo != null)
        {
            base.transform.position += (targetPipo.transform.position - base.transform.position).normalized * 3f * Time.deltaTime;
        }
    }
}
