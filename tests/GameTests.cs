/*
 * Drives the plug-in through the shared GameFixture's commands and direct calls on patched game
 * types, then checks the mining rate, power draw and readouts it produces. RuleTests checks the
 * text-scaling helpers and the multiplier formula without the game. Both classes sit in the "game"
 * collection, so xUnit never runs them in parallel against the same static multiplier. Each test
 * sets the multiplier it needs first, because values carry over from test to test.
 */
using DSPMinerMultiplier;
using Xunit;

/// <summary>Jobs 2, 3 and 9 to 14: the patched miner and readouts, and the rules they rest on.</summary>
[Collection("game")]
public class GameTests
{
    private readonly GameFixture _game;

    public GameTests(GameFixture game)
    {
        _game = game;
    }

    [Fact]
    public void MinerMinesAtMTimesItsSpeedAndDrawsPTimesItsPower()
    {
        // At multiplier 10 the power factor is 1 + 9 × 255 / 999 ≈ 3.2973, and that is the energy
        // the miner's slot must show.
        _game.Run("config 10");
        string mined = _game.Run("mine 2");
        Assert.StartsWith("mined at 20,", mined);
        Assert.Contains("required energy 3.2973", mined);
        _game.Run("config 1");
        Assert.StartsWith("mined at 2,", _game.Run("mine 2"));
    }

    [Fact]
    public void PowerPatchLeavesAnOutOfRangePcIdAlone()
    {
        // pcId 0 and 2 both lie outside what the patch writes in a two-slot pool. It must neither
        // throw nor touch either slot.
        var pool = new PowerConsumerComponent[2];
        foreach (int pcId in new[] { 0, 2 })
            MinerPatches.SetPCState_Postfix(new MinerComponent { pcId = pcId, speed = 10000, speedDamper = 1 }, pool);
        Assert.All(pool, pc => Assert.Equal(0, pc.requiredEnergy));
    }

    [Theory]
    [InlineData("miner window: 30/min")]
    [InlineData("building gizmo: Ore 30 /min, Stone 15/min")]
    [InlineData("miner item, property 19: 30/min")]
    [InlineData("non-miner item, property 19: 3/min")]
    [InlineData("miner item, property 18: 3/min")]
    [InlineData("vein collector panel: 30/min")]
    [InlineData("control panel vein collector: 30/min")]
    [InlineData("resource amount entry: 30 /min")]
    [InlineData("advanced miner entry power: 9.9 kW")]
    public void ReadoutsShowScaledNumbers(string line)
    {
        // At multiplier 10, value 3 becomes 30 on the scaled readouts, while property 18 and the
        // non-miner item stay at 3. The power readout is 3 × 3.2973 ≈ 9.89, shown as 9.9 kW.
        _game.Run("config 10");
        Assert.Contains(line, _game.Run("show 3"));
    }

    [Fact]
    public void ReadoutDrawnTwiceIsScaledOnce()
    {
        _game.Run("config 10");
        // Drawing twice must still give 30, not 300, so the scaling may not compound.
        var window = new UIMinerWindow { value = 3 };
        window._OnUpdate();
        window._OnUpdate();
        Assert.Equal("30/min", window.speedText.text);
    }
}

/// <summary>The scaling rules, which need no stand-in.</summary>
[Collection("game")]
public class RuleTests
{
    [Fact]
    public void ScaleLeadingNumber()
    {
        // Null means "leave the text alone": multiplier 1, empty text, or text that does not start
        // with a number. "2.55" × 98 = 249.9, which shows as 250.
        Assert.Null(DisplayPatches.ScaleLeadingNumber("2.5/秒", 1f));
        Assert.Null(DisplayPatches.ScaleLeadingNumber("", 3f));
        Assert.Null(DisplayPatches.ScaleLeadingNumber("速度 2.5", 3f));
        Assert.Equal("7.5 个/秒", DisplayPatches.ScaleLeadingNumber("2.5 个/秒", 3f));
        Assert.Equal("250/秒", DisplayPatches.ScaleLeadingNumber("2.55/秒", 98f));
    }

    [Fact]
    public void ScalePerMinNumber()
    {
        // Every number directly before "/min" is scaled, with or without a space, while "3 个" is
        // left as it is. 1.234 × 2 = 2.468, which shows as 2.47.
        Assert.Null(DisplayPatches.ScalePerMinNumber("30 /min", 1f));
        Assert.Null(DisplayPatches.ScalePerMinNumber(null, 3f));
        Assert.Equal("产量 2.47 /min，3 个", DisplayPatches.ScalePerMinNumber("产量 1.234 /min，3 个", 2f));
        Assert.Equal("a 123.4/min b 300 /min", DisplayPatches.ScalePerMinNumber("a 12.34/min b 30 /min", 10f));
    }

    [Fact]
    public void ApplyMiningMultiplierClampsAndRaisesPowerLinearly()
    {
        float loaded = MinerMultiplierPlugin.MiningMultiplier;
        try
        {
            // 5000 clamps to 1000 and 0 clamps to 1. The power factor is 1 + (M − 1) × 255 / 999,
            // so 1000 gives 256 and 100 gives about 26.27.
            MinerMultiplierPlugin.ApplyMiningMultiplier(5000f);
            Assert.Equal((1000f, 256f), (MinerMultiplierPlugin.MiningMultiplier, MinerMultiplierPlugin.PowerMultiplier));
            MinerMultiplierPlugin.ApplyMiningMultiplier(0f);
            Assert.Equal((1f, 1f), (MinerMultiplierPlugin.MiningMultiplier, MinerMultiplierPlugin.PowerMultiplier));
            MinerMultiplierPlugin.ApplyMiningMultiplier(100f);
            Assert.Equal(1f + 99f * 255f / 999f, MinerMultiplierPlugin.PowerMultiplier);
        }
        finally
        {
            // The plug-in's entry is not written here, so the multiplier goes back to match it.
            MinerMultiplierPlugin.ApplyMiningMultiplier(loaded);
        }
    }
}
