using UnityEngine;

public class ScalePropsHandler : MonoSingleton<ScalePropsHandler>
{
}
