/*
 * Reads single values from a settings XML file kept in a fixed subfolder of the common application
 * data folder. Each getter loads and parses the file again, takes the root configuration element
 * and returns the text of one named child. A change to the file therefore shows on the next call.
 * Every failure, such as a missing file, root or child, is caught and returned as an empty string.
 */
using System;
using System.Xml;
using System.IO;

namespace DVBLink.Common
{
    public static class DVBLinkSettings
    {
        private const string COMPANY_NAME = "tortetix";
        private const string PRODUCT_NAME = "dvblink";
        
        private const string DVBLINK_SETTINGS_FILE_NAME = "dvblink_settings.xml";

        private const string CONFIGURATION_ROOT_NODE = "dvblink_configuration";
        private const string LANGUAGE_DIRECTORY_NODE = "addin_language_path";

        private const string SERVER_ADDRESS_NODE = "address";
        private const string BASE_PORT_NODE = "base_port";
        private const string INSTALL_PATH = "install_path";
        private const string LANGUAGE_NODE = "language";
        private const string SERVER_ID_NODE = "server_id";
        
        /// <summary>
        /// Base folder for the settings file, the language files and the log files. It is rebuilt
        /// on each get and is never checked for existence.
        /// </summary>
        public static string DVBLinkDirectory
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                    Path.DirectorySeparatorChar + COMPANY_NAME +
                    Path.DirectorySeparatorChar + PRODUCT_NAME;
            }
        }

        /// <summary>
        /// Returns the text of the install_path child, or an empty string on any failure.
        /// </summary>
        public static string GetInstallPath()
        {
            string path = string.Empty;

            try
            {
                // The same path is built again in each getter, so all three read one file.
                string file_path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                    Path.DirectorySeparatorChar + COMPANY_NAME +
                    Path.DirectorySeparatorChar + PRODUCT_NAME + Path.DirectorySeparatorChar + DVBLINK_SETTINGS_FILE_NAME;

                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, the parser fetches no external resources, such as a DTD, that
                // the file refers to.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(file_path);

                // If the root element is missing, rootNode is null and GetValue throws. The catch
                // below turns that into an empty result.
                XmlNode rootNode = xmlDoc.SelectSingleNode(CONFIGURATION_ROOT_NODE);

                path = GetValue(ref rootNode, INSTALL_PATH);
            }
            catch (Exception)
            {
                path = string.Empty;
            }

            return path;
        }

        /// <summary>
        /// Returns the language folder name, which BaseLocalization places under DVBLinkDirectory.
        /// Returns an empty string on any failure.
        /// </summary>
        public static string GetLanguageDirectory()
        {
            string path = string.Empty;

            try
            {
                string file_path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                    Path.DirectorySeparatorChar + COMPANY_NAME +
                    Path.DirectorySeparatorChar + PRODUCT_NAME + Path.DirectorySeparatorChar + DVBLINK_SETTINGS_FILE_NAME;

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(file_path);

                XmlNode rootNode = xmlDoc.SelectSingleNode(CONFIGURATION_ROOT_NODE);

                path = GetValue(ref rootNode, LANGUAGE_DIRECTORY_NODE);
            }
            catch (Exception)
            {
                path = string.Empty;
            }

            return path;
        }

        /// <summary>
        /// Returns the language file name, the last part of the path that BaseLocalization loads.
        /// </summary>
        public static string GetCurrentLanguage()
        {
            string path = string.Empty;

            try
            {
                string file_path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                    Path.DirectorySeparatorChar + COMPANY_NAME +
                    Path.DirectorySeparatorChar + PRODUCT_NAME + Path.DirectorySeparatorChar + DVBLINK_SETTINGS_FILE_NAME;

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(file_path);

                XmlNode rootNode = xmlDoc.SelectSingleNode(CONFIGURATION_ROOT_NODE);

                path = GetValue(ref rootNode, LANGUAGE_NODE);
            }
            catch (Exception)
            {
                path = string.Empty;
            }

            return path;
        }
        
        /// <summary>
        /// Throws when no node matches, and each caller turns that into an empty string. InnerText
        /// joins the text of all descendants.
        /// </summary>
        private static string GetValue(ref XmlNode xmlNode, string xpath)
        {
            XmlNode node = xmlNode.SelectSingleNode(xpath);
            return node.InnerText;
        }
    }
}
