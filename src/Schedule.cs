using System;
using System.Collections.Generic;
using System.Xml;
using log4net.Core;

namespace NorbeRa
{
	/// <summary>
	/// Tracks unsaved edits by comparing Items against clones taken at the last load or save.
	/// </summary>
	[System.Serializable]
	public class Schedule
	{
		// Public Properties ***************************************************

		/// <summary>
		/// The items contained in this schedule.
		/// </summary>
		public IList<IContentItem> Items { get; private set; }

		public Schedule()
		{
			Items =  new List<IContentItem>();
			// The snapshot of an empty list makes a new schedule report no changes.
			OriginalItems = CloneItems();
		}

		/// <summary>
		/// Saves this <see cref="Schedule"/> to the specified file.
		/// </summary>
		/// <param name="filename">The filename to save the schedule to.</param>
		public void Save(string filename)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", ""));

			XmlElement scheduleNode = xmlDoc.CreateElement(Constants.ScheduleRootXmlElt);

			foreach (IContentItem item in Items)
			{
				XmlElement itemNode = xmlDoc.CreateElement(Constants.ScheduleItemXmlElt);

				XmlElement typeNode = xmlDoc.CreateElement(Constants.ScheduleItemClassXmlElt);
				// Load resolves items by this name, so renaming or moving a content type breaks
				// older schedule files.
				typeNode.InnerText = item.GetType().AssemblyQualifiedName;
				itemNode.AppendChild(typeNode);

				XmlElement valueNode = xmlDoc.CreateElement(Constants.ScheduleItemValueXmlElt);
				item.SerialiseToSchedule(xmlDoc, valueNode);
				itemNode.AppendChild(valueNode);

				scheduleNode.AppendChild(itemNode);
			}

			xmlDoc.AppendChild(scheduleNode);
			xmlDoc.Save(filename);

			// Reached only after the file is written. If Save throws, HasChanged and Filename keep
			// their previous values.
			OriginalItems = CloneItems();
			Filename = filename;
		}

		/// <summary>
		/// Loads the specified file into a new <see cref="Schedule"/> instance.
		/// </summary>
		/// <param name="filename">The filename of the schedule to load.</param>
		public static Schedule Load(string filename)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(filename);

			// The root is the element after the declaration, or the first node if there is none.
			// Anything else yields null.
			XmlElement xmlRoot = null;

			// Get the next node after any docturi nodes - some older schedules had this check.
			if (xmlDoc.FirstChild is XmlDeclaration && xmlDoc.ChildNodes.Count >= 2)
				xmlRoot = xmlDoc.ChildNodes[1] as XmlElement;
			else if (!(xmlDoc.FirstChild is XmlDeclaration))
				xmlRoot = xmlDoc.FirstChild as XmlElement;

			// We don't know what this means, but it's not an XML file - can't continue
			if (xmlRoot == null)
				return null;

			// Built through the constructor, so the tables and snapshot start empty.
			Schedule schedule = new Schedule();

			foreach (XmlElement itemNode in xmlRoot.ChildNodes)
			{
				// Each item should have two child nodes: the type of the item, and the serialised version of the item
				if (itemNode.ChildNodes.Count == 2)
				{
					// Items with any other number of child nodes are skipped without logging.
					string itemClass = itemNode.ChildNodes[0].InnerText;
					XmlElement itemValue = itemNode.ChildNodes[1] as XmlElement;

					// We'll use some reflection magic to get the deserialisation function out of the
					// relevant content item class.
					Type itemType = Type.GetType(itemClass);

					// An unresolvable type leaves itemType null. The resulting exception is caught
					// and logged, so one bad item does not abort the load.
					try
					{
						// Every content type must expose a public static DeserialiseFromSchedule
						// that takes the value element.
						IContentItem item = itemType.InvokeMember(
							"DeserialiseFromSchedule",
							System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod,
							null,
							null,
							new object[] { itemValue }) as IContentItem;

						if (item != null)
							schedule.Items.Add(item);
						else
							Logger.Log(Level.Error, "Failed to load schedule item. {0}", itemValue.InnerXml);
					}
					catch (System.Exception ex)
					{
						Logger.Log(Level.Error, "Failed to load schedule item. {0}", ex.Message);
					}
				}
			}

			// Snapshot after loading so a freshly loaded schedule reports no changes.
			schedule.OriginalItems = schedule.CloneItems();
			schedule.Filename = filename;

			return schedule;

		}

		/// <summary>
		/// Returns a value indicating whether this schedule has changed since it was loaded or saved.
		/// </summary>
		/// <value>
		/// <c>true</c> if this schedule has changed; otherwise, <c>false</c>.
		/// </value>
		public bool HasChanged
		{
			// The comparison is positional, so reordering counts as a change. It relies on each
			// item's Equals matching its clone.
			get
			{
				// If the length is different, an item has been added or removed
				if (Items.Count != OriginalItems.Count)
					return true;

				// check each item is equal - if not, a change has taken place
				for (int i = 0; i < Items.Count; i++)
					if (!Items[i].Equals(OriginalItems[i]))
						return true;


				return false;
			}
		}

		// Private Properties **************************************************

		private IList<IContentItem> OriginalItems { get; set; }

		// Private Methods *****************************************************

		private IList<IContentItem> CloneItems()
		{
			// Clones rather than references, so edits made to the live items show up as
			// differences.
			List<IContentItem> clonedItems = new List<IContentItem>();

			foreach (IContentItem item in Items)
			{
				clonedItems.Add(item.Clone() as IContentItem);
			}

			return clonedItems;
		}

		/// <summary>
		/// Specifies the filename on disk where this schedule was last saved.
		/// </summary>
		public string Filename { get; private set; }
	}
}
