/*
 * Deactivates the object on Awake unless the secret version flag is set.
 */
using UnityEngine;

public class ShowOnSecret : MonoBehaviour
{
    public void Awake()
    {
        if (VersionChecker.SECRET_VERSION == false)
        {
            gameObject.SetActive(false);
        }
    }
}
