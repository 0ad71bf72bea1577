using UnityEngine;

public class ScaleSparkleParticles : MonoBehaviour
{
}
