using UnityEngine;

public class SpecialScene : MonoBehaviour
{
}
