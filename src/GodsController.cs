using UnityEngine;

// The gods' object in the scene, held by Game.
public class GodsController : MonoBehaviour
{
}
