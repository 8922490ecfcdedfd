// Stand-in for the Media Center host's recorder library (namespace Microsoft.MediaCenter.Pvr): the
// default store, the host's settings, and a plain recorder. A scheduled request makes one recording
// (state Scheduled) and one requested program (WillRecord) on its schedule entry's program content;
// cancelling a request completes it and cancels its recordings. No tuner conflicts are resolved.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Store;

namespace Microsoft.MediaCenter.Pvr
{
    public static class Util
    {
        public static ObjectStore DefaultObjectStore { get; } = new ObjectStore();
    }

    public enum KeepLength
    {
        UntilSpaceNeeded,
        UntilWatched,
        Forever
    }

    [Flags]
    public enum RunType
    {
        None = 0,
        FirstRun = 1,
        Rerun = 2,
        Live = 4
    }

    public enum RecordingState
    {
        Scheduled,
        Recording,
        Partial,
        Completed,
        Cancelled
    }

    public class Setting<T>
    {
        public Setting(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    /// <summary>
    /// The host's settings under one path, kept in memory for the process.
    /// </summary>
    public class Settings
    {
        private static readonly Dictionary<string, object> values_ = new Dictionary<string, object>();
        private readonly string path_;

        public Settings(string path)
        {
            path_ = path;
        }

        public void SetValue(string name, object value)
        {
            values_[path_ + "\\" + name] = value;
        }

        /// <summary>
        /// Null when the value is missing or of another type.
        /// </summary>
        public Setting<T?> Value<T>(string name) where T : struct
        {
            object value;
            values_.TryGetValue(path_ + "\\" + name, out value);
            return new Setting<T?>(value as T?);
        }

        public Setting<T?> Value<T>(string name, T default_value) where T : struct
        {
            return new Setting<T?>(Value<T>(name).Value ?? default_value);
        }

        public Setting<string> String(string name)
        {
            object value;
            values_.TryGetValue(path_ + "\\" + name, out value);
            return new Setting<string>(value as string);
        }
    }

    /// <summary>
    /// What the recorder keeps for one schedule entry: the recordings made on it and their
    /// requested programs.
    /// </summary>
    public class ProgramContent
    {
        private readonly ScheduleEntry entry_;

        internal ProgramContent(ScheduleEntry entry)
        {
            entry_ = entry;
        }

        public Recordings Recordings
        {
            get { return new Recordings(Util.DefaultObjectStore, () => new Recordings(Util.DefaultObjectStore).Where(r => r.ScheduleEntry == entry_)); }
        }

        public IEnumerable<RequestedProgram> RequestedPrograms
        {
            get { return Recordings.Select(r => r.RequestedProgram); }
        }
    }

    public abstract class Request : StoredObject
    {
        protected Request(ScheduleEntry entry, Channel channel)
        {
            ScheduleEntry = entry;
            Channel = channel;
        }

        /// <summary>
        /// The entry the request was made on; null for a manual request.
        /// </summary>
        public ScheduleEntry ScheduleEntry { get; }
        public Channel Channel { get; }
        public bool Complete { get; private set; }
        public virtual bool IsRecurring { get { return false; } }
        public TimeSpan PrePadding { get; set; }
        public TimeSpan PostPadding { get; set; }
        public KeepLength KeepLength { get; set; }
        public bool AnyLanguage { get; set; }

        public IEnumerable<Recording> Recordings
        {
            get { return new Recordings(ObjectStore).Where(r => r.Request == this); }
        }

        /// <summary>
        /// Stores the request and makes its recording.
        /// </summary>
        public void Schedule()
        {
            Update();
            RequestedProgram requested = new RequestedProgram { Request = this, WillRecord = true };
            requested.Update();
            Recording recording = new Recording { Request = this, RequestedProgram = requested, ScheduleEntry = ScheduleEntry };
            recording.Update();
            if (ScheduleEntry != null && ScheduleEntry.ProgramContent == null)
            {
                ScheduleEntry.ProgramContent = new ProgramContent(ScheduleEntry);
            }
        }

        public void Cancel()
        {
            Complete = true;
            foreach (Recording recording in Recordings)
            {
                recording.Cancel();
            }
        }
    }

    public class OneTimeRequest : Request
    {
        public OneTimeRequest(ScheduleEntry entry, Channel channel)
            : base(entry, channel)
        {
        }
    }

    public class SeriesRequest : Request
    {
        public SeriesRequest(ScheduleEntry entry, Channel channel)
            : base(entry, channel)
        {
        }

        public override bool IsRecurring { get { return true; } }
        public bool AnyChannel { get; set; }
        public bool AnyTime { get; set; }
        public RunType ShowTypes { get; set; }
    }

    public class ManualRequest : Request
    {
        public ManualRequest(DateTime start_time, TimeSpan duration, Channel channel, string title)
            : base(null, channel)
        {
            StartTime = start_time;
            Duration = duration;
            Title = title;
        }

        public DateTime StartTime { get; }
        public TimeSpan Duration { get; }
        public string Title { get; }
    }

    public class Requests : StoredObjects<Request>
    {
        public Requests(ObjectStore store)
            : base(store)
        {
        }
    }

    public class RequestedProgram : StoredObject
    {
        public Request Request { get; set; }
        public bool WillRecord { get; set; }
    }

    public class Recording : StoredObject
    {
        public Request Request { get; set; }
        public RequestedProgram RequestedProgram { get; set; }
        public ScheduleEntry ScheduleEntry { get; set; }
        public RecordingState State { get; set; }

        public void Cancel()
        {
            State = RecordingState.Cancelled;
            RequestedProgram.WillRecord = false;
        }
    }

    public class Recordings : StoredObjects<Recording>
    {
        public Recordings(ObjectStore store)
            : base(store)
        {
        }

        internal Recordings(ObjectStore store, Func<IEnumerable<Recording>> items)
            : base(store, items)
        {
        }

        /// <summary>
        /// Recordings carry no tags here, so that is all of them.
        /// </summary>
        public IEnumerable<Recording> HavingNoTags()
        {
            return this;
        }
    }
}
