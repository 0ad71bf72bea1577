using UnityEngine;

public class WorldReposition : MonoSingleton<WorldReposition>
{
}
