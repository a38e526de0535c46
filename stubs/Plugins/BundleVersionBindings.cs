// Stands in for the native BundleVersionBindings plugin: the app's version "1.0.0", its version code (the version's last part), and an empty store receipt.
public static class BundleVersionBindings
{
	public static string BundleVersion = "1.0.0";
	public static int m_bundleVersionCode = 0;

	public static void GetVersionInfo()
	{
	}

	public static string GetStoreReceipt()
	{
		return string.Empty;
	}
}
