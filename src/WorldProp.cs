using UnityEngine;

public class WorldProp : MonoBehaviour
{
}
