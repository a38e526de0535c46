/// <summary>
/// Building kinds; the value indexes Data.UnitsByBuilding (Factory 1, Camp 3, Airfield 4, Harbor 5 build units), stored as an int ("bt") in maps.
/// </summary>
public enum BuildingType
{
	HeadQuarters = 0x0,
	Factory = 0x1,
	City = 0x2,
	Camp = 0x3,
	Airfield = 0x4,
	Harbor = 0x5,
	NumBuildingTypes = 0x6,
}
