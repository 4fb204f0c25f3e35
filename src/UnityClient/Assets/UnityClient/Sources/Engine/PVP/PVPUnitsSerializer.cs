/*
 * Turns a PVP deck into a flat JSON array of byte values, and turns a flat byte array back into a
 * deck, with a fixed number of slots per unit set by the option. OnlyPositions uses two slots per
 * unit (type, position). WithUpgradeRates uses six, and Serialize takes the level and bonuses from
 * UnitUpgradeManager at call time rather than from the PVPUnit. Deserialize reads the same
 * layouts, so both sides must use the same option, and an unknown option returns null.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PVPUnitsSerializer
{
	public enum PVPUnitsSerializerOptions
	{
		OnlyPositions,
		WithUpgradeRates
	}

	/// <summary>
	/// Slot counts per unit; Deserialize uses them as the stride, so they must match the layouts
	/// Serialize writes.
	/// </summary>
	private const int VPUFull = 6;  // [creature type][vpu level][vpu health bonus][vpu attack bonus][vpu luck bonus][position]

	private const int VPUCompact = 2; // [creature type] [position]

	public PVPUnitsSerializer()
    {
    }

	public static JArray Serialize(List<PVPUnit> deck, PVPUnitsSerializerOptions option)
    {
        Debug.Log($"Serialize deck started with option {option.ToString()}");

        var jsonArray = new JArray();

		switch(option)
		{
			case PVPUnitsSerializerOptions.WithUpgradeRates:
				foreach (var u in deck)
				{
					// The attack slot gets the Melee or the Ranged upgrade total, depending on
					// whether the creature is a melee unit; the unit's own level and bonus fields
					// are not read.
					var vpu = UnitUpgradeManager.Instance.GetRecord(u.CreatureType);
					var upgradeType = UnitsManager.Instance.GetCreature(u.CreatureType).IsMeleeUnit ? 
						UnitUpgradeManager.UpgradeType.Melee : UnitUpgradeManager.UpgradeType.Ranged;
            		// Each (byte) cast keeps only the low 8 bits, so every slot holds 0–255.
            		// Example: type 3 at position 1 and type 5 at position 4 under OnlyPositions
            		// give [3,1,5,4].
            		jsonArray.Add((byte)u.CreatureType);
            		jsonArray.Add((byte)vpu.CurrentRank);
            		jsonArray.Add((byte)vpu.GetTotalUpgrade(UnitUpgradeManager.UpgradeType.Health));
            		jsonArray.Add((byte)vpu.GetTotalUpgrade(upgradeType));
            		jsonArray.Add((byte)vpu.GetTotalUpgrade(UnitUpgradeManager.UpgradeType.Fortune));
            		jsonArray.Add((byte)u.Position);

					Debug.Log($"{u.ToString()} serialized");
				}
				break;

			case PVPUnitsSerializerOptions.OnlyPositions:
				foreach (var u in deck)
				{
            		jsonArray.Add((byte)u.CreatureType);
            		jsonArray.Add((byte)u.Position);

					Debug.Log($"{u.ToString()} serialized");
				}
				break;

			default:
				Debug.LogError("Unknown option");
				return null;
		}

        Debug.Log("Serialize deck finished");

        return jsonArray;
    }

    public static List<PVPUnit> Deserialize(byte[] serializedDeck, PVPUnitsSerializerOptions option)
    {
        Debug.Log($"Deserialize deck started with option {option.ToString()}");

        var unitsList = new List<PVPUnit>();

		switch(option)
		{
			case PVPUnitsSerializerOptions.WithUpgradeRates:
                // Integer division drops an incomplete trailing entry: 13 bytes with stride 6 give
                // two units, and the last byte is ignored.
                for (var i = 0; i < serializedDeck.Length / VPUFull; i++)
                {
                    // Unit i starts at byte i * stride; for example, the second full unit reads
                    // bytes 6 through 11.
                    var c = (CreatureTemplate.CreatureType)serializedDeck[i * VPUFull];
                    var v = serializedDeck[i * VPUFull + 1];
                    var h = serializedDeck[i * VPUFull + 2];
                    var a = serializedDeck[i * VPUFull + 3];
                    var l = serializedDeck[i * VPUFull + 4];
                    var p = serializedDeck[i * VPUFull + 5];
                    unitsList.Add(new PVPUnit(c, v, h, a, l, p));
					Debug.Log($"{c} deserialized with params:" +
					$"{Environment.NewLine}Lvl: {v}, Health: {h}, Attack: {a}, Luck: {l}, Position: { p}");
				}
				break;

			case PVPUnitsSerializerOptions.OnlyPositions:
                for (var i = 0; i < serializedDeck.Length / VPUCompact; i++)
                {
                    var c = (CreatureTemplate.CreatureType)serializedDeck[i * VPUCompact];
                    var p = serializedDeck[i * VPUCompact + 1];
					unitsList.Add(new PVPUnit(c, p));
					Debug.Log($"{c} deserialized with params:" +
					$"{Environment.NewLine}Position: { p}");
				}
				break;

			default:
				Debug.LogError("Unknown option");
				return null;
		}

        Debug.Log("Deserialize deck finished");

        return unitsList;
    }
}
