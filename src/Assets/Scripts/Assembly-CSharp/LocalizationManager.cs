public class LocalizationManager
{
	public enum LanguageCode
	{
		en,
		ru,
		de,
		fr,
		es,
		it,
		pt,
		ja,
		ko,
		zh,
		Count
	}
}
