/*
 * Checks the settings reader, the language lookup and the logger against a data folder that
 * DataFolder.Lay lays afresh at the start of each test. The first test removes install_path from
 * the saved settings file and expects an empty string, while the language setting still reads. The
 * second loads the language file and expects an unknown key to read as "Unknown". The third points
 * the shared logger at a file of its own, and its finally block points the logger back at the
 * common log file so later tests log as before.
 */
using System;
using System.IO;
using System.Xml.Linq;
using DVBLink.Common;
using DVBLink.Logging;
using Xunit;

namespace DVBLinkAddin.Tests
{
    /// <summary>
    /// Settings, language file and log file.
    /// </summary>
    public class CommonTests
    {
        /// <summary>
        /// This is the file Lay writes. The first test edits it after Lay, so the edit lasts only
        /// until the next Lay.
        /// </summary>
        private static readonly string SETTINGS_FILE = Path.Combine(DVBLinkSettings.DVBLinkDirectory, "dvblink_settings.xml");

        [Fact]
        public void MissingSettingReadsEmpty()
        {
            // Lay must run first, because it writes the settings file that the next lines reload
            // and save again without install_path.
            DataFolder.Lay();
            XDocument settings = XDocument.Load(SETTINGS_FILE);
            settings.Root.Element("install_path").Remove();
            settings.Save(SETTINGS_FILE);

            // A missing element reads as an empty string rather than failing, and the other
            // elements of the same file still read normally.
            Assert.Equal("", DVBLinkSettings.GetInstallPath());
            Assert.Equal("english.xml", DVBLinkSettings.GetCurrentLanguage());
        }

        [Fact]
        public void MissingLanguageKeyReadsUnknown()
        {
            DataFolder.Lay();
            // This succeeds only because Lay copied english.xml into the language folder.
            Assert.True(Localization.Instance.LoadLanguage());

            // An id that is absent from the language file falls back to "Unknown".
            Assert.Equal("Unknown", Localization.Instance.GetString("IDS_NO_SUCH_TEXT"));
            Assert.Equal("Lock", Localization.Instance.GetString(Localization.IDS_PARENTAL_LOCK_MENU_NAME));
        }

        [Fact]
        public void LoggerAppendsOnlyToAnExistingFile()
        {
            DataFolder.Lay();
            string path = Path.Combine(DVBLinkSettings.DVBLinkDirectory, "common_tests.log");
            // The file is created with one line before Init, because the logger only appends to a
            // file that already exists.
            File.WriteAllText(path, "first\n");
            try
            {
                Logger.Instance.Init("common_tests.log");
                Assert.True(Logger.Instance.Write("second"));
                string[] lines = File.ReadAllLines(path);
                Assert.Equal(2, lines.Length);
                Assert.Equal("first", lines[0]);
                // The logged line ends with ": second", so Write puts a prefix before the text.
                Assert.EndsWith(": second", lines[1]);

                File.Delete(path);
                // Once the file is gone, Write returns false and does not create the file again.
                Assert.False(Logger.Instance.Write("third"));
                Assert.False(File.Exists(path));

                // As before Init: no file name.
                Logger.Instance.Reset(null);
                // Assert.Throws matches the exact type, so Write must throw System.Exception
                // itself and not a subclass.
                Assert.Throws<Exception>(() => Logger.Instance.Write("fourth"));
            }
            finally
            {
                // Logger.Instance is shared by every test, so this restores the common log file
                // even when an assertion above fails.
                Logger.Instance.Init(DataFolder.LOG_FILE);
                File.Delete(path);
            }
        }
    }
}
