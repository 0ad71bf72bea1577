/// <summary> The layer masks of the scene, brought in by `using static` (no member is read yet). </summary>
public static class LayerMasks
{
}
