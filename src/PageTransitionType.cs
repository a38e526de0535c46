// How Main.GoToPage brings in the next page.
public enum PageTransitionType
{
	Immediate,
	SlideX,
}
