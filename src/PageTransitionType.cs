/// <summary>
/// How Main.GoToPage brings in the next page.
/// </summary>
public enum PageTransitionType
{
	Immediate = 0x0,
	SlideX = 0x1,
}
