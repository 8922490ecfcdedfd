/*
 * Answers pipe requests by working on the host's guide and recorder. Start loads the provider
 * configuration and opens the pipe server, whose events drive a loop of read, answer, disconnect
 * and wait again. RequestProcessing hands each command and body to Execute, which turns the body
 * into the type the command expects, calls one helper and serializes its result. Any exception on
 * that path becomes a failed reply. The helpers share the loaded configuration through
 * LoadedConfig and the host's store through MCDataBaseHelper and MCGuideHelper, while Find,
 * FindOpenRequest and Deserialize turn missing ids and malformed bodies into localized messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Pvr;
using DVBLink.Common;
using DVBLink.Logging;

namespace DVBLinkAddin
{
    /// <summary>
    /// The single background server. It answers the menu's and the TV server's requests on the
    /// pipe, one client at a time, working on the host's guide and recorder and on the provider.
    /// A reply echoes the request's command; a failure carries the localized reason.
    /// </summary>
    public class Backend
    {
        private static readonly string LOG_FILE_NAME = "dvblink_addin.log";
        /// <summary>
        /// The TV server's tuners carry this in their name.
        /// </summary>
        private static readonly string DVBLINK_TUNER_NAME = "DVBLink";

        private AddInHost host_;
        private PipeServer pipe_server_ = null;
        /// <summary>
        /// Created with the object but only usable after Init succeeds; LoadedConfig hands it out
        /// only then.
        /// </summary>
        private DVBLinkConfig config_ = new DVBLinkConfig();
        /// <summary>
        /// Set once from config_.Init in Start. When it is false, every command that needs the
        /// provider fails with the library-load message, while the rest still work.
        /// </summary>
        private bool is_config_loaded_ = false;

        public Backend(AddInHost host)
        {
            host_ = host;
        }

        public void Start()
        {
            Logger.Instance.Init(LOG_FILE_NAME);
            // A failed load is logged but does not stop the pipe from opening, so channel listing,
            // guide search, schedule and recording commands remain available.
            is_config_loaded_ = config_.Init();
            if (!is_config_loaded_)
            {
                Logger.Instance.Write("Unable to load the configuration provider from " + DVBLinkSettings.GetInstallPath());
            }

            // The name that Frontend connects to.
            pipe_server_ = new PipeServer(Constants.DVBLINK_ADDIN_PIPE + Utils.GetPostfix((Dictionary<string, object>)host_.MediaCenterEnvironment.Capabilities), PipeServer.MAX_ALLOWED_SERVER_INSTANCES);
            pipe_server_.Connected += OnConnected;
            pipe_server_.UploadStringCompleted += OnRequest;
            // Starts the cycle: a connection triggers BeginRead, a completed read triggers
            // OnRequest, and OnRequest answers and then waits again.
            pipe_server_.BeginWaitForConnection();
        }

        public void Stop()
        {
            if (pipe_server_ != null)
            {
                pipe_server_.Close();
            }
            // Term is called even when Init failed or Start never ran.
            config_.Term();
        }

        private void OnConnected(object sender, EventArgs e)
        {
            pipe_server_.BeginRead();
        }

        private void OnRequest(object sender, PipeData request)
        {
            // The reply is written before the disconnect, and waiting resumes only afterwards, so
            // one connection carries exactly one request and its answer.
            pipe_server_.Write(RequestProcessing(request));
            pipe_server_.Disconnect();
            pipe_server_.BeginWaitForConnection();
        }

        /// <summary>
        /// Answers one request: PipeData(command, xml, true) on success, or PipeData(command,
        /// localized reason, false).
        /// </summary>
        public PipeData RequestProcessing(PipeData request)
        {
            try
            {
                // Any exception from Execute or its helpers, including the localized ones built by
                // Error, ends up in the catch below.
                return new PipeData(request.Command, Execute(request.Command, request.DataString), true);
            }
            catch (Exception e)
            {
                // The failure is logged with its command, and only the message goes back. For
                // exceptions made by Error this is already localized text; for any other exception
                // it is whatever that exception carries.
                Logger.Instance.Write(request.Command + ": " + e.Message);
                return new PipeData(request.Command, e.Message, false);
            }
        }

        private string Execute(string command, string body)
        {
            // Each case parses the body into the type its command expects, calls one helper and
            // serializes its result. A body that does not parse fails with the invalid-response
            // message, and commands that take no input ignore the body.
            switch (command)
            {
                case Constants.COMMAND_IS_RECORDER:
                    return Utils.XmlSerialize<bool>(LoadedConfig().IsDefaultRecorderSelected());
                case Constants.COMMAND_SET_RECORDER:
                    return Utils.XmlSerialize<bool>(LoadedConfig().SetDefaultRecorder(Deserialize<bool>(body)));
                case Constants.COMMAND_IS_PARENTAL_CONTROL:
                    return Utils.XmlSerialize<bool>(LoadedConfig().IsParentalControlEnabled());
                case Constants.COMMAND_SET_PARENTAL_CONTROL:
                    return Utils.XmlSerialize<bool>(LoadedConfig().EnableParentalControl());
                case Constants.COMMAND_RESET_PARENTAL_CONTROL:
                    return Utils.XmlSerialize<bool>(LoadedConfig().DisableParentalControl(Deserialize<string>(body)));
                case Constants.COMMAND_SYNC_CHANNELS:
                    return Utils.XmlSerialize<bool>(SynchronizeChannels());
                case Constants.COMMAND_GET_CHANNELS:
                    return Utils.XmlSerialize<MCChannels>(GetChannels());
                case Constants.COMMAND_SEARCH_EPG:
                    return Utils.XmlSerialize<ChannelsIdWithPrograms>(SearchEpg(Deserialize<EpgSearcher>(body)));
                case Constants.COMMAND_GET_SCHEDULES:
                    return Utils.XmlSerialize<Schedules>(GetSchedules());
                case Constants.COMMAND_ADD_SCHEDULE:
                    return Utils.XmlSerialize<Schedule>(AddSchedule(Deserialize<Schedule>(body)));
                case Constants.COMMAND_UPDATE_SCHEDULE:
                    return Utils.XmlSerialize<Schedule>(UpdateSchedule(Deserialize<Schedule>(body)));
                case Constants.COMMAND_REMOVE_SCHEDULE:
                    // FindOpenRequest throws the key-not-found message for an unknown or already
                    // complete id, so true is only returned after Cancel has been called.
                    FindOpenRequest(Deserialize<ScheduleRemover>(body).ScheduleID).Cancel();
                    return Utils.XmlSerialize<bool>(true);
                case Constants.COMMAND_GET_RECORDINGS:
                    Deserialize<RecordingsRequest>(body);
                    return Utils.XmlSerialize<MCRecordings>(GetRecordings());
                case Constants.COMMAND_REMOVE_RECORDING:
                    // An id with no stored recording fails with the key-not-found message before
                    // Cancel is reached.
                    Find<Recording>(Deserialize<RecordingRemover>(body).RecordingID).Cancel();
                    return Utils.XmlSerialize<bool>(true);
                default:
                    throw Error(Localization.IDS_DVBLINK_NOT_IMPLEMENTED_MSG);
            }
        }

        /// <summary>
        /// Takes the provider's channels and EPG into the host's guide for every main lineup
        /// channel that a DVBLink tuner receives.
        /// </summary>
        private bool SynchronizeChannels()
        {
            DVBLinkConfig config = LoadedConfig();

            // With no DVBLink tuner found, there is nothing to synchronize, so the whole command
            // fails.
            List<long> devices = MCDataBaseHelper.FindDVBLinkDevices(DVBLINK_TUNER_NAME);
            if (devices.Count == 0)
            {
                throw Error(Localization.IDS_MCE_DEVICES_NOT_FOUND);
            }
            foreach (long device in devices)
            {
                // Background scan is switched off on each DVBLink tuner that has it on; tuners
                // where it is already off are left alone.
                if (MCDataBaseHelper.IsBackgroundScanEnabled(device))
                {
                    MCDataBaseHelper.DisableBackgroundScan(device);
                }
            }

            // The host's lineups go to the provider before its own synchronization runs, and only
            // when the provider says it needs them.
            if (config.IsEPGChannelRequired())
            {
                config.SendWmisChannels(Utils.XmlSerialize<WmisLineups>(GetWmisLineups()));
            }
            // If the provider's synchronization fails, the host's guide is left untouched and the
            // reply is false rather than an error.
            if (!config.SynchronizeChannels())
            {
                return false;
            }

            // Ids of host channels received through the DVBLink tuners; the loop below uses them
            // to decide which merged channels the add-in handles.
            List<long> dvblink_channels = MCDataBaseHelper.GetDVBLinkChannels(devices);
            foreach (long channel_id in MCDataBaseHelper.GetMergedChannels(MCDataBaseHelper.GetMainLineup()))
            {
                MergedChannel merged_channel = MCDataBaseHelper.GetStoredObject<MergedChannel>(channel_id);
                // A channel mapped to a guide channel keeps its tuner channel as first secondary.
                Channel channel = merged_channel.PrimaryChannel;
                bool is_mapped = false;
                // Example: a merged channel whose primary is a guide lineup channel and whose
                // first secondary is a DVBLink channel is treated as mapped and handled through
                // that secondary. A non-DVBLink primary with no secondaries stays as it is and
                // fails the next check.
                if (!dvblink_channels.Contains(channel.Id) && !merged_channel.IsSecondaryChannelListEmpty())
                {
                    channel = merged_channel.SecondaryChannels.First;
                    is_mapped = true;
                }
                if (dvblink_channels.Contains(channel.Id))
                {
                    // The frequency of the channel's tuning on one of the DVBLink tuners is the
                    // key the provider looks the EPG up by.
                    TuningInfo tuning_info = channel.TuningInfos.First(info => devices.Contains(info.Device.Id));
                    string epg_id;
                    string epg;
                    // When the provider has no EPG for that frequency, the channel is left as it
                    // is.
                    if (config.GetChannelEpgInfo(tuning_info.Frequency, out epg_id, out epg))
                    {
                        UpdateChannelEpg(merged_channel, tuning_info.Device.Id, is_mapped, epg_id, epg);
                    }
                }
            }

            MCDataBaseHelper.StartIndexer();
            return true;
        }

        /// <summary>
        /// The provider gives either the channel's programs (dvblink_epg) or the guide lineup's
        /// channel whose guide the channel takes (wmis_channel).
        /// </summary>
        private void UpdateChannelEpg(MergedChannel merged_channel, long device_id, bool is_mapped, string epg_id, string epg)
        {
            // Only the root element's name is read here; the same text is then parsed again as the
            // type that name selects.
            if (Deserialize<XElement>(epg).Name.LocalName == "wmis_channel")
            {
                // A channel already mapped to a guide channel keeps that mapping, so a
                // wmis_channel answer changes nothing for it.
                if (!is_mapped)
                {
                    WmisChannel wmis_channel = Deserialize<WmisChannel>(epg);
                    long lineup_id = MCDataBaseHelper.GetWmisLineups().FirstOrDefault(id => string.Compare(MCDataBaseHelper.GetLineupName(id), wmis_channel.ProviderName, true) == 0);
                    // The tuner is subscribed to the lineup before the channel is pointed at that
                    // lineup's channel.
                    MCGuideHelper.SubscribeDeviceToLineup(device_id, lineup_id);
                    MCGuideHelper.SetWmisChannel(merged_channel, wmis_channel.ProviderName, wmis_channel.ChannelName);
                }
            }
            else
            {
                MCPrograms programs = Deserialize<MCPrograms>(epg);
                if (is_mapped)
                {
                    // A mapped channel loses its guide channel link before the provider's programs
                    // are stored for it.
                    MCGuideHelper.RemoveWmisChannel(merged_channel);
                }
                // When the stored EPG id differs, the data kept for the channel's old service is
                // cleaned up before the new id is stored; an unchanged id only gets its programs
                // updated.
                if (MCGuideHelper.GetEpgChannelId(merged_channel.Id) != epg_id)
                {
                    MCGuideHelper.CleanupDVBLinkService(merged_channel);
                    MCGuideHelper.SetEpgChannelId(merged_channel.Id, epg_id);
                }
                MCGuideHelper.UpdateDVBLinkService(merged_channel, epg_id, programs);
            }
        }

        private WmisLineups GetWmisLineups()
        {
            WmisLineups lineups = new WmisLineups();
            foreach (long lineup_id in MCDataBaseHelper.GetWmisLineups())
            {
                WmisLineup lineup = new WmisLineup { Name = MCDataBaseHelper.GetLineupName(lineup_id), Channels = new MCChannels() };
                foreach (long channel_id in MCDataBaseHelper.GetLineupChannels(lineup_id))
                {
                    lineup.Channels.Add(MCDataBaseHelper.GetChannelParams(channel_id));
                }
                lineups.Add(lineup);
            }
            return lineups;
        }

        private MCChannels GetChannels()
        {
            MCChannels channels = new MCChannels();
            foreach (long channel_id in MCDataBaseHelper.GetMergedChannels(MCDataBaseHelper.GetMainLineup()))
            {
                channels.Add(MCDataBaseHelper.GetChannelParams(channel_id));
            }
            return channels;
        }

        /// <summary>
        /// Without keywords each channel's guide over the range; with keywords the programs found
        /// on each channel's service.
        /// </summary>
        private ChannelsIdWithPrograms SearchEpg(EpgSearcher searcher)
        {
            // Example: an empty ChannelIDs list searches all merged channels of the main lineup,
            // while [5, 7] searches only those two.
            List<long> channel_ids = searcher.ChannelIDs.Count > 0 ? searcher.ChannelIDs : MCDataBaseHelper.GetMergedChannels(MCDataBaseHelper.GetMainLineup());
            DateTime start_time = Utils.CTimeToDateTime(searcher.StartTime);
            DateTime end_time = Utils.CTimeToDateTime(searcher.EndTime);
            Dictionary<long, MCPrograms> found = null;
            // With keywords, a single search covers the whole range and its results are keyed by
            // service id. A null or empty keyword string falls back to reading each channel's
            // guide.
            if (!string.IsNullOrEmpty(searcher.Keywords))
            {
                found = MCGuideHelper.FindEpgData(searcher.Keywords, start_time, end_time, searcher.IsEpgShort);
            }

            ChannelsIdWithPrograms result = new ChannelsIdWithPrograms();
            foreach (long channel_id in channel_ids)
            {
                Channel channel = MCDataBaseHelper.GetStoredObject<Channel>(channel_id);
                // Ids that name no stored channel are skipped rather than failing the request.
                if (channel != null)
                {
                    MCPrograms programs = null;
                    if (found == null)
                    {
                        programs = MCGuideHelper.GetEpgData(channel.Service, start_time, end_time, searcher.IsEpgShort);
                    }
                    else
                    {
                        // A channel with no matches leaves programs null, and the check below then
                        // drops it.
                        found.TryGetValue(channel.Service.Id, out programs);
                    }
                    // Only channels with at least one program appear in the result, so a search
                    // that finds nothing gives an empty list.
                    if (programs != null && programs.Count > 0)
                    {
                        result.Add(new ChannelIdWithProgram(channel_id, programs));
                    }
                }
            }
            return result;
        }

        private Schedules GetSchedules()
        {
            Schedules schedules = new Schedules();
            using (Requests requests = new Requests(MCDataBaseHelper.MCObjectStore))
            {
                // Complete requests are left out; every other request becomes a schedule.
                foreach (Request request in requests.Where(r => !r.Complete))
                {
                    Schedule schedule;
                    ManualRequest manual = request as ManualRequest;
                    if (manual != null)
                    {
                        // Manual requests carry their own title and time: the start as C time and
                        // the duration truncated to whole seconds.
                        schedule = new Schedule(new ManualSchedule(manual.Channel.Id, manual.Title, Utils.DateTimeToCTime(manual.StartTime), (long)manual.Duration.TotalSeconds));
                    }
                    else
                    {
                        // Every other request is reported as by-EPG, with IsRecurring as the
                        // repeat flag that AddSchedule turns back into a series request.
                        schedule = new Schedule(new ByEpgSchedule(request.Channel.Id, request.ScheduleEntry.Id, request.IsRecurring));
                    }
                    // The request id is the schedule id that the update and remove commands send
                    // back.
                    schedule.ScheduleID = request.Id;
                    schedules.Add(schedule);
                }
            }
            return schedules;
        }

        /// <summary>
        /// Makes the recorder request that the schedule describes, with the host's recording
        /// settings, and returns the schedule with the request's id.
        /// </summary>
        private Schedule AddSchedule(Schedule schedule)
        {
            Request request;
            if (schedule.IsByEpg)
            {
                // Find throws the key-not-found message for an unknown program or channel, before
                // any request is built.
                ScheduleEntry entry = Find<ScheduleEntry>(schedule.ByEpg.ProgramID);
                Channel channel = Find<Channel>(schedule.ByEpg.ChannelID);
                // A repeating schedule becomes a series request that uses the host's any-channel,
                // any-time and show-type settings; any other by-EPG schedule becomes a one-time
                // request for that entry.
                if (schedule.ByEpg.IsRepeat)
                {
                    SeriesRequest series = new SeriesRequest(entry, channel);
                    series.AnyChannel = RecordingSettings.IsAnyChannel;
                    series.AnyTime = RecordingSettings.IsSeriesAtAnyTime;
                    series.ShowTypes = RecordingSettings.AllowedShowTypes;
                    request = series;
                }
                else
                {
                    request = new OneTimeRequest(entry, channel);
                }
            }
            else if (schedule.IsManual)
            {
                string title = schedule.Manual.Title;
                if (string.IsNullOrEmpty(title))
                {
                    title = Localization.Instance.GetString(Localization.IDS_MANUAL_RECORDING);
                }
                request = new ManualRequest(Utils.CTimeToDateTime(schedule.Manual.StartTime), TimeSpan.FromSeconds(schedule.Manual.Duration), Find<Channel>(schedule.Manual.ChannelID), title);
            }
            else
            {
                throw Error(Localization.IDS_DVBLINK_INVALID_RESPONSE_MSG);
            }

            // Paddings, keep length and language come from the host's recording settings for every
            // kind of request.
            request.PrePadding = RecordingSettings.PrePadding;
            request.PostPadding = RecordingSettings.PostPadding;
            // (KeepLength)(-1) means the host has no setting.
            KeepLength keep_until = RecordingSettings.KeepUntil;
            if (keep_until != unchecked((KeepLength)(-1)))
            {
                request.KeepLength = keep_until;
            }
            request.AnyLanguage = RecordingSettings.IsAnyLanguage;
            request.Schedule();

            // The caller's schedule object is returned with its ScheduleID set to the new
            // request's id.
            schedule.ScheduleID = request.Id;
            return schedule;
        }

        /// <summary>
        /// The new request is made first, so a body that fails leaves the old one in place.
        /// </summary>
        private Schedule UpdateSchedule(Schedule schedule)
        {
            // The old request is looked up first, so an unknown or complete id fails before
            // anything new is created.
            Request request = FindOpenRequest(schedule.ScheduleID);
            Schedule result = AddSchedule(schedule);
            // The result carries the new request's id, so a client must use that id for later
            // updates and removals.
            request.Cancel();
            return result;
        }

        private MCRecordings GetRecordings()
        {
            MCRecordings result = new MCRecordings();
            using (Recordings recordings = new Recordings(MCDataBaseHelper.MCObjectStore))
            {
                // Cancelled recordings are left out; every other state is listed.
                foreach (Recording recording in recordings.Where(r => r.State != RecordingState.Cancelled))
                {
                    MCRecording item = new MCRecording();
                    item.RecordingID = recording.Id;
                    item.ScheduleID = recording.Request.Id;
                    item.ChannelID = recording.Request.Channel.Id;
                    item.IsActive = recording.State == RecordingState.Recording;
                    if (recording.ScheduleEntry != null)
                    {
                        item.Program = MCGuideHelper.GetProgramInfo(recording.ScheduleEntry.Id);
                    }
                    result.Add(item);
                }
            }
            return result;
        }

        private Request FindOpenRequest(long request_id)
        {
            Request request = Find<Request>(request_id);
            // A complete request is reported with the same not-found message as a missing one.
            if (request.Complete)
            {
                throw Error(Localization.IDS_DVBLINK_KEY_NOT_FOUND_MSG);
            }
            return request;
        }

        private static T Find<T>(long object_id) where T : class
        {
            // A null from the store becomes the key-not-found message, so callers never receive
            // null.
            T result = MCDataBaseHelper.GetStoredObject<T>(object_id);
            if (result == null)
            {
                throw Error(Localization.IDS_DVBLINK_KEY_NOT_FOUND_MSG);
            }
            return result;
        }

        private static T Deserialize<T>(string xml)
        {
            try
            {
                // Any exception from the serializer is replaced by the invalid-response message,
                // and its own text is not passed on.
                return Utils.XmlDeserialize<T>(xml);
            }
            catch (Exception)
            {
                throw Error(Localization.IDS_DVBLINK_INVALID_RESPONSE_MSG);
            }
        }

        private DVBLinkConfig LoadedConfig()
        {
            // Every provider command goes through here, so a failed Init shows up as the
            // library-load message on each such request.
            if (!is_config_loaded_)
            {
                throw Error(Localization.IDS_DVBLINK_LIB_LOAD_FAILED_MSG);
            }
            return config_;
        }

        private static Exception Error(string string_id)
        {
            // The exception is returned, not thrown, so callers write throw Error(...); the string
            // id is looked up in the current localization.
            return new Exception(Localization.Instance.GetString(string_id));
        }
    }
}
