using UnityEngine;

public class ColorizedTile : MonoBehaviour
{
}
