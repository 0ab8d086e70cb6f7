// The game's part, played on the console: loads the plug-in as the mod loader does and turns typed
// commands into frames, key presses, clicks and game events.
using System.Globalization;
using BepInEx.Bootstrap;
using DSPMinerMultiplier;
using NebulaAPI;
using UnityEngine;

/// <summary>
/// Each Run call takes one typed line and prints what it caused. Commands that go through Frame act
/// on the plug-in for exactly one frame. The multiplier line at the end is printed only by commands
/// that break out of the switch; mine, show and unknown commands return before it.
/// </summary>
public class Host
{
    /// <summary>
    /// Printed for an unknown command and after a caught parse or state error. The argument is
    /// everything after the first space, so type and click can take text with spaces.
    /// </summary>
    public const string Usage =
        "commands: keys K... | drag V | click LABEL | type TEXT | config V | mine SPEED | show V | host | join | client | receive V | leave";

    /// <summary>
    /// Chainloader adds the plug-in components to this object. Frame later messages it, so every
    /// component on it receives Update and OnGUI.
    /// </summary>
    private readonly GameObject _pluginObject = new GameObject();
    /// <summary>
    /// pcId 1 falls inside the two-slot _pcPool. The tests show the power postfix leaves pcId 0 and
    /// 2 alone, so 1 is the id whose slot actually gets written.
    /// </summary>
    private readonly MinerComponent _miner = new MinerComponent { pcId = 1, speed = 10000, speedDamper = 1 };
    private readonly PowerConsumerComponent[] _pcPool = new PowerConsumerComponent[2];
    /// <summary>
    /// Only serves as the sender handed to Receive. It is never added to a session's player list,
    /// so nothing sent by the host lands in it.
    /// </summary>
    private readonly PlayerConnection _remoteHost = new PlayerConnection();

    /// <summary>
    /// Start adds each plug-in type as a component, and its Awake runs at once. Any start-up output
    /// therefore appears while the Host is being constructed, before the first command.
    /// </summary>
    public Host(bool nebulaInstalled)
    {
        Chainloader.Start(_pluginObject, nebulaInstalled
            ? new[] { typeof(MinerMultiplierPlugin), typeof(NebulaPlugin) }
            : new[] { typeof(MinerMultiplierPlugin) });
    }

    public void Run(string line)
    {
        // Splitting into at most two parts keeps the argument whole: "keys RightControl F5" gives
        // "keys" and "RightControl F5". A blank line gives an empty command word, which falls to
        // the default branch and prints Usage.
        string[] words = line.Trim().Split(' ', 2);
        string arg = words.Length > 1 ? words[1].Trim() : "";
        try
        {
            switch (words[0])
            {
                case "keys":
                    // Each key goes into both Held and PressedDown, so GetKey and GetKeyDown both
                    // see it for this frame. A name that is not a KeyCode makes Enum.Parse throw
                    // ArgumentException, which the catch below reports.
                    foreach (string key in arg.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    {
                        var code = Enum.Parse<KeyCode>(key, true);
                        Input.Held.Add(code);
                        Input.PressedDown.Add(code);
                    }
                    Frame();
                    break;
                case "drag":
                    // The slider returns this value in place of its own for the next frame only.
                    GUILayout.DraggedTo = Number(arg);
                    Frame();
                    break;
                case "click":
                    // Only the button whose label equals this text reports a click.
                    GUILayout.Clicked = arg;
                    Frame();
                    break;
                case "type":
                    GUILayout.Typed = arg;
                    Frame();
                    break;
                // Setting Value clamps the number, saves the file when it changes and raises
                // SettingChanged, so the plug-in sees the change at once. The default and
                // description passed here are ignored because the entry is already bound.
                case "config":
                    // A config manager reaches the entry by binding its section and key again.
                    Chainloader.PluginInfos[MinerMultiplierPlugin.PluginGuid].Instance.Config
                        .Bind("General", "采矿倍率 MiningMultiplier", 10f, "").Value = Number(arg);
                    break;
                // With config 10, "mine 2" prints "mined at 20". SetPCState then writes the
                // required energy into the pool slot at pcId. The early return skips the
                // multiplier line.
                case "mine":
                    _miner.InternalUpdate(Number(arg));
                    _miner.SetPCState(_pcPool);
                    Console.WriteLine($"mined at {_miner.lastMiningSpeed:0.##}, mined so far {_miner.mined:0.##}, " +
                                      $"required energy {_pcPool[_miner.pcId].requiredEnergy:0.####}");
                    return;
                case "show":
                    Show(Number(arg));
                    return;
                case "host":
                    NebulaModAPI.StartGame(true);
                    break;
                case "join":
                    NebulaModAPI.JoinPlayer();
                    break;
                case "client":
                    NebulaModAPI.StartGame(false);
                    break;
                // Receive throws InvalidOperationException unless a client session is active, and
                // the catch below reports it. The packet goes through the same Write as the
                // sending side, so the processor reads its type name and float back.
                case "receive":
                    // The remote host's plug-in writes the packet as this one does.
                    NebulaModAPI.Receive(NebulaModAPI.Write(new MinerMultiplierPacket { MiningMultiplier = Number(arg) }),
                                         _remoteHost);
                    break;
                case "leave":
                    NebulaModAPI.EndGame();
                    break;
                default:
                    Console.WriteLine(Usage);
                    return;
            }
            // Shows the plug-in's current multipliers after the command, whichever way it changed
            // them.
            Console.WriteLine($"M = {MinerMultiplierPlugin.MiningMultiplier:0.##}x, P = {MinerMultiplierPlugin.PowerMultiplier:0.##}x");
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidOperationException)
        {
            Console.WriteLine($"{e.Message}\n{Usage}");
        }
    }

    /// <summary>
    /// Invariant culture makes "2.5" parse on any machine locale. Text that is not a number throws
    /// FormatException.
    /// </summary>
    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// Update is sent before OnGUI, as in an engine frame. Clearing everything afterwards makes
    /// keys, drags, clicks and typed text last one frame, so the next frame sees no input unless a
    /// new command sets it.
    /// </summary>
    private void Frame()
    {
        _pluginObject.SendMessage("Update");
        _pluginObject.SendMessage("OnGUI");
        Input.Held.Clear();
        Input.PressedDown.Clear();
        GUILayout.DraggedTo = null;
        GUILayout.Clicked = null;
        GUILayout.Typed = null;
    }

    /// <summary>
    /// Each readout is built fresh with value v and drawn once, then its text is printed. With
    /// multiplier 10 and v 3, the scaled readouts show 30.
    /// </summary>
    private static void Show(float v)
    {
        var window = new UIMinerWindow { value = v };
        window._OnUpdate();
        Console.WriteLine($"miner window: {window.speedText.text}");
        var gizmo = new BuildingGizmo { value = v };
        gizmo.SetGizmoDesc();
        Console.WriteLine($"building gizmo: {gizmo.buildText.text}");
        // Twenty entries keep indexes 18 and 19 in range. Only property 19 of a vein miner is
        // expected to come out scaled.
        float[] props = Enumerable.Repeat(v, 20).ToArray();
        var miner = new ItemProto { prefabDesc = new PrefabDesc { minerType = EMinerType.Vein }, propValues = props };
        var other = new ItemProto { prefabDesc = new PrefabDesc { minerType = EMinerType.None }, propValues = props };
        Console.WriteLine($"miner item, property 19: {miner.GetPropValue(19)}");
        Console.WriteLine($"non-miner item, property 19: {other.GetPropValue(19)}");
        Console.WriteLine($"miner item, property 18: {miner.GetPropValue(18)}");
        var veinPanel = new UIVeinCollectorPanel { value = v };
        veinPanel._OnUpdate();
        Console.WriteLine($"vein collector panel: {veinPanel.speedText.text}");
        var controlPanel = new UIControlPanelVeinCollectorPanel { value = v };
        controlPanel._OnUpdate();
        Console.WriteLine($"control panel vein collector: {controlPanel.speedText.text}");
        // The {v:0} format rounds v to a whole number before " /min" is appended.
        var entry = new UIResAmountEntry { valueString = $"{v:0} /min" };
        Console.WriteLine($"resource amount entry: {entry.valueText.text}");
        var advanced = new UIControlPanelAdvancedMinerEntry { value = v };
        advanced._OnUpdate();
        Console.WriteLine($"advanced miner entry power: {advanced.maxChargePowerValue.text}");
    }
}
