/*
 * Defines the XML shapes exchanged with the provider and the pipe clients: guide programs and
 * their list, channels and their list, the guide search request, the host's lineups and a
 * reference to a lineup channel. Every declared root uses one XML namespace and an explicit
 * element name. The item types carry XmlType names, so lists of them are written as repeated
 * program, channel or lineup elements. Backend parses EpgSearcher and WmisChannel bodies and
 * serializes the lists as replies, while programs arrive from the provider or from the guide
 * helpers.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;

namespace DVBLinkAddin
{
    /// <summary>
    /// One guide program on the wire. Strings start empty, since the guide helpers split, trim and
    /// append to them; members equal to their DefaultValue are not written.
    /// </summary>
    [XmlRoot(ElementName = "program", IsNullable = false, Namespace = "http://www.tortetix.com")]
    [XmlType("program")]
    public class MCProgram
    {
        /// <summary>
        /// Only strings need setting here: numeric and bool members already start at the zero and
        /// false that their DefaultValue names.
        /// </summary>
        public MCProgram()
        {
            ID = string.Empty;
            Title = string.Empty;
            ShortDesc = string.Empty;
            Subname = string.Empty;
            Language = string.Empty;
            Actors = string.Empty;
            Directors = string.Empty;
            Writers = string.Empty;
            Producers = string.Empty;
            Guests = string.Empty;
            Keywords = string.Empty;
            Image = string.Empty;
        }

        [XmlElement(ElementName = "program_id")]
        [DefaultValue("")]
        public string ID { get; set; }

        /// <summary>
        /// Each property maps to one child element named by its XmlElement attribute, and the wire
        /// names differ from the C# names; for example, Title is written as name.
        /// </summary>
        [XmlElement(ElementName = "name")]
        [DefaultValue("")]
        public string Title { get; set; }

        [XmlElement(ElementName = "start_time")]
        [DefaultValue(0)]
        public long StartTime { get; set; }

        [XmlElement(ElementName = "duration")]
        [DefaultValue(0)]
        public int Duration { get; set; }

        [XmlElement(ElementName = "short_desc")]
        [DefaultValue("")]
        public string ShortDesc { get; set; }

        [XmlElement(ElementName = "subname")]
        [DefaultValue("")]
        public string Subname { get; set; }

        [XmlElement(ElementName = "language")]
        [DefaultValue("")]
        public string Language { get; set; }

        /// <summary>
        /// Actors, directors, writers, producers and guests are each a single string on the wire,
        /// not a list.
        /// </summary>
        [XmlElement(ElementName = "actors")]
        [DefaultValue("")]
        public string Actors { get; set; }

        [XmlElement(ElementName = "directors")]
        [DefaultValue("")]
        public string Directors { get; set; }

        [XmlElement(ElementName = "writers")]
        [DefaultValue("")]
        public string Writers { get; set; }

        [XmlElement(ElementName = "producers")]
        [DefaultValue("")]
        public string Producers { get; set; }

        [XmlElement(ElementName = "guests")]
        [DefaultValue("")]
        public string Guests { get; set; }

        [XmlElement(ElementName = "keywords")]
        [DefaultValue("")]
        public string Keywords { get; set; }

        [XmlElement(ElementName = "image")]
        [DefaultValue("")]
        public string Image { get; set; }

        /// <summary>
        /// A year, episode or season of 0 is not written, and a missing element reads back as 0.
        /// </summary>
        [XmlElement(ElementName = "year")]
        [DefaultValue(0)]
        public int Year { get; set; }

        [XmlElement(ElementName = "episode_num")]
        [DefaultValue(0)]
        public int EpisodeNum { get; set; }

        [XmlElement(ElementName = "season_num")]
        [DefaultValue(0)]
        public int SeasonNum { get; set; }

        /// <summary>
        /// StarsNum and StarsMaxNum are two independent integers; nothing in this class ties one to
        /// the other.
        /// </summary>
        [XmlElement(ElementName = "stars_num")]
        [DefaultValue(0)]
        public int StarsNum { get; set; }

        [XmlElement(ElementName = "starsmax_num")]
        [DefaultValue(0)]
        public int StarsMaxNum { get; set; }

        /// <summary>
        /// Flags are written only when true, and a reader gets false for any flag element that is
        /// absent.
        /// </summary>
        [XmlElement(ElementName = "hdtv")]
        [DefaultValue(false)]
        public bool IsHdtv { get; set; }

        [XmlElement(ElementName = "premiere")]
        [DefaultValue(false)]
        public bool IsPremiere { get; set; }

        [XmlElement(ElementName = "repeat")]
        [DefaultValue(false)]
        public bool IsRepeat { get; set; }

        [XmlElement(ElementName = "is_series")]
        [DefaultValue(false)]
        public bool IsSeries { get; set; }

        [XmlElement(ElementName = "is_record")]
        [DefaultValue(false)]
        public bool IsRecord { get; set; }

        [XmlElement(ElementName = "is_repeat_record")]
        [DefaultValue(false)]
        public bool IsRepeatRecord { get; set; }

        /// <summary>
        /// The category flags are independent, so a program may carry several categories or none.
        /// </summary>
        [XmlElement(ElementName = "cat_action")]
        [DefaultValue(false)]
        public bool IsAction { get; set; }

        [XmlElement(ElementName = "cat_adult")]
        [DefaultValue(false)]
        public bool IsAdult { get; set; }

        [XmlElement(ElementName = "cat_comedy")]
        [DefaultValue(false)]
        public bool IsComedy { get; set; }

        [XmlElement(ElementName = "cat_documentary")]
        [DefaultValue(false)]
        public bool IsDocumentary { get; set; }

        [XmlElement(ElementName = "cat_drama")]
        [DefaultValue(false)]
        public bool IsDrama { get; set; }

        [XmlElement(ElementName = "cat_educational")]
        [DefaultValue(false)]
        public bool IsEducational { get; set; }

        [XmlElement(ElementName = "cat_horror")]
        [DefaultValue(false)]
        public bool IsHorror { get; set; }

        [XmlElement(ElementName = "cat_kids")]
        [DefaultValue(false)]
        public bool IsKids { get; set; }

        [XmlElement(ElementName = "cat_movie")]
        [DefaultValue(false)]
        public bool IsMovie { get; set; }

        [XmlElement(ElementName = "cat_music")]
        [DefaultValue(false)]
        public bool IsMusic { get; set; }

        [XmlElement(ElementName = "cat_news")]
        [DefaultValue(false)]
        public bool IsNews { get; set; }

        [XmlElement(ElementName = "cat_reality")]
        [DefaultValue(false)]
        public bool IsReality { get; set; }

        [XmlElement(ElementName = "cat_romance")]
        [DefaultValue(false)]
        public bool IsRomance { get; set; }

        [XmlElement(ElementName = "cat_serial")]
        [DefaultValue(false)]
        public bool IsSerial { get; set; }

        [XmlElement(ElementName = "cat_scifi")]
        [DefaultValue(false)]
        public bool IsScifi { get; set; }

        [XmlElement(ElementName = "cat_soap")]
        [DefaultValue(false)]
        public bool IsSoap { get; set; }

        [XmlElement(ElementName = "cat_special")]
        [DefaultValue(false)]
        public bool IsSpecial { get; set; }

        [XmlElement(ElementName = "cat_sports")]
        [DefaultValue(false)]
        public bool IsSports { get; set; }

        [XmlElement(ElementName = "cat_thriller")]
        [DefaultValue(false)]
        public bool IsThriller { get; set; }
    }

    /// <summary>
    /// Items are written as &lt;program&gt; because of MCProgram's XmlType.
    /// </summary>
    [XmlRoot(ElementName = "dvblink_epg", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class MCPrograms : List<MCProgram>
    {
    }

    /// <summary>
    /// Written as channel wherever MCChannel is a list item, both in MCChannels and in a lineup's
    /// channels.
    /// </summary>
    [XmlRoot(ElementName = "channel", IsNullable = false, Namespace = "http://www.tortetix.com")]
    [XmlType("channel")]
    public class MCChannel
    {
        /// <summary>
        /// GetChannelParams leaves these values for a channel id that names nothing.
        /// </summary>
        public MCChannel()
        {
            ID = 0;
            Name = string.Empty;
            Number = 0;
            Subnumber = 0;
        }

        /// <summary>
        /// In replies this is the host store id that GetChannelParams was called with: merged
        /// channel ids for get_channels, and lineup channel ids inside wmis_lineups.
        /// </summary>
        [XmlElement(ElementName = "channel_id")]
        [DefaultValue(0)]
        public long ID { get; set; }

        [XmlElement(ElementName = "channel_name")]
        [DefaultValue("")]
        public string Name { get; set; }

        /// <summary>
        /// Number and Subnumber are written only when they are non-zero.
        /// </summary>
        [XmlElement(ElementName = "channel_number")]
        [DefaultValue(0)]
        public int Number { get; set; }

        [XmlElement(ElementName = "channel_subnumber")]
        [DefaultValue(0)]
        public int Subnumber { get; set; }
    }

    /// <summary>
    /// As a root this is channels; inside WmisLineup the XmlArray name is used instead, with the
    /// same channel items.
    /// </summary>
    [XmlRoot(ElementName = "channels", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class MCChannels : List<MCChannel>
    {
    }

    /// <summary>
    /// Body of search_epg. An empty channel list means every channel of the main lineup; times are
    /// seconds since 1970, as Utils.CTimeToDateTime reads them.
    /// </summary>
    [XmlRoot(ElementName = "epg_searcher", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class EpgSearcher
    {
        /// <summary>
        /// The list is created here, so a body without channels_ids still gives SearchEpg an empty
        /// list, which it reads as the whole main lineup.
        /// </summary>
        public EpgSearcher()
        {
            ChannelIDs = new ChannelIDList();
            // Keywords start empty, which makes SearchEpg read each channel's guide instead of
            // running a keyword search.
            Keywords = string.Empty;
        }

        [XmlArray("channels_ids")]
        [XmlArrayItem("channel_id")]
        public ChannelIDList ChannelIDs { get; set; }

        [XmlElement(ElementName = "keywords")]
        [DefaultValue("")]
        public string Keywords { get; set; }

        [XmlElement(ElementName = "start_time")]
        [DefaultValue(0)]
        public long StartTime { get; set; }

        [XmlElement(ElementName = "end_time")]
        [DefaultValue(0)]
        public long EndTime { get; set; }

        /// <summary>
        /// The short flag is passed unchanged to both the per-channel guide read and the keyword
        /// search.
        /// </summary>
        [XmlElement(ElementName = "epg_short")]
        [DefaultValue(false)]
        public bool IsEpgShort { get; set; }
    }

    /// <summary>
    /// The host's guide lineups, sent to the provider when it asks for channel data.
    /// </summary>
    [XmlRoot(ElementName = "wmis_lineups", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class WmisLineups : List<WmisLineup>
    {
    }

    /// <summary>
    /// With no XmlRoot, a lineup is only written as an item of wmis_lineups, named lineup.
    /// </summary>
    [XmlType("lineup")]
    public class WmisLineup
    {
        /// <summary>
        /// Filled from the host's lineup name, the same text that UpdateChannelEpg later matches
        /// against a wmis_channel.
        /// </summary>
        [XmlElement(ElementName = "name")]
        public string Name { get; set; }

        [XmlArray("channels")]
        public MCChannels Channels { get; set; }
    }

    /// <summary>
    /// A channel's EPG text from the provider when the guide of a host lineup's channel is to be
    /// used: that lineup's name and the channel's call sign.
    /// </summary>
    [XmlRoot(ElementName = "wmis_channel", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class WmisChannel
    {
        /// <summary>
        /// Compared, ignoring case, with the host's lineup names when Backend handles a
        /// wmis_channel answer.
        /// </summary>
        [XmlElement(ElementName = "provider_name")]
        public string ProviderName { get; set; }

        /// <summary>
        /// Passed with the provider name to MCGuideHelper.SetWmisChannel to point the merged
        /// channel at that guide channel.
        /// </summary>
        [XmlElement(ElementName = "channel_name")]
        public string ChannelName { get; set; }
    }
}
