using UnityEngine;

public class IntroBonusPropController : MonoBehaviour
{
}
