namespace ZenteNix.Neon
{
	public static class AppInfo
	{
		/// <summary>
		/// The bundle id, as the store knows the app.
		/// </summary>
		public static string AppId { get { return TrackedBundleVersion.bundleIdentifier; } }
	}
}
