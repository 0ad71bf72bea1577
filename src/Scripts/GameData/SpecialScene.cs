using UnityEngine;

/// <summary> Marks the place of the special scene that cutscenes take the camera to (its transform is the target). </summary>
public class SpecialScene : MonoBehaviour
{
}
