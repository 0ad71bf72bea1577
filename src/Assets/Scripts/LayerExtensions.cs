public static class LayerExtensions
{
}
