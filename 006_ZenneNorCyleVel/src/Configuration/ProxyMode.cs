namespace ZenneNor.CyleVel.Configuration
{
   /// <summary>
   /// Describes how CyleVel should handle the proxy settings
   /// </summary>
   public enum ProxyMode
	{
		/// <summary>
		/// Application will use no proxy at all.
		/// </summary>
		None = 0,
		/// <summary>
		/// Application will try to detect the OS proxy settings.
		/// </summary>
		System = 1,
		/// <summary>
		/// Application will use the config to determine proxy setttings.
		/// </summary>
		Application = 2
	}
}
