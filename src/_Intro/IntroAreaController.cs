using UnityEngine;

public class IntroAreaController : MonoBehaviour
{
}
