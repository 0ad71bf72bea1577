public static class LayerMasks
{
}
