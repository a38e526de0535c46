// Marker drawn over a sector a unit can attack or capture.
public enum OverlayType
{
	Attack,
	Capture,
}
