/// <summary>
/// Marker drawn over a sector a unit can attack or capture.
/// </summary>
public enum OverlayType
{
	Attack = 0x0,
	Capture = 0x1,
}
