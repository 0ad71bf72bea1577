using UnityEngine;

public class Grid : MonoSingleton<Grid>
{
}
