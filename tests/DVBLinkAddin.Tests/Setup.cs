using System;
using System.IO;
using System.Xml.Linq;
using DVBLink.Common;
using Microsoft.MediaCenter.Hosting;
using Xunit;

// The data folder, the provider's state and the host's store are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DVBLinkAddin.Tests
{
    /// <summary>
    /// Lays the data folder as the README says, from the files that ship with the add-in, with
    /// install_path at this output folder (where the native stand-ins are built), and gives the
    /// provider stand-in a data folder of its own holding the lock code.
    /// </summary>
    static class DataFolder
    {
        public static readonly string Provider = Path.Combine(Path.GetTempPath(), "dvblink-tests-provider");
        public const string LOCK_CODE = "4711";
        public const string LOG_FILE = "dvblink_addin.log";

        public static void Lay(string language = "english.xml", string install_path = null)
        {
            string folder = DVBLinkSettings.DVBLinkDirectory;
            string output = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(folder, "language"));
            File.Copy(Path.Combine(output, "data/language/english.xml"), Path.Combine(folder, "language/english.xml"), true);
            XDocument settings = XDocument.Load(Path.Combine(output, "data/dvblink_settings.xml"));
            settings.Root.Element("install_path").Value = install_path ?? output;
            settings.Root.Element("language").Value = language;
            settings.Save(Path.Combine(folder, "dvblink_settings.xml"));
            File.AppendAllText(Path.Combine(folder, LOG_FILE), "");

            Directory.CreateDirectory(Provider);
            File.WriteAllText(Path.Combine(Provider, "lock_code"), LOCK_CODE + "\n");
            Environment.SetEnvironmentVariable("MC_CONFIG_PROVIDER_DATA", Provider);
        }

        /// <summary>
        /// A backend started as DVBLink.Run starts it, after the language file: the provider is
        /// loaded, and the pipe, which needs Windows, fails.
        /// </summary>
        public static Backend StartBackend()
        {
            Lay();
            Assert.True(Localization.Instance.LoadLanguage());
            Backend backend = new Backend(new AddInHost());
            Assert.Throws<PlatformNotSupportedException>(() => backend.Start());
            return backend;
        }

        public static PipeData Ask(this Backend backend, string command, string body = "")
        {
            PipeData reply = backend.RequestProcessing(new PipeData(command, body));
            Assert.Equal(command, reply.Command);
            return reply;
        }

        /// <summary>
        /// The body of a successful reply.
        /// </summary>
        public static T Answer<T>(this Backend backend, string command, string body = "")
        {
            PipeData reply = backend.Ask(command, body);
            Assert.True(reply.Success, reply.DataString);
            return Utils.XmlDeserialize<T>(reply.DataString);
        }

        public static string Text(string id)
        {
            return Localization.Instance.GetString(id);
        }
    }
}
