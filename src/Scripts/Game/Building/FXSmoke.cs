using UnityEngine;

public class FXSmoke : MonoBehaviour
{
}
