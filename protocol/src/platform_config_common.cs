/// <summary>
/// Platform settings the start-up code fills in (IceLocalTest.Configure, IceLocalization).
/// </summary>
public static class platform_config_common
{
	public static bool m_debug;
	public static string m_platform = string.Empty;
	public static string m_common_url = string.Empty;
	public static int m_login;
	/// <summary>1: traditional Chinese text; 2: the other locales.</summary>
	public static int languageType;
}
