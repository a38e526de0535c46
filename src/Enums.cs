// Enum lookups by name (the Num* value when the name is unknown) and unit/terrain kind tests.
using System;

public static class Enums
{
	//-------------------------------------------------------------
	static T FromName<T>(string name, T notfound) where T : struct
	{
		T value;
		// TryParse also accepts numeric strings, so IsDefined rejects numbers with no named
		// member: "99" parses but is not defined and gives notfound. The match is case-sensitive,
		// and the sentinel's own name, e.g. "NumTypes", returns the same value as an unknown name.
		return Enum.TryParse(name, out value) && Enum.IsDefined(typeof(T), value) ? value : notfound;
	}

	//-------------------------------------------------------------
	public static SectorID GetSectorIDFromName(string name)
	{
		return FromName(name, SectorID.NumSectorIDs);
	}

	//-------------------------------------------------------------
	public static UnitType GetUnitTypeFromName(string name)
	{
		// Callers spot an unknown name by comparing the result with the Num* sentinel.
		return FromName(name, UnitType.NumTypes);
	}

	//-------------------------------------------------------------
	public static Team GetTeamFromName(string name)
	{
		return FromName(name, Team.NumTeams);
	}

	//-------------------------------------------------------------
	public static BuildingType GetBuildingTypeFromName(string name)
	{
		return FromName(name, BuildingType.NumBuildingTypes);
	}

	//-------------------------------------------------------------
	// Same sets as UnitDataComponent.IsBoat / IsGroundUnit.
	public static bool IsBoat(UnitType t)
	{
		return t == UnitType.BattleShip || t == UnitType.TransportShip || t == UnitType.Cruiser || t == UnitType.Submarine;
	}

	//-------------------------------------------------------------
	public static bool IsGroundUnit(UnitType t)
	{
		// Any type that is neither a boat nor one of the three aircraft counts as ground,
		// including the NumTypes sentinel and any type added later.
		return !(IsBoat(t) || t == UnitType.Bomber || t == UnitType.TransportAircraft || t == UnitType.FighterAircraft);
	}

	//-------------------------------------------------------------
	// Land terrain: anything but sea and river.
	public static bool IsGroundSector(this SectorType t)
	{
		// As an extension method it is called as sectorType.IsGroundSector(); every SectorType
		// other than the two listed counts as land.
		return t != SectorType.Sea && t != SectorType.River;
	}
}
