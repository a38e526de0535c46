// Building kinds; the value indexes Data.UnitsByBuilding (Factory 1, Camp 3, Airfield 4, Harbor 5 build units), stored as an int ("bt") in maps.
public enum BuildingType
{
	HeadQuarters,
	Factory,
	City,
	Camp,
	Airfield,
	Harbor,
	NumBuildingTypes,
}
