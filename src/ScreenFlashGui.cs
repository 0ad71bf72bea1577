using UnityEngine;

public class ScreenFlashGui : MonoBehaviour
{
}
