// Stand-in for the game's own types that the plug-in patches: a miner and its power consumer, and
// the readouts that show mining numbers. Each original does its plain work; none is the game's.
using UnityEngine;
using UnityEngine.UI;

public struct PowerConsumerComponent
{
    public double requiredEnergy;

    public void SetRequiredEnergy(double energy)
    {
        requiredEnergy = energy;
    }
}

public class MinerComponent
{
    public int pcId;
    public int speed;
    public double speedDamper;

    // What the last update mined at, and all it has mined.
    public float lastMiningSpeed;
    public double mined;

    public void InternalUpdate(float miningSpeed)
    {
        lastMiningSpeed = miningSpeed;
        mined += miningSpeed;
    }

    public void SetPCState(PowerConsumerComponent[] pcPool)
    {
        pcPool[pcId].SetRequiredEnergy(speedDamper * speed * speed / 1e8);
    }
}

public enum EMinerType
{
    None,
    Vein,
    Oil,
    Water
}

public class PrefabDesc
{
    public EMinerType minerType;
}

public class ItemProto
{
    public PrefabDesc prefabDesc;
    public float[] propValues;

    public string GetPropValue(int index)
    {
        return propValues[index].ToString("0.##") + "/min";
    }
}

public class BuildingGizmo
{
    public TextMesh buildText = new TextMesh();
    public float value;

    public void SetGizmoDesc()
    {
        buildText.text = $"Ore {value:0.##} /min, Stone {value / 2:0.##}/min";
    }
}

public class UIMinerWindow
{
    public Text speedText = new Text();
    public float value;

    public void _OnUpdate()
    {
        speedText.text = $"{value:0.##}/min";
    }
}

public class UIVeinCollectorPanel
{
    public Text speedText = new Text();
    public float value;

    public void _OnUpdate()
    {
        speedText.text = $"{value:0.##}/min";
    }
}

public class UIControlPanelVeinCollectorPanel
{
    public Text speedText = new Text();
    public float value;

    public void _OnUpdate()
    {
        speedText.text = $"{value:0.##}/min";
    }
}

public class UIControlPanelAdvancedMinerEntry
{
    public Text maxChargePowerValue = new Text();
    public float value;

    public void _OnUpdate()
    {
        maxChargePowerValue.text = $"{value:0.##} kW";
    }
}

public class UIResAmountEntry
{
    public Text valueText = new Text();

    public string valueString
    {
        set { valueText.text = value; }
    }
}
