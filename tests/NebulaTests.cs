/*
 * Checks the host's multiplier reaching clients: the host sends it when the game starts, when a
 * player joins and when it changes. A client applies a received value without saving or resending
 * it, and after leaving it is back at its saved value. With NebulaSync.Available off, hosting,
 * joining and changing the value send nothing.
 */
using DSPMinerMultiplier;
using Xunit;

/// <summary>Job 15: the host's multiplier carried to clients.</summary>
[Collection("game")]
public class NebulaTests
{
    private const string Sent = "[Nebula] sent MinerMultiplierPacket";
    private readonly GameFixture _game;

    public NebulaTests(GameFixture game)
    {
        _game = game;
    }

    [Fact]
    public void HostSendsAndClientAppliesWithoutSavingOrSending()
    {
        _game.Run("config 20");
        Assert.Contains(Sent, _game.Run("host"));
        // A length byte, the packet type's full name and a 4-byte float make up the 45 bytes.
        Assert.Contains($"{Sent} (45 bytes) to 1 player(s)", _game.Run("join"));
        _game.OpenPanel();
        Assert.Contains("已向客户端广播采矿倍率: 500x", _game.Run("click 500x"));
        _game.Run("leave");
        _game.Run("client");
        string received = _game.Run("receive 300");
        Assert.DoesNotContain(Sent, received);
        Assert.Equal(300f, MinerMultiplierPlugin.MiningMultiplier);
        // The received 300 is applied but never saved; the file still holds the host's last value,
        // 500.
        Assert.Equal("采矿倍率 MiningMultiplier = 500", _game.SavedMultiplierLine());
        _game.Run("leave");
        Assert.Equal(500f, MinerMultiplierPlugin.MiningMultiplier);
    }

    [Fact]
    public void ClientsOwnChangeIsNotSent()
    {
        _game.Run("client");
        _game.OpenPanel();
        string changed = _game.Run("click 10x");
        _game.Run("leave");
        Assert.Equal(10f, MinerMultiplierPlugin.MiningMultiplier);
        Assert.DoesNotContain(Sent, changed);
    }

    [Fact]
    public void WithoutTheApiNothingIsSent()
    {
        NebulaSync.Available = false;
        try
        {
            string played = _game.Run("host") + _game.Run("join");
            _game.OpenPanel();
            played += _game.Run("click 100x");
            Assert.DoesNotContain(Sent, played);
            Assert.Equal(100f, MinerMultiplierPlugin.MiningMultiplier);
        }
        finally
        {
            // Leaving in the finally block clears the session even when an assertion fails, so
            // later tests start with no game.
            _game.Run("leave");
            NebulaSync.Available = true;
        }
    }
}
