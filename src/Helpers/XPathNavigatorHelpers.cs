using System.Xml.XPath;

using log4net.Core;

namespace NorbeRa.Helpers {
    /// <summary>
    ///     Some helper extensions to XPathNavigator class
    /// </summary>
    public static class XPathNavigatorHelpers {
        /// <summary>
        ///     Gets the attribute value from the current node or returns false if the attribute does not exist
        /// </summary>
        /// <param name="navigator">The XPath navigator.</param>
        /// <param name="attrname">The name of the attribute to retrieve.</param>
        /// <param name="attributeValue">The value of the attribute that was found.</param>
        /// <returns>True if the attribute was found, in which case, the attribute value is returned in 'attributeValue'</returns>
        public static bool GetAttributeValue(this XPathNavigator navigator, string attrname, out string attributeValue) {
            // The empty namespace URI means only an unqualified attribute matches.
            attributeValue = navigator.GetAttribute(attrname, string.Empty);
            // An attribute that is present but empty counts as missing: a warning is logged and
            // false is returned, with attributeValue left empty.
            if (string.IsNullOrEmpty(attributeValue)) {
                Logger.Log(Level.Warn, "No " + attrname + " found in selected node.");
                return false;
            }

            return true;
        }
    }
}
