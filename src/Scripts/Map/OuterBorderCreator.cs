using UnityEngine;

public class OuterBorderCreator : MonoBehaviour
{
}
