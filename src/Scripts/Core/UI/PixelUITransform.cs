using UnityEngine;

public class PixelUITransform : MonoBehaviour
{
}
