/// <summary>
/// Language codes; a code has a table when src/Resources/Languages holds a file of its name (EN.txt).
/// </summary>
public enum LanguageCode
{
	EN = 0x0,
	FR = 0x1,
	DE = 0x2,
	NL = 0x3,
	ES = 0x4,
	PT = 0x5,
	IT = 0x6,
	RU = 0x7,
	JA = 0x8,
	ZH = 0x9,
	ZH_TW = 0xa,
}
