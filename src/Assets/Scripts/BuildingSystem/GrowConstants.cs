/// <summary> Constants of plant growth, brought in by `using static` (no member is read yet). </summary>
public static class GrowConstants
{
}
