/*
 * Runs sync_channels against the host's guide after ProviderEpg.Set writes the provider's EPG
 * files for a tuner channel. It then checks the schedule entries, actor roles, images and channel
 * mapping left in the store. Repeated syncs check that a changed program is taken over and that a
 * new EPG id replaces the old entries. They also check that a guide-channel answer makes a guide
 * lineup channel primary until the provider gives EPG for the tuner channel.
 */
using System;
using System.IO;
using System.Linq;
using DVBLink.Common;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Pvr;
using Microsoft.MediaCenter.Store;
using Xunit;
using static DVBLinkAddin.Tests.ProviderEpg;

namespace DVBLinkAddin.Tests
{
    /// <summary>
    /// sync_channels: the provider's channels and EPG into the host's guide.
    /// </summary>
    public class SyncTests
    {
        /// <summary>
        /// This is midnight UTC of the next day, computed once per run. For example, AddHours(18.5)
        /// is 18:30 UTC.
        /// </summary>
        private static readonly DateTime TOMORROW = DateTime.UtcNow.Date.AddDays(1);
        private readonly Backend backend_ = DataFolder.StartBackend();
        private readonly Guide guide_ = new Guide();

        private bool Sync()
        {
            // Answer fails the test when the reply is unsuccessful, so this returns only the
            // deserialized bool of a successful sync.
            return backend_.Answer<bool>(Constants.COMMAND_SYNC_CHANNELS);
        }

        private static string[] Titles(Channel channel)
        {
            // The titles come in the order the service enumerates its entries.
            return channel.Service.ScheduleEntries.Select(e => e.Program.Title).ToArray();
        }

        [Fact]
        public void SyncTakesTheProviderEpgIntoTheGuide()
        {
            MergedChannel channel = guide_.AddChannel("One", 1);
            // Set names both files after the tuner channel's frequency, which AddChannel makes
            // unique for each channel.
            Set(channel.PrimaryChannel, "epg-one", Programs(Tuple.Create("News", TOMORROW.AddHours(18), 30), Tuple.Create("Film", TOMORROW.AddHours(18.5), 90)));

            Assert.True(Sync());

            ScheduleEntry[] entries = channel.Service.ScheduleEntries.ToArray();
            Assert.Equal(new[] { "News", "Film" }, entries.Select(e => e.Program.Title));
            Assert.Equal(TOMORROW.AddHours(18.5), entries[1].StartTime);
            Assert.Equal(TimeSpan.FromMinutes(90), entries[1].Duration);
            // The Guide constructor turned periodic channel scanning on, and the sync turns it
            // off.
            Assert.Equal(InbandLoaderOptions.None, guide_.Tuner.ScanDeviceConfig.PeriodicScanOptions);
        }

        [Fact]
        public void NextSyncUpdatesAChangedProgram()
        {
            MergedChannel channel = guide_.AddChannel("One", 1);
            Set(channel.PrimaryChannel, "epg-one", Programs(Tuple.Create("News", TOMORROW.AddHours(18), 30), Tuple.Create("Film", TOMORROW.AddHours(18.5), 90)));
            Assert.True(Sync());

            // The EPG id is the same, while the title of the first program and the duration of the
            // second program change.
            Set(channel.PrimaryChannel, "epg-one", Programs(Tuple.Create("Late news", TOMORROW.AddHours(18), 30), Tuple.Create("Film", TOMORROW.AddHours(18.5), 60)));
            Assert.True(Sync());

            Assert.Equal(new[] { "Late news", "Film" }, Titles(channel));
            Assert.Equal(TimeSpan.FromMinutes(60), channel.Service.ScheduleEntries.Last().Duration);
        }

        [Fact]
        public void RepeatedSyncOfAnUnchangedProgramAddsNoRolesOrImages()
        {
            MergedChannel channel = guide_.AddChannel("One", 1);
            // The duration is 5400 seconds, which is 90 minutes. The actors "Ann / Bob" become two
            // actor roles, as the count below shows.
            MCProgram film = new MCProgram { Title = "Film", StartTime = Utils.DateTimeToCTime(TOMORROW.AddHours(20)), Duration = 5400, Actors = "Ann / Bob", Image = "film.png" };
            Set(channel.PrimaryChannel, "epg-one", Utils.XmlSerialize(new MCPrograms { film }));

            Assert.True(Sync());
            // The second sync of unchanged data must leave the role count at two and the image
            // count at one.
            Assert.True(Sync());

            Program program = channel.Service.ScheduleEntries.First.Program;
            Assert.Equal(2, new StoredObjects<ActorRole>(Util.DefaultObjectStore).Count(r => r.Program == program));
            Assert.Single(new StoredObjects<GuideImage>(Util.DefaultObjectStore), i => i.ImageUrl == "film.png");
        }

        [Fact]
        public void NewEpgIdRemovesTheOldEntries()
        {
            MergedChannel channel = guide_.AddChannel("One", 1);
            Set(channel.PrimaryChannel, "epg-one", Programs(Tuple.Create("News", TOMORROW.AddHours(18), 30)));
            Assert.True(Sync());

            Set(channel.PrimaryChannel, "epg-two", Programs(Tuple.Create("Quiz", TOMORROW.AddHours(20), 30)));
            Assert.True(Sync());

            Assert.Equal(new[] { "Quiz" }, Titles(channel));
        }

        [Fact]
        public void GuideChannelAnswerMapsTheChannelUntilTheProviderGivesEpg()
        {
            Channel guide_channel = Guide.AddGuideChannel("Cable North", "ONE HD", 101);
            MergedChannel channel = guide_.AddChannel("One", 1);
            Channel tuned = channel.PrimaryChannel;
            // An empty EPG id with a WmisChannel body maps the channel by lineup name and channel
            // name. "cable north" matches "Cable North", so the names match regardless of case.
            Set(tuned, "", Utils.XmlSerialize(new WmisChannel { ProviderName = "cable north", ChannelName = "one hd" }));

            Assert.True(Sync());
            // The guide channel becomes primary, the tuner channel moves to the secondary list,
            // and the guide lineup is added to the tuner's WmisLineups.
            Assert.Same(guide_channel, channel.PrimaryChannel);
            Assert.Same(tuned, channel.SecondaryChannels.First);
            Assert.Contains(guide_channel.Lineup, guide_.Tuner.WmisLineups);

            // Once the provider gives an EPG id, the mapping is undone and the tuner channel's own
            // EPG is loaded.
            Set(tuned, "epg-one", Programs(Tuple.Create("News", TOMORROW.AddHours(18), 30)));
            Assert.True(Sync());
            Assert.Same(tuned, channel.PrimaryChannel);
            Assert.True(channel.IsSecondaryChannelListEmpty());
            Assert.Equal(new[] { "News" }, Titles(channel));
        }

        [Fact]
        public void WithoutTunerNothingIsSynchronized()
        {
            // With only this guide's group enabled and its tuner named "Analog tuner", the sync
            // finds no device and fails with the devices-not-found text.
            new Guide("Analog tuner");

            PipeData reply = backend_.Ask(Constants.COMMAND_SYNC_CHANNELS);

            Assert.False(reply.Success);
            Assert.Equal(DataFolder.Text(Localization.IDS_MCE_DEVICES_NOT_FOUND), reply.DataString);
        }

        [Fact]
        public void ProviderThatNeedsChannelDataGetsTheGuideLineups()
        {
            Guide.AddGuideChannel("Antenna South", "TWO", 2);
            string sent = Path.Combine(DataFolder.Provider, "wmis_lineups.xml");
            // The old file is deleted first, so the file read below is the one this sync wrote.
            File.Delete(sent);

            Assert.True(Sync());

            // Only the lineup named "Antenna South" is checked, and it carries the one channel of
            // that lineup with its call sign and number.
            WmisLineup lineup = Utils.XmlDeserialize<WmisLineups>(File.ReadAllText(sent)).Single(l => l.Name == "Antenna South");
            MCChannel channel = Assert.Single(lineup.Channels);
            Assert.Equal("TWO", channel.Name);
            Assert.Equal(2, channel.Number);
        }
    }
}
