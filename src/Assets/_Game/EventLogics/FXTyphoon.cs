/*
 * Mirrors the particle system by multiplying its local x position and y rotation by toDirection;
 * with -1, an x of 3 and a yaw of 30° become -3 and -30°.
 */
using UnityEngine;

public class FXTyphoon : FXBasicParticles
{
    public override void UpdateParameters(GameObject parametersGo)
    {
        FXTyphoonParams pars = parametersGo.GetComponent<FXTyphoonParams>();
        ps.transform.localPosition = new Vector3(pars.toDirection * ps.transform.localPosition.x, ps.transform.localPosition.y, ps.transform.localPosition.z);
        ps.transform.localEulerAngles = new Vector3(ps.transform.localEulerAngles.x, pars.toDirection * ps.transform.localEulerAngles.y, ps.transform.localEulerAngles.z);
    }
}
