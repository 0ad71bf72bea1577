using UnityEngine;

public class FadeOutParticles : MonoBehaviour
{
}
