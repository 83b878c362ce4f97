namespace NorbeRa.UpdateManagement
{
	/// <summary>
	/// The kind of a software update, as the updateType attribute of an update manifest names it.
	/// </summary>
	public enum SoftwareUpdateType
	{
		/// <summary>
		/// NoUpdate is first, so it is the default value of this enum.
		/// </summary>
		NoUpdate,
		Optional,
		Recommended,
		Critical
	}
}
