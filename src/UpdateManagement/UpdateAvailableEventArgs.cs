using System;

namespace NorbeRa.UpdateManagement
{
	/// <summary>
	/// Event arguments for the event fired when details of an update are available (which may only be a list of bibles of course).
	/// </summary>
	public class UpdateAvailableEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UpdateAvailableEventArgs"/> class.
		/// </summary>
		/// <param name="details">The details.</param>
		public UpdateAvailableEventArgs(NorbeRaUpdateManifest details)
		{
			// The manifest may carry Bible downloads with no software updates, so check
			// SoftwareUpdatesAvailable before reading update records.
			UpdateDetails = details;
		}

		/// <summary>
		/// Gets the details of the update.
		/// </summary>
		/// <value>The details.</value>
		public NorbeRaUpdateManifest UpdateDetails
		{
			get;
			private set;
		}
	}
}
