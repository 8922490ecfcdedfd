// Stand-in for the Media Center host's guide library (namespace Microsoft.MediaCenter.Guide): tuners,
// lineups, channels, services, schedule entries and programs kept in the in-memory store. Plain:
// no real merging of lineups, and the search index is not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.MediaCenter.Pvr;
using Microsoft.MediaCenter.Store;

namespace Microsoft.MediaCenter.Guide
{
    [Flags]
    public enum InbandLoaderOptions
    {
        None = 0,
        Channels = 1,
        Guide = 2
    }

    public enum ChannelType
    {
        TV,
        Radio,
        TVRadio,
        BroadcastData,
        Other,
        Undefined,
        Standard
    }

    public class DeviceGroup : StoredObject
    {
        public bool IsEnabled { get; set; }
        public Device[] Devices { get; set; } = new Device[0];
        public MergedLineup Lineup { get; set; }
    }

    public class DeviceGroups : StoredObjects<DeviceGroup>
    {
        public DeviceGroups(ObjectStore store)
            : base(store)
        {
        }
    }

    public class ScanDeviceConfig : StoredObject
    {
        public InbandLoaderOptions PeriodicScanOptions { get; set; }
    }

    public class Device : StoredObject
    {
        public string Name { get; set; }
        public ScanDeviceConfig ScanDeviceConfig { get; set; } = new ScanDeviceConfig();
        public Lineup ScannedLineup { get; set; }
        public Lineup[] WmisLineups { get; private set; }

        public void SubscribeToWmisLineup(Lineup lineup)
        {
            WmisLineups = (WmisLineups ?? new Lineup[0]).Union(new[] { lineup }).ToArray();
        }
    }

    public class Region : StoredObject
    {
        public Lineup[] Lineups { get; set; }
    }

    public class Regions : StoredObjects<Region>
    {
        public Regions(ObjectStore store)
            : base(store)
        {
        }
    }

    public class Lineup : StoredObject
    {
        public string Name { get; set; }
        public MergedLineup PrimaryProvider { get; set; }
        public MergedLineup SecondaryProvider { get; set; }

        /// <summary>
        /// The stored channels whose Lineup is this one.
        /// </summary>
        public Channel[] GetChannels()
        {
            return new StoredObjects<Channel>(ObjectStore).Where(c => c.Lineup == this).ToArray();
        }
    }

    public class MergedLineup : Lineup
    {
        public List<Channel> GetGridChannels()
        {
            return GetChannels().ToList();
        }

        public void FullMerge(bool force)
        {
        }
    }

    public class TuningInfo
    {
        public Device Device { get; set; }
        public long Frequency { get; set; }
    }

    public class Channel : StoredObject
    {
        public string CallSign { get; set; }
        public int Number { get; set; }
        public int SubNumber { get; set; }
        public int OriginalNumber { get; set; }
        public int OriginalSubNumber { get; set; }
        public ChannelType ChannelType { get; set; }
        public TuningInfo[] TuningInfos { get; set; }
        public Lineup Lineup { get; set; }
        public virtual Service Service { get; set; }
    }

    /// <summary>
    /// A channel of a merged lineup. Its guide comes from its primary channel's service.
    /// </summary>
    public class MergedChannel : Channel
    {
        private readonly List<Channel> secondary_channels_ = new List<Channel>();

        public Channel PrimaryChannel { get; set; }

        public StoredObjects<Channel> SecondaryChannels
        {
            get { return new StoredObjects<Channel>(ObjectStore, () => secondary_channels_); }
        }

        public override Service Service
        {
            get { return PrimaryChannel != null ? PrimaryChannel.Service : base.Service; }
        }

        public bool IsSecondaryChannelListEmpty()
        {
            return secondary_channels_.Count == 0;
        }

        public void AddSecondaryChannel(Channel channel)
        {
            secondary_channels_.Add(channel);
        }

        public void RemoveSecondaryChannel(Channel channel)
        {
            secondary_channels_.Remove(channel);
        }

        public void FullMerge()
        {
        }
    }

    public class Service : StoredObject
    {
        public DateTime ScheduleEndTime { get; set; }

        /// <summary>
        /// The entries on this service, by start time.
        /// </summary>
        public ScheduleEntries ScheduleEntries
        {
            get { return new ScheduleEntries(ObjectStore, () => new ScheduleEntries(ObjectStore).Where(e => e.Service == this)); }
        }

        /// <summary>
        /// The entries that overlap start_time to end_time.
        /// </summary>
        public ScheduleEntry[] GetScheduleEntriesBetween(DateTime start_time, DateTime end_time)
        {
            return ScheduleEntries.Where(e => e.StartTime < end_time && e.EndTime > start_time).ToArray();
        }
    }

    public class ScheduleEntry : StoredObject
    {
        public ScheduleEntry()
        {
        }

        /// <summary>
        /// In this stub part and parts are dropped, so the entry keeps no part numbering, unlike
        /// the host's library, whose schedule entries keep their part and count of parts.
        /// </summary>
        public ScheduleEntry(Program program, Service service, DateTime startTime, TimeSpan duration, int part, int parts)
        {
            Program = program;
            Service = service;
            StartTime = startTime;
            Duration = duration;
        }

        public Program Program { get; set; }
        public Service Service { get; set; }
        public DateTime StartTime { get; set; }
        public TimeSpan Duration { get; set; }
        public DateTime EndTime { get { return StartTime + Duration; } }
        public bool IsHdtv { get; set; }
        public bool IsPremiere { get; set; }
        public bool IsRepeatFlag { get; set; }
        public bool IsRepeat { get { return IsRepeatFlag; } }

        /// <summary>
        /// What the recorder keeps for this entry; null until a request is made on it.
        /// </summary>
        public ProgramContent ProgramContent { get; internal set; }

        public void Unlock()
        {
        }
    }

    public class ScheduleEntries : StoredObjects<ScheduleEntry>
    {
        public ScheduleEntries(ObjectStore store)
            : base(store, () => store.Objects.OfType<ScheduleEntry>().OrderBy(e => e.StartTime))
        {
        }

        internal ScheduleEntries(ObjectStore store, Func<IEnumerable<ScheduleEntry>> items)
            : base(store, items)
        {
        }
    }

    public class Program : StoredObject
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string EpisodeTitle { get; set; }
        public string Actors { get; set; }
        public string Directors { get; set; }
        public string GuestActors { get; set; }
        public string Producers { get; set; }
        public string Writers { get; set; }
        public string Language { get; set; }
        public List<Keyword> Keywords { get; } = new List<Keyword>();
        public GuideImage GuideImage { get; set; }
        public int Year { get; set; }
        public int EpisodeNumber { get; set; }
        public int SeasonNumber { get; set; }
        public int HalfStars { get; set; }
        public DateTime OriginalAirdate { get; set; }
        public SeriesInfo Series { get; set; }
        public bool IsSeries { get; set; }
        public bool IsAction { get; set; }
        public bool HasAdult { get; set; }
        public bool IsComedy { get; set; }
        public bool IsDocumentary { get; set; }
        public bool IsDrama { get; set; }
        public bool IsEducational { get; set; }
        public bool IsHorror { get; set; }
        public bool IsKids { get; set; }
        public bool IsMovie { get; set; }
        public bool IsMusic { get; set; }
        public bool IsNews { get; set; }
        public bool IsReality { get; set; }
        public bool IsRomance { get; set; }
        public bool IsSerial { get; set; }
        public bool IsScienceFiction { get; set; }
        public bool IsSoap { get; set; }
        public bool IsSpecial { get; set; }
        public bool IsSports { get; set; }
        public bool IsThriller { get; set; }

        public ScheduleEntries ScheduleEntries
        {
            get { return new ScheduleEntries(ObjectStore, () => new ScheduleEntries(ObjectStore).Where(e => e.Program == this)); }
        }

        /// <summary>
        /// The keys that point at this program.
        /// </summary>
        public UIds UIds
        {
            get { return new UIds(ObjectStore, () => ObjectStore.UIds.Where(u => u.Target == this)); }
        }
    }

    public class Programs : StoredObjects<Program>
    {
        public Programs(ObjectStore store)
            : base(store)
        {
        }

        /// <summary>
        /// Programs whose title, episode title or description holds the text, in any case.
        /// </summary>
        public IEnumerable<Program> WithSearchableFieldsContaining(string text)
        {
            return this.Where(p => new[] { p.Title, p.EpisodeTitle, p.Description }.Any(
                field => field != null && field.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
        }
    }

    public class GuideImage : StoredObject
    {
        public string ImageUrl { get; set; }
    }

    public class Keyword : StoredObject
    {
        public string Word { get; set; }
    }

    public class Keywords : StoredObjects<Keyword>
    {
        public Keywords(ObjectStore store)
            : base(store)
        {
        }

        public Keyword FindOrCreate(string word)
        {
            return FindOrAdd(k => k.Word == word, () => new Keyword { Word = word });
        }
    }

    public class SeriesInfo : StoredObject
    {
        public string Title { get; set; }
    }

    public class SeriesInfos : StoredObjects<SeriesInfo>
    {
        public SeriesInfos(ObjectStore store)
            : base(store)
        {
        }

        public SeriesInfo FindOrCreateSeriesInfo(string title, bool create)
        {
            return create ? FindOrAdd(s => s.Title == title, () => new SeriesInfo { Title = title }) : this.FirstOrDefault(s => s.Title == title);
        }
    }

    public class Person : StoredObject
    {
        public string Name { get; set; }
    }

    public class People : StoredObjects<Person>
    {
        public People(ObjectStore store)
            : base(store)
        {
        }

        public Person FindOrCreate(string name)
        {
            return FindOrAdd(p => p.Name == name, () => new Person { Name = name });
        }
    }

    /// <summary>
    /// A person's part in a program.
    /// </summary>
    public class ProgramRole : StoredObject
    {
        public Person Person { get; set; }
        public Program Program { get; set; }
    }

    public class ActorRole : ProgramRole
    {
    }

    public class DirectorRole : ProgramRole
    {
    }

    public class GuestActorRole : ProgramRole
    {
    }

    public class ProducerRole : ProgramRole
    {
    }

    public class WriterRole : ProgramRole
    {
    }

    /// <summary>
    /// The host's search index. Nothing is indexed here, so a notice has nothing to start.
    /// </summary>
    public class WDSHelper : IDisposable
    {
        public void NotifyIndexerItemsChanged()
        {
        }

        public void Dispose()
        {
        }
    }
}
