/*
 * Drives get_channels and search_epg through a started backend against a guide that each test
 * instance builds in the host's store. The constructor adds two TV channels, numbered 1 and 2.
 * Each test then adds schedule entries around one fixed day, DAY, and searches exactly that day.
 * Search serializes an EpgSearcher, sends it and deserializes the reply through Answer, so a
 * failed reply fails the test there.
 */
using System;
using System.Linq;
using DVBLink.Common;
using Microsoft.MediaCenter.Guide;
using Xunit;

namespace DVBLinkAddin.Tests
{
    /// <summary>
    /// get_channels and search_epg, from the host's guide.
    /// </summary>
    public class GuideTests
    {
        /// <summary>
        /// This day bounds every search, because Day sends its midnight and the next midnight as
        /// CTime values.
        /// </summary>
        private static readonly DateTime DAY = new DateTime(2030, 3, 1);
        /// <summary>
        /// Field initializers run in declaration order before the constructor body. So the backend
        /// is started and the data folder laid before the guide is built and its channels are
        /// added.
        /// </summary>
        private readonly Backend backend_ = DataFolder.StartBackend();
        private readonly Guide guide_ = new Guide();
        private readonly MergedChannel one_;
        private readonly MergedChannel two_;

        public GuideTests()
        {
            one_ = guide_.AddChannel("One", 1);
            two_ = guide_.AddChannel("Two", 2);
        }

        private ChannelsIdWithPrograms Search(EpgSearcher searcher)
        {
            return backend_.Answer<ChannelsIdWithPrograms>(Constants.COMMAND_SEARCH_EPG, Utils.XmlSerialize(searcher));
        }

        /// <summary>
        /// With no ids the channel list is empty, and KeywordFindsOnlyMatchingPrograms expects an
        /// empty list to search every channel.
        /// </summary>
        private static EpgSearcher Day(params long[] channel_ids)
        {
            return new EpgSearcher { ChannelIDs = new ChannelIDList(channel_ids.ToList()), StartTime = Utils.DateTimeToCTime(DAY), EndTime = Utils.DateTimeToCTime(DAY.AddDays(1)) };
        }

        [Fact]
        public void ChannelsAreThoseOfTheMainLineup()
        {
            // This channel is in the main lineup but has type Standard. The expected list below
            // leaves it out, so only TV channels are listed.
            guide_.AddChannel("Data", 99, ChannelType.Standard);

            MCChannels channels = backend_.Answer<MCChannels>(Constants.COMMAND_GET_CHANNELS);

            Assert.Equal(new[] { one_.Id, two_.Id }, channels.Select(c => c.ID));
            Assert.Equal(new[] { "One", "Two" }, channels.Select(c => c.Name));
            Assert.Equal(new[] { 1, 2 }, channels.Select(c => c.Number));
            // AddChannel gives every channel the subnumber 1.
            Assert.All(channels, c => Assert.Equal(1, c.Subnumber));
        }

        [Fact]
        public void SearchGivesTheChannelsEntriesInRange()
        {
            ScheduleEntry morning = Guide.AddEntry(one_, "Morning", DAY.AddHours(8), 60);
            // This entry runs from 21:00 to 22:00 on the day before, so it ends before the range
            // starts and is left out.
            Guide.AddEntry(one_, "Yesterday", DAY.AddHours(-3), 60);
            Guide.AddEntry(two_, "Other", DAY.AddHours(8), 60);

            // The second id matches no channel. The reply still holds exactly one channel, so
            // unknown ids are dropped rather than failing the search.
            ChannelIdWithProgram channel = Assert.Single(Search(Day(one_.Id, 123456789)));

            Assert.Equal(one_.Id, channel.ChannelId);
            MCProgram program = Assert.Single(channel.Programs);
            // A program's ID is the schedule entry's id written as a string.
            Assert.Equal(morning.Id.ToString(), program.ID);
            Assert.Equal("Morning", program.Title);
            Assert.Equal(Utils.DateTimeToCTime(DAY.AddHours(8)), program.StartTime);
            // The entry's 60 minutes come back as 3600 seconds.
            Assert.Equal(3600, program.Duration);
        }

        [Fact]
        public void KeywordFindsOnlyMatchingPrograms()
        {
            Guide.AddEntry(one_, "Evening news", DAY.AddHours(19), 30);
            Guide.AddEntry(one_, "Film", DAY.AddHours(20), 90);
            // The keyword "news" also matches "NEWS", so matching ignores case.
            Guide.AddEntry(two_, "Night NEWS", DAY.AddHours(23), 30);
            EpgSearcher searcher = Day();
            searcher.Keywords = "news";

            ChannelsIdWithPrograms found = Search(searcher);

            // Programs are grouped per channel, and a channel appears only if one of its programs
            // matches.
            Assert.Equal(new[] { one_.Id, two_.Id }, found.Select(c => c.ChannelId));
            Assert.Equal(new[] { "Evening news", "Night NEWS" }, found.SelectMany(c => c.Programs).Select(p => p.Title));
        }

        [Fact]
        public void ShortEpgLeavesOutTheLongFields()
        {
            Guide.AddEntry(one_, "Film", DAY.AddHours(20), 90, "A long story.");
            EpgSearcher searcher = Day(one_.Id);

            Assert.Equal("A long story.", Search(searcher).Single().Programs.Single().ShortDesc);
            // The same searcher is sent again with only IsEpgShort changed. The title is kept and
            // the description comes back empty.
            searcher.IsEpgShort = true;
            MCProgram program = Search(searcher).Single().Programs.Single();
            Assert.Equal("Film", program.Title);
            Assert.Equal("", program.ShortDesc);
        }

        [Fact]
        public void MalformedSearchIsInvalid()
        {
            // Truncated XML does not deserialize, and the reply carries the localized
            // invalid-response text instead of raising an exception.
            PipeData reply = backend_.Ask(Constants.COMMAND_SEARCH_EPG, "<epg_searcher><start_time>soon");

            Assert.False(reply.Success);
            Assert.Equal(DataFolder.Text(Localization.IDS_DVBLINK_INVALID_RESPONSE_MSG), reply.DataString);
        }
    }
}
