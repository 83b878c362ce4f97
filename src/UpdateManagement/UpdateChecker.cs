using System.Configuration;

namespace NorbeRa.UpdateManagement
{
	/// <summary>
	/// Where software updates and Bibles are downloaded from.
	/// </summary>
	public static class UpdateChecker
	{
		/// <summary>
		/// Gets the base address of the update server, from the UpdateHost app setting.
		/// </summary>
		public static string GetUpdateHost()
		{
			// Gives null when the UpdateHost key is not in the app settings.
			return ConfigurationManager.AppSettings["UpdateHost"];
		}
	}
}
