using UnityEngine;

public class SkyScreen : MonoSingleton<SkyScreen>
{
}
