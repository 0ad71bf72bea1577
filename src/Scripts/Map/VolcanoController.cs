using UnityEngine;

public class VolcanoController : MonoBehaviour
{
}
