/*
 * Destroys its own GameObject on Awake, so the option flags are never read here.
 */
using UnityEngine;

public class UIDebug : MonoBehaviour
{
    TextUI textUI;

    [Header("Options")]
    public bool showDay;
    public bool showScore;
    public bool showPassTurnTime;
    public bool showScaleThreats;
    public bool showScaleChances;

    void Awake()
    {
        Destroy(gameObject);
    }
}
