// Language codes; a code has a table when src/Resources/Languages/<code>.txt exists.
public enum LanguageCode
{
	EN,
	FR,
	DE,
	NL,
	ES,
	PT,
	IT,
	RU,
	JA,
	ZH,
	ZH_TW,
}
