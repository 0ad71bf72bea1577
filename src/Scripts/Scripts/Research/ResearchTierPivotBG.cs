/*
 * Holds an Inspector reference to a tier background's back image.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResearchTierPivotBG : MonoBehaviour {
    public Image backImageUI;
}
