using System;
using System.IO;
using System.Net;
using System.Threading;


namespace NorbeRa.UpdateManagement
{
	/// <summary>
	/// Methods for downloading a file.
	/// </summary>
	public static class FileDownloader
	{
		/// <summary>
		/// Downloads a file to a specified temporary location on the local drive
		/// and informs the caller of progress via the specified expression.
		/// </summary>
		/// <param name="uri">The URI of the file to download.</param>
		/// <param name="size">The size in bytes.</param>
		/// <param name="action">An action to be called as the download progresses.</param>
		/// <returns>The path to the downloaded file (a temporary file).</returns>
		/// <exception cref="IOException">Download could not be completed for some reason.</exception>
		public static string DownloadFile(string uri, int size, Action<System.Net.DownloadProgressChangedEventArgs> action)
		{
            // Will throw if no temp path (or failing that, in current folder) is available
            // to create file in. This will be treated as a critical error (ie. like a dropped connection).
			string tempFilePath = Path.GetTempFileName();
			
			// NB. Could also use Path.GetRandomFileName();, though this doesn't guard against
			// the same file being opened twice.

			WebClient client = new WebClient();

			// The asynchronous download is made to block here. The completed handler always sets
			// this event in its finally block, and WaitOne below holds the caller until then.
			AutoResetEvent downloadDoneEvt = new AutoResetEvent(false);

			client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(
				delegate(object s, DownloadProgressChangedEventArgs e)
				{
					// An exception from the caller's progress action is logged and not passed on,
					// so it cannot stop the download or reach WebClient.
					try
					{
						if (action != null)
                            action.Invoke(e);
					}
					catch (Exception ex)
					{
						Logger.Log(log4net.Core.Level.Error, "Error downloading file from {0}. {1}", uri, ex.Message);
					}
				});
			
			// Both flags are written by the completed handler before it sets the event, and they
			// are read only after WaitOne returns.
			bool downloadOk = true;
			Exception error = null;
			client.DownloadFileCompleted += delegate(object s, System.ComponentModel.AsyncCompletedEventArgs e)
			{
				// On success the action is called one last time with null, so a caller can tell
				// completion from progress.
				try
				{
					// Detect errors
					if (e.Error != null || e.Cancelled)
					{
						downloadOk = false;
						error = e.Error;
					}
					else if (action != null)
						action(null);
				}	
				catch (Exception ex)
				{
					Logger.Log(log4net.Core.Level.Error, "Error completing download of file from {0}. {1}", uri, ex.Message);
				}
				finally
				{
					// Signal done
					downloadDoneEvt.Set();
				}
			};

			client.DownloadFileAsync(new Uri(uri), tempFilePath);
			downloadDoneEvt.WaitOne();
			downloadDoneEvt.Close();
			client.Dispose();

			// A cancelled download has no Error, so it ends in the plain IOException. Either way,
			// the temporary file is deleted before throwing.
			if (!downloadOk)
			{
				CleanupTempDownloadFile(tempFilePath);
				if (error != null)
					throw error;
				throw new IOException("The download could not be completed.");
			}

			return tempFilePath;
		}

		/// <summary>
		/// Removes the temporary download file if it exists.
		/// </summary>
		/// <param name="tmpPath">The file path.</param>
		public static void CleanupTempDownloadFile(string tmpPath)
		{
			if (File.Exists(tmpPath))
			{
				try { File.Delete(tmpPath); }
				catch (Exception ex)
				{
					// This will also be thrown if you don't have permissions, don't silently fail or fail
					// silently as apropriate.
					Logger.Log(log4net.Core.Level.Warn, "Failed to remove temporary download file.", ex);
				}
			}
		}
	}
}
