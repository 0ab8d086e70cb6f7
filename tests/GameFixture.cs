using DSPMinerMultiplier;
using Xunit;

/// <summary>
/// The plug-in loaded once per test run, as the example loads it: Awake patches the game, and
/// patching twice would scale twice. It starts from a config file written here.
/// </summary>
public class GameFixture : IDisposable
{
    public const string Title = "== DSP 采矿倍率 (Alt+F1) ==";
    public readonly Host Host;
    public readonly string LoadOutput;
    public readonly string ConfigPath;
    private readonly string _dir;

    public GameFixture()
    {
        _dir = Path.Combine(Path.GetTempPath(), "minermultiplier-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(_dir, "BepInEx", "config"));
        Directory.SetCurrentDirectory(_dir);
        ConfigPath = Path.Combine(_dir, "BepInEx", "config", MinerMultiplierPlugin.PluginGuid + ".cfg");
        File.WriteAllText(ConfigPath,
            "[General]\n采矿倍率 MiningMultiplier = 5000\n[Hotkey]\n修饰键 ModifierKey = RightControl\n切换键 ToggleKey = F5\n");
        Host host = null;
        LoadOutput = Capture(() => host = new Host(nebulaInstalled: true));
        Host = host;
    }

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>What the example prints for one typed command.</summary>
    public string Run(string command) => Capture(() => Host.Run(command));

    public string SavedMultiplierLine() =>
        File.ReadAllLines(ConfigPath).Single(l => l.StartsWith("采矿倍率 MiningMultiplier"));

    public void OpenPanel()
    {
        if (!Run("keys RightControl F5").Contains(Title))
            Run("keys RightControl F5");
    }

    private static string Capture(Action action)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<GameFixture>
{
}
