/// <summary>
/// Sixteen unit kinds numbered 0x0 through 0xf, from Soldier to Jeep, and NumTypes is 0x10, which
/// equals their count of 16.
/// </summary>
public enum UnitType
{
	Soldier = 0x0,
	HeavySoldier = 0x1,
	LightTank = 0x2,
	HeavyTank = 0x3,
	Artillery = 0x4,
	RocketLauncher = 0x5,
	AntiAircraftTank = 0x6,
	FighterAircraft = 0x7,
	Bomber = 0x8,
	TransportAircraft = 0x9,
	TransportShip = 0xa,
	Cruiser = 0xb,
	BattleShip = 0xc,
	Submarine = 0xd,
	APC = 0xe,
	Jeep = 0xf,
	NumTypes = 0x10,
}
