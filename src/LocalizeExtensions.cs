/*
 * Lets a key be localized as key.Localize(), through LocalizeManager.
 */
using SynoRel;

public static class LocalizeExtensions
{
	public static string Localize(this string key)
	{
		return LocalizeManager.Instance.Localize(key);
	}
}
