/*
 * Paints a content item's background onto a graphics surface, reusing a bitmap cached in the
 * caller's state dictionary when one is stored there. Otherwise the background comes from the
 * argument, or else from options chosen by content type with black as the fallback, and is drawn
 * into a new bitmap the size of the visible clip. With a dictionary the bitmap is kept for later
 * calls; without one it is drawn once and disposed.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using NorbeRa.Backgrounds;
using NorbeRa.TextContent;
using NorbeRa.BibleSupport;

namespace NorbeRa.Rendering
{
	public static class BackgroundRenderer
	{
		public static readonly SolidColourBackground BlackBackground = new SolidColourBackground(Color.Black);

		/// <summary>
		/// Renders the background image of the item.
		/// </summary>
		/// <param name="graphics"></param>
		/// <param name="content"></param>
		public static void RenderBackground(Graphics graphics, IContentItem content, IBackground background, IDictionary<string, object> stateInfo)
		{
			Image backgroundImage = null;
			if (stateInfo != null && stateInfo.ContainsKey(Constants.CachedBackgroundKey))
			{
				backgroundImage = stateInfo[Constants.CachedBackgroundKey] as Image;
			}
			else
			{
				if (background == null)
				{
					if (content is Song)
					{
						if (((Song)content).BackgroundOptions != null)
						{
							background = ((Song)content).BackgroundOptions.DefaultBackground;
						}
						else if (background == null)
						{
							background = NorbeRaSystem.Options.SongsOptions.BackgroundOptions.DefaultBackground;
						}
					}
					else if (content is QuickMessage)
					{
						if (((QuickMessage)content).BackgroundOptions != null)
						{
							background = ((QuickMessage)content).BackgroundOptions.DefaultBackground;
						}
						else if (background == null)
						{
							background = NorbeRaSystem.Options.SongsOptions.BackgroundOptions.DefaultBackground;
						}
					}
					else if (content is ScriptureReference)
					{
						background = NorbeRaSystem.Options.ScripturesOptions.BackgroundOptions.DefaultBackground;
					}
					else
					{
						background = BlackBackground;
					}
				}

				// The float clip size is truncated, so a clip of 1024.7 by 768.4 gives a 1024 by
				// 768 bitmap, which is drawn at the origin without scaling.
				backgroundImage = new Bitmap((int)graphics.VisibleClipBounds.Width, (int)graphics.VisibleClipBounds.Height);
				using (Graphics backgroundGFX = Graphics.FromImage(backgroundImage))
				{
					background.DrawToImage(backgroundGFX, stateInfo);
				}
			}

			if (stateInfo != null)
			{
				stateInfo[Constants.CachedBackgroundKey] = backgroundImage;
			}
			graphics.DrawImageUnscaled(backgroundImage, 0, 0);
			// A cached bitmap belongs to the dictionary for reuse, so only an uncached one is
			// disposed here.
			if (stateInfo == null)
			{
				backgroundImage.Dispose();
			}
		}
	}
}
