/*
 * Adds, lists, updates and removes schedules and recordings through a started backend, working
 * against the host's recorder and guide. Each instance starts a backend and builds a guide with
 * one channel holding a 90-minute Film entry at 20:00 on DAY. The helpers wrap add or update,
 * get_schedules and get_recordings, so a failed reply fails the test at once. The series test
 * writes recording defaults into a settings key first, then reads the stored series request back
 * from the object store under the schedule id. AssertFails compares a failing reply with the
 * localized text for the given id.
 */
using System;
using System.Linq;
using DVBLink.Common;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Pvr;
using Xunit;

namespace DVBLinkAddin.Tests
{
    /// <summary>
    /// Schedules and recordings through the host's recorder.
    /// </summary>
    public class ScheduleTests
    {
        private static readonly DateTime DAY = new DateTime(2030, 3, 1);
        /// <summary>
        /// Settings key that holds the recording defaults, which SeriesTakesTheRecordingSettings
        /// writes before it adds a series.
        /// </summary>
        private const string SETTINGS_PATH = @"Software\Microsoft\Windows\CurrentVersion\Media Center\Settings\VideoSettings";
        private readonly Backend backend_ = DataFolder.StartBackend();
        /// <summary>
        /// Building a new Guide disables the device groups of earlier tests, so this channel's
        /// group is the enabled one.
        /// </summary>
        private readonly MergedChannel channel_ = new Guide().AddChannel("One", 1);
        private readonly ScheduleEntry film_;

        public ScheduleTests()
        {
            film_ = Guide.AddEntry(channel_, "Film", DAY.AddHours(20), 90);
        }

        /// <summary>
        /// Add and update send the same serialized Schedule and differ only in the command.
        /// </summary>
        private Schedule Add(Schedule schedule, string command = Constants.COMMAND_ADD_SCHEDULE)
        {
            return backend_.Answer<Schedule>(command, Utils.XmlSerialize(schedule));
        }

        private Schedules Schedules()
        {
            return backend_.Answer<Schedules>(Constants.COMMAND_GET_SCHEDULES);
        }

        private MCRecordings Recordings()
        {
            return backend_.Answer<MCRecordings>(Constants.COMMAND_GET_RECORDINGS, Utils.XmlSerialize(new RecordingsRequest()));
        }

        private void AssertFails(string command, string body, string text_id)
        {
            PipeData reply = backend_.Ask(command, body);
            Assert.False(reply.Success);
            Assert.Equal(DataFolder.Text(text_id), reply.DataString);
        }

        [Fact]
        public void ScheduleByEpgIsListedAndRecorded()
        {
            // No third argument is given, so this is a single recording and not a repeat.
            long id = Add(new Schedule(new ByEpgSchedule(channel_.Id, film_.Id))).ScheduleID;

            Schedule listed = Schedules().Single(s => s.ScheduleID == id);
            Assert.Equal(channel_.Id, listed.ByEpg.ChannelID);
            Assert.Equal(film_.Id, listed.ByEpg.ProgramID);
            Assert.False(listed.ByEpg.IsRepeat);
            MCRecording recording = Recordings().Single(r => r.ScheduleID == id);
            Assert.Equal(channel_.Id, recording.ChannelID);
            Assert.False(recording.IsActive);
            Assert.Equal("Film", recording.Program.Title);
            Assert.True(recording.Program.IsRecord);
            Assert.False(recording.Program.IsRepeatRecord);
        }

        [Fact]
        public void SeriesTakesTheRecordingSettings()
        {
            Settings settings = new Settings(SETTINGS_PATH);
            // Paddings are given in seconds. The pre-padding comes back negated, so 120 becomes
            // minus two minutes, while the post-padding of 300 becomes plus five minutes.
            settings.SetValue("RecordingSoftPrePadding", 120);
            settings.SetValue("RecordingSoftPostPadding", 300);
            settings.SetValue("RecordingKeepUntil", "untilwatched");
            settings.SetValue("RecordingAnyLanguage", 1);
            settings.SetValue("RecordingSeriesOnAnyChannel", 1);
            // The comma-separated names combine into the flags RunType.FirstRun | RunType.Live.
            settings.SetValue("RecordingAllowedShowTypes", "FirstRun, Live");

            // The third argument true makes the schedule a series, which is listed with IsRepeat
            // set.
            long id = Add(new Schedule(new ByEpgSchedule(channel_.Id, film_.Id, true))).ScheduleID;

            Assert.True(Schedules().Single(s => s.ScheduleID == id).ByEpg.IsRepeat);
            Assert.True(Recordings().Single(r => r.ScheduleID == id).Program.IsRepeatRecord);
            // The object store is indexed by the schedule id, and the object stored there is the
            // SeriesRequest built for the series.
            SeriesRequest request = (SeriesRequest)Util.DefaultObjectStore[id];
            Assert.Equal(TimeSpan.FromMinutes(-2), request.PrePadding);
            Assert.Equal(TimeSpan.FromMinutes(5), request.PostPadding);
            Assert.Equal(KeepLength.UntilWatched, request.KeepLength);
            Assert.True(request.AnyLanguage);
            Assert.True(request.AnyChannel);
            // No setting is written for AnyTime, so it stays false.
            Assert.False(request.AnyTime);
            Assert.Equal(RunType.FirstRun | RunType.Live, request.ShowTypes);
        }

        [Fact]
        public void ManualScheduleWithoutTitleGetsTheManualRecordingTitle()
        {
            long start = Utils.DateTimeToCTime(DAY.AddHours(6));
            // The title is empty, the start is 06:00 on DAY and the duration is 1800 seconds,
            // which is 30 minutes.
            long id = Add(new Schedule(new ManualSchedule(channel_.Id, "", start, 1800))).ScheduleID;

            ManualSchedule listed = Schedules().Single(s => s.ScheduleID == id).Manual;
            Assert.Equal("Manual recording", listed.Title);
            Assert.Equal(channel_.Id, listed.ChannelID);
            Assert.Equal(start, listed.StartTime);
            Assert.Equal(1800, listed.Duration);
            // A manual recording is not tied to a guide program, so its Program is null.
            Assert.Null(Recordings().Single(r => r.ScheduleID == id).Program);
        }

        [Fact]
        public void RemovedSchedulesAndRecordingsDisappear()
        {
            long first = Add(new Schedule(new ByEpgSchedule(channel_.Id, film_.Id))).ScheduleID;
            long second = Add(new Schedule(new ByEpgSchedule(channel_.Id, Guide.AddEntry(channel_, "Quiz", DAY.AddHours(22), 30).Id))).ScheduleID;

            // The first schedule is removed by schedule id, and the second schedule's recording is
            // removed by recording id.
            Assert.True(backend_.Answer<bool>(Constants.COMMAND_REMOVE_SCHEDULE, Utils.XmlSerialize(new ScheduleRemover { ScheduleID = first })));
            long recording = Recordings().Single(r => r.ScheduleID == second).RecordingID;
            Assert.True(backend_.Answer<bool>(Constants.COMMAND_REMOVE_RECORDING, Utils.XmlSerialize(new RecordingRemover { RecordingID = recording })));

            Assert.DoesNotContain(Schedules(), s => s.ScheduleID == first);
            Assert.DoesNotContain(Recordings(), r => r.ScheduleID == first || r.ScheduleID == second);
            // Removing the first schedule also clears the Film entry's IsRecord flag in the guide.
            Assert.False(MCGuideHelper.GetProgramInfo(film_.Id).IsRecord);
        }

        [Fact]
        public void UpdateReplacesTheSchedule()
        {
            long old_id = Add(new Schedule(new ByEpgSchedule(channel_.Id, film_.Id))).ScheduleID;
            ScheduleEntry quiz = Guide.AddEntry(channel_, "Quiz", DAY.AddHours(22), 30);
            Schedule update = new Schedule(new ByEpgSchedule(channel_.Id, quiz.Id)) { ScheduleID = old_id };

            // The update returns a new schedule id, and the old id no longer appears in the list.
            long new_id = Add(update, Constants.COMMAND_UPDATE_SCHEDULE).ScheduleID;

            Schedules schedules = Schedules();
            Assert.DoesNotContain(schedules, s => s.ScheduleID == old_id);
            Assert.Equal(quiz.Id, schedules.Single(s => s.ScheduleID == new_id).ByEpg.ProgramID);
            Assert.Equal("Quiz", Recordings().Single(r => r.ScheduleID == new_id).Program.Title);
        }

        [Fact]
        public void UnknownIdsAreNotFound()
        {
            long removed = Add(new Schedule(new ByEpgSchedule(channel_.Id, film_.Id))).ScheduleID;
            backend_.Answer<bool>(Constants.COMMAND_REMOVE_SCHEDULE, Utils.XmlSerialize(new ScheduleRemover { ScheduleID = removed }));

            // The id 987654321 matches no program here and no channel on the next line. Both give
            // the not-found text, and so do updating or removing a schedule that is gone.
            AssertFails(Constants.COMMAND_ADD_SCHEDULE, Utils.XmlSerialize(new Schedule(new ByEpgSchedule(channel_.Id, 987654321))), Localization.IDS_DVBLINK_KEY_NOT_FOUND_MSG);
            AssertFails(Constants.COMMAND_ADD_SCHEDULE, Utils.XmlSerialize(new Schedule(new ByEpgSchedule(987654321, film_.Id))), Localization.IDS_DVBLINK_KEY_NOT_FOUND_MSG);
            AssertFails(Constants.COMMAND_UPDATE_SCHEDULE, Utils.XmlSerialize(new Schedule(new ByEpgSchedule(channel_.Id, film_.Id)) { ScheduleID = removed }), Localization.IDS_DVBLINK_KEY_NOT_FOUND_MSG);
            AssertFails(Constants.COMMAND_REMOVE_SCHEDULE, Utils.XmlSerialize(new ScheduleRemover { ScheduleID = 987654321 }), Localization.IDS_DVBLINK_KEY_NOT_FOUND_MSG);
            // The film's entry id is used as a recording id, which matches no recording.
            AssertFails(Constants.COMMAND_REMOVE_RECORDING, Utils.XmlSerialize(new RecordingRemover { RecordingID = film_.Id }), Localization.IDS_DVBLINK_KEY_NOT_FOUND_MSG);
        }

        [Fact]
        public void ScheduleWithNeitherPartIsInvalid()
        {
            // A ByEpg part with program id 0 gives the invalid-response text rather than
            // not-found.
            AssertFails(Constants.COMMAND_ADD_SCHEDULE, Utils.XmlSerialize(new Schedule(new ByEpgSchedule(channel_.Id, 0))), Localization.IDS_DVBLINK_INVALID_RESPONSE_MSG);
        }
    }
}
