/*
 * Holds the attack and defence anchor points for one scale pose.
 */
using UnityEngine;

public class BigScaleStateUI : MonoBehaviour
{
	public Transform attackPivotTr;
	public Transform defensePivotTr;
}
