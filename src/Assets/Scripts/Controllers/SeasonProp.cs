using UnityEngine;

public class SeasonProp : MonoBehaviour
{
}
