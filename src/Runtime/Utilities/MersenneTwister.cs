namespace PCG
{
	public class MersenneTwister
	{
	}
}
