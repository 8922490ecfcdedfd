/*
 * Loads one language XML file and returns strings from it by XPath. LoadLanguage must succeed
 * before GetString can return anything other than "Unknown". The file path is the data directory
 * joined with a language folder and a file name, both read from the settings file, and a subclass
 * may supply a different path.
 */
using System;
using System.IO;
using System.Xml;

namespace DVBLink.Common
{
    public class BaseLocalization
    {
        private static readonly string UNKNOWN_ITEM_VALUE = "Unknown";

        private XmlDocument xml_document_;

        /// <summary>
        /// Returns false instead of throwing when the path is empty or the file can't be read or
        /// parsed.
        /// </summary>
        public bool LoadLanguage()
        {
            bool result = true;

            try
            {
                string path = GetLanguageFilePath();

                // Only an override can return an empty path, because the base version always adds
                // two separators.
                if (path == string.Empty)
                {
                    throw new Exception();
                }

                xml_document_ = new XmlDocument();
                xml_document_.XmlResolver = null;

                xml_document_.Load(path);
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Looks up xpath under the root "language" element and returns that node's "value"
        /// attribute. For example, "menu/title" gives the value attribute of a title element inside
        /// menu. If nothing is loaded, or the node or attribute is missing, the lookup throws and
        /// "Unknown" is returned.
        /// </summary>
        public string GetString(string xpath)
        {
            string result = UNKNOWN_ITEM_VALUE;

            try
            {
                XmlNode main_node = xml_document_.SelectSingleNode("language");

                result = GetAttribute(ref main_node, xpath, "value");
            }
            catch (Exception)
            {
                result = UNKNOWN_ITEM_VALUE;
            }

            return result;
        }

        protected virtual string GetLanguageFilePath()
        {
            string path = string.Empty;
            
            try
            {
                path = DVBLinkSettings.DVBLinkDirectory + Path.DirectorySeparatorChar + DVBLinkSettings.GetLanguageDirectory() + Path.DirectorySeparatorChar + DVBLinkSettings.GetCurrentLanguage();
            }
            catch (Exception)
            {
                path = string.Empty;
            }

            return path;
        }

        private string GetAttribute(ref XmlNode xmlNode, string xpath, string attributeName)
        {
            XmlNode node = xmlNode.SelectSingleNode(xpath);
            return node.Attributes.GetNamedItem(attributeName).InnerText;
        }
    }
}
