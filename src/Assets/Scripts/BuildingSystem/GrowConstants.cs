public static class GrowConstants
{
}
