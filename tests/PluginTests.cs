/*
 * Checks what the plug-in does when it loads and through its panel. It reads the fixture's load
 * output and the config file, and plays keys, drags, clicks and typed text for single frames.
 * Every panel change is expected both in the static multiplier and in the saved "采矿倍率
 * MiningMultiplier" line.
 */
using DSPMinerMultiplier;
using Xunit;

/// <summary>Jobs 1 and 4 to 8: loading, the hotkey panel and the config entry.</summary>
[Collection("game")]
public class PluginTests
{
    private readonly GameFixture _game;

    public PluginTests(GameFixture game)
    {
        _game = game;
    }

    [Fact]
    public void LoadClampsTheSavedMultiplierReadsTheHotkeyAndWritesAllKeys()
    {
        // 1000x with 256.00x power shows the saved multiplier was clamped at load and the power
        // factor worked out from it.
        Assert.Contains("采矿 1000x，耗电 256.00x。按 RightControl+F5 打开倍率面板。Nebula 联机同步已启用。", _game.LoadOutput);
        string file = File.ReadAllText(_game.ConfigPath);
        Assert.Contains("修饰键 ModifierKey = RightControl", file);
        Assert.Contains("## 与修饰键组合打开/关闭倍率面板\n切换键 ToggleKey = F5", file);
        Assert.Contains("采矿倍率 MiningMultiplier = ", file);
    }

    [Fact]
    public void HotkeyFromTheConfigOpensAndClosesThePanelAndRefreshesTheField()
    {
        _game.OpenPanel();
        // OpenPanel has already opened the panel, so the configured hotkey closes it. LeftAlt+F1
        // is not the hotkey, so the panel stays closed.
        Assert.DoesNotContain(GameFixture.Title, _game.Run("keys RightControl F5"));
        Assert.DoesNotContain(GameFixture.Title, _game.Run("keys LeftAlt F1"));
        _game.Run("config 42");
        string opened = _game.Run("keys RightControl F5");
        // 1 + 41 × 255 / 999 ≈ 11.47. The field showing 42 proves it was refreshed when the panel
        // reopened.
        Assert.Contains("当前采矿倍率：42x    耗电：11.47x", opened);
        Assert.Contains("<field: 42>", opened);
    }

    [Fact]
    public void SliderSetsAndSavesTheMultiplier()
    {
        _game.OpenPanel();
        _game.Run("drag 250");
        Assert.Equal(250f, MinerMultiplierPlugin.MiningMultiplier);
        // 1 + 249 × 255 / 999 ≈ 64.56.
        Assert.Equal(1f + 249f * 255f / 999f, MinerMultiplierPlugin.PowerMultiplier);
        Assert.Equal("采矿倍率 MiningMultiplier = 250", _game.SavedMultiplierLine());
    }

    [Fact]
    public void PresetButtonSetsAndSavesTheMultiplier()
    {
        _game.OpenPanel();
        _game.Run("click 500x");
        Assert.Equal(500f, MinerMultiplierPlugin.MiningMultiplier);
        Assert.Equal("采矿倍率 MiningMultiplier = 500", _game.SavedMultiplierLine());
    }

    [Fact]
    public void TypedValueIsClampedAndTextThatIsNoNumberIsIgnored()
    {
        _game.OpenPanel();
        // Typed text takes effect only on the 应用 click. 5000 clamps to 1000, 0 clamps to 1, and
        // "abc" leaves the value unchanged.
        _game.Run("type 5000");
        _game.Run("click 应用");
        Assert.Equal(1000f, MinerMultiplierPlugin.MiningMultiplier);
        Assert.Equal("采矿倍率 MiningMultiplier = 1000", _game.SavedMultiplierLine());
        _game.Run("type 0");
        _game.Run("click 应用");
        Assert.Equal(1f, MinerMultiplierPlugin.MiningMultiplier);
        _game.Run("type abc");
        _game.Run("click 应用");
        Assert.Equal(1f, MinerMultiplierPlugin.MiningMultiplier);
    }

    [Fact]
    public void ConfigManagerChangeIsAppliedAtOnce()
    {
        _game.Run("config 77");
        Assert.Equal(77f, MinerMultiplierPlugin.MiningMultiplier);
        Assert.Equal("采矿倍率 MiningMultiplier = 77", _game.SavedMultiplierLine());
    }
}
