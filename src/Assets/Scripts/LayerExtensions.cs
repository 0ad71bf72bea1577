/// <summary> Helpers on layers, brought in by `using static` (no member is read yet). </summary>
public static class LayerExtensions
{
}
