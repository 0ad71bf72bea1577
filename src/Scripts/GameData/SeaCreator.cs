using UnityEngine;

public class SeaCreator : MonoSingleton<SeaCreator>
{
}
