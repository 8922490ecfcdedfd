/*
 * XML data contracts exchanged with the service, read and written through XmlSerializer
 * attributes. Each class maps to one root element in a shared namespace, and the list types write
 * their items under the element names set by XmlType. RecordingsRequest and MCRecordings share the
 * root name "recordings", so the type the serializer is built for decides how such a document is
 * read.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;

namespace DVBLinkAddin
{
    [XmlRoot(ElementName = "recordings", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class RecordingsRequest
    {
    }

    [XmlRoot(ElementName = "recording", IsNullable = false, Namespace = "http://www.tortetix.com")]
    [XmlType("recording")]
    public class MCRecording
    {
        /// <summary>
        /// DefaultValue makes XmlSerializer omit the element when the value equals the default, so
        /// a 0 id or a false flag is absent from the output and reads back as that same default.
        /// </summary>
        [XmlElement(ElementName = "recording_id")]
        [DefaultValue(0)]
        public long RecordingID { get; set; }

        [XmlElement(ElementName = "schedule_id")]
        [DefaultValue(0)]
        public long ScheduleID { get; set; }

        [XmlElement(ElementName = "channel_id")]
        [DefaultValue(0)]
        public long ChannelID { get; set; }

        [XmlElement(ElementName = "is_active")]
        [DefaultValue(false)]
        public bool IsActive { get; set; }

        /// <summary>
        /// A null program is left out of the output.
        /// </summary>
        [XmlElement(ElementName = "program")]
        [DefaultValue(null)]
        public MCProgram Program { get; set; }
    }

    [XmlRoot(ElementName = "recordings", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class MCRecordings: List<MCRecording>
    {
    }

    [XmlRoot(ElementName = "remove_recording", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class RecordingRemover
    {
        [XmlElement(ElementName = "recording_id")]
        [DefaultValue(0)]
        public long RecordingID { get; set; }
    }

    [XmlType("channels_ids")]
    [XmlRoot(ElementName = "channels_ids", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class ChannelIDList : List<Int64>
    {
        /// <summary>
        /// XmlSerializer needs the parameterless constructor; the others seed the list with one id
        /// or with a copy of the given ids.
        /// </summary>
        public ChannelIDList()
        {
        }

        public ChannelIDList(long id)
        {
            Add(id);
        }

        public ChannelIDList(List<long> ids)
        {
            AddRange(ids);
        }
    }

    [XmlType("channel_epg")]
    [XmlRoot(ElementName = "channel_epg", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class ChannelIdWithProgram
    {
        public ChannelIdWithProgram()
        {
        }

        public ChannelIdWithProgram(long channel_id, MCPrograms programs)
        {
            ChannelId = channel_id;
            Programs = programs;
        }

        [XmlElement(ElementName = "channel_id")]
        public long ChannelId { get; set; }

        /// <summary>
        /// Programs are written inside one dvblink_epg element, one program element each.
        /// </summary>
        [XmlArrayItem("program")]
        [XmlArray("dvblink_epg")]
        public MCPrograms Programs { get; set; }
    }

    [XmlRoot(ElementName = "epg_searcher", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class ChannelsIdWithPrograms : List<ChannelIdWithProgram>
    {
        public ChannelsIdWithPrograms()
        {
        }
    }
}
