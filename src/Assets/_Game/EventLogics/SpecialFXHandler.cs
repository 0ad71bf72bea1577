using UnityEngine;

public class SpecialFXHandler : MonoBehaviour
{
}
