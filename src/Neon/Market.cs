namespace ZenteNix.Neon
{
	public static class Market
	{
		/// <summary>
		/// The store this build is for: the build targets Google Play (see AdjustStartup.CurrentPlatform).
		/// </summary>
		public static string Name { get { return "GooglePlay"; } }
	}
}
