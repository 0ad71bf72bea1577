using UnityEngine;

public class WalkableGrid : MonoBehaviour
{
}
