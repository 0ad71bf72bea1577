using UnityEngine;

public class SideMistsController : MonoBehaviour
{
}
