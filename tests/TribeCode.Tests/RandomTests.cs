/*
 * Two CRandom instances seeded alike must draw identical values; the test also checks the range
 * Int keeps and how many draws CallCount counts.
 */
using Xunit;

[Collection("Engine")]
public class RandomTests
{
    [Fact]
    public void ControlledDraws_RepeatForTheSameSeedAndCountCalls()
    {
        var first = new CRandom();
        var second = new CRandom();
        first.Initialize(1234);
        second.Initialize(1234);

        for (int i = 0; i < 50; i++)
        {
            int value = first.Int(3, 7, true);
            Assert.Equal(value, second.Int(3, 7, true));
            Assert.InRange(value, 3, 6);
        }
        Assert.Equal(first.Float(true), second.Float(true));
        // Fifty Int draws plus the one Float draw make 51.
        Assert.Equal(51, first.CallCount);
        Assert.Equal(1234, first.Seed);
    }
}
