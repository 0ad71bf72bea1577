/*
 * Exposes an info container and starts its object hidden when it wakes.
 */
using UnityEngine;

public class UIExtraDetails : MonoBehaviour
{
    [SerializeField]
    public InfoContainerUI Info;

    void Awake()
    {
        gameObject.SetActiveFast(false);
    }
}
