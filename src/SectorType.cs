/// <summary>
/// Seven terrain kinds numbered 0 to 6, and NumSectorTypes is 7, the count of values before it.
/// </summary>
public enum SectorType
{
	Plain = 0x0,
	Forest = 0x1,
	Road = 0x2,
	City = 0x3,
	Mountain = 0x4,
	River = 0x5,
	Sea = 0x6,
	NumSectorTypes = 0x7,
}
