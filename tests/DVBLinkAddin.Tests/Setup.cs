using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DVBLink.Common;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.Pvr;
using Microsoft.MediaCenter.Store;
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

    /// <summary>
    /// A guide of the host's of its own: an enabled device group (the earlier ones are disabled)
    /// with a DVBLink tuner whose background scan is on, its scanned lineup and the main lineup.
    /// </summary>
    class Guide
    {
        private static long last_frequency_ = 474000;
        private readonly Lineup scanned_;

        public readonly Device Tuner;
        public readonly MergedLineup Main;

        public Guide(string tuner_name = "DVBLink tuner 1")
        {
            foreach (DeviceGroup group in new DeviceGroups(Util.DefaultObjectStore))
            {
                group.IsEnabled = false;
            }
            scanned_ = Stored(new Lineup { Name = "Scanned" });
            Tuner = Stored(new Device { Name = tuner_name, ScannedLineup = scanned_ });
            Tuner.ScanDeviceConfig.PeriodicScanOptions = InbandLoaderOptions.Channels;
            Main = Stored(new MergedLineup { Name = "Main" });
            Stored(new DeviceGroup { IsEnabled = true, Devices = new[] { Tuner }, Lineup = Main });
        }

        /// <summary>
        /// A main lineup channel whose primary channel is the tuner's scanned channel.
        /// </summary>
        public MergedChannel AddChannel(string call_sign, int number, ChannelType type = ChannelType.TV)
        {
            Channel tuned = Stored(new Channel { CallSign = call_sign, Lineup = scanned_, Service = Stored(new Service()) });
            tuned.TuningInfos = new[] { new TuningInfo { Device = Tuner, Frequency = ++last_frequency_ } };
            return Stored(new MergedChannel { CallSign = call_sign, Number = number, SubNumber = 1, ChannelType = type, Lineup = Main, PrimaryChannel = tuned });
        }

        public static ScheduleEntry AddEntry(Channel channel, string title, DateTime start, int minutes, string description = null)
        {
            Program program = Stored(new Program { Title = title, Description = description });
            return Stored(new ScheduleEntry(program, channel.Service, start, TimeSpan.FromMinutes(minutes), 1, 1));
        }

        /// <summary>
        /// A guide lineup of a region, with one channel.
        /// </summary>
        public static Channel AddGuideChannel(string lineup_name, string call_sign, int number)
        {
            Lineup lineup = Stored(new Lineup { Name = lineup_name });
            Stored(new Region { Lineups = new[] { lineup } });
            return Stored(new Channel { CallSign = call_sign, Number = number, ChannelType = ChannelType.Standard, Lineup = lineup, Service = Stored(new Service()) });
        }

        public static T Stored<T>(T item) where T : StoredObject
        {
            item.Update();
            return item;
        }
    }

    /// <summary>
    /// The provider stand-in's EPG files for a channel, by the frequency of its tuner channel.
    /// </summary>
    static class ProviderEpg
    {
        public static void Set(Channel tuned, string epg_id, string epg)
        {
            string name = Path.Combine(DataFolder.Provider, tuned.TuningInfos[0].Frequency.ToString());
            File.WriteAllText(name + ".epg_id", epg_id);
            File.WriteAllText(name + ".epg", epg);
        }

        /// <summary>
        /// A dvblink_epg of programs given as (title, UTC start, minutes).
        /// </summary>
        public static string Programs(params Tuple<string, DateTime, int>[] programs)
        {
            MCPrograms list = new MCPrograms();
            list.AddRange(programs.Select(p => new MCProgram { Title = p.Item1, StartTime = Utils.DateTimeToCTime(p.Item2), Duration = p.Item3 * 60 }));
            return Utils.XmlSerialize(list);
        }
    }
}
