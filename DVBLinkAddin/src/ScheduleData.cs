/*
 * XML serialization types for schedule requests, all in one XML namespace. A Schedule carries
 * either an EPG-based part, made of channel and program ids, or a manual part, made of channel,
 * title, start and duration, plus an id, a user string and a force flag. Schedules is a list of
 * these, and ScheduleRemover carries only an id. Through the DefaultValue attributes,
 * XmlSerializer omits any member left at its default, so a zero id, an empty string, a false flag
 * or a null part writes no element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace DVBLinkAddin
{
    [XmlRoot (ElementName = "schedule", Namespace = "http://www.mediaserver.example", IsNullable = false)]
    [XmlType("schedule")]
    public class Schedule
    {
        [XmlElement(ElementName = "schedule_id"), DefaultValue(0)]
        public long ScheduleID { get; set; }

        [XmlElement(ElementName = "user_param"), DefaultValue("")]
        public String UserParam { get; set; }

        [XmlElement(ElementName = "force_add"), DefaultValue(false)]
        public Boolean IsForceAdd { get; set; }

        [XmlElement(ElementName = "by_epg"), DefaultValue(null)]
        public ByEpgSchedule ByEpg { get; set; }

        [XmlElement(ElementName = "manual"), DefaultValue(null)]
        public ManualSchedule Manual { get; set; }

        /// <summary>
        /// True only when ByEpg is set and both ids are nonzero; for example, channel 5 with
        /// program 0 does not count. Being read-only, this property is not written by
        /// XmlSerializer.
        /// </summary>
        public Boolean IsByEpg
        {
            get
            {
                return ((null != ByEpg) && (0 != ByEpg.ChannelID) && (0 != ByEpg.ProgramID));
            }
        }

        /// <summary>
        /// True only when Manual is set with a nonzero start time and duration; the channel id is
        /// not checked, so a zero channel still counts as manual.
        /// </summary>
        public Boolean IsManual
        {
            get
            {
                return ((null != Manual) && (0 != Manual.StartTime) && (0 != Manual.Duration));
            }
        }

        /// <summary>
        /// The parameterless constructor is what XmlSerializer uses when reading.
        /// </summary>
        public Schedule()
        {
        }

        public Schedule(ByEpgSchedule by_epg)
            :this(by_epg, null, false)
        {
        }

        public Schedule(ByEpgSchedule by_epg, String user_param)
            :this(by_epg, user_param, false)
        {
        }

        /// <summary>
        /// Leaves Manual null, so only the EPG part is serialized.
        /// </summary>
        public Schedule(ByEpgSchedule by_epg, String user_param, Boolean is_force_add)
        {
            ByEpg = by_epg;
            UserParam = user_param;
            IsForceAdd = is_force_add;
        }

        public Schedule(ManualSchedule manual)
            : this(manual, null, false)
        {
        }

        public Schedule(ManualSchedule manual, String user_param)
            : this(manual, user_param, false)
        {
        }

        /// <summary>
        /// Leaves ByEpg null, so only the manual part is serialized.
        /// </summary>
        public Schedule(ManualSchedule manual, String user_param, Boolean is_force_add)
        {
            Manual = manual;
            UserParam = user_param;
            IsForceAdd = is_force_add;
        }
    };

    [XmlRoot(ElementName = "by_epg", Namespace = "http://www.mediaserver.example", IsNullable = false)]
    public class ByEpgSchedule
    {
        [XmlElement(ElementName = "channel_id"), DefaultValue(0)]
        public long ChannelID { get; set; }

        [XmlElement(ElementName = "program_id"), DefaultValue(0)]
        public long ProgramID { get; set; }

        [XmlElement(ElementName = "repeat"), DefaultValue(false)]
        public Boolean IsRepeat { get; set; }

        public ByEpgSchedule()
        {
        }

        public ByEpgSchedule(long channel_id, long program_id)
            :this(channel_id, program_id, false)
        {
        }

        /// <summary>
        /// With the shorter constructor, is_repeat defaults to false, which also means the repeat
        /// element is omitted when writing.
        /// </summary>
        public ByEpgSchedule(long channel_id, long program_id, Boolean is_repeat)
        {
            ChannelID = channel_id;
            ProgramID = program_id;
            IsRepeat = is_repeat;
        }
    };

    [XmlRoot(ElementName = "manual", Namespace = "http://www.mediaserver.example", IsNullable = false)]
    public class ManualSchedule
    {
        [XmlElement(ElementName = "channel_id"), DefaultValue(0)]
        public long ChannelID { get; set; }

        [XmlElement(ElementName = "title"), DefaultValue("")]
        public String Title { get; set; }

        /// <summary>
        /// Seconds since 1970, as Utils.CTimeToDateTime reads them.
        /// </summary>
        [XmlElement(ElementName = "start_time"), DefaultValue(0)]
        public long StartTime { get; set; }

        /// <summary>
        /// In seconds.
        /// </summary>
        [XmlElement(ElementName = "duration"), DefaultValue(0)]
        public long Duration { get; set; }

        public ManualSchedule()
        {
        }

        /// <summary>
        /// start_time and duration are taken as given, with no check; if either is zero, IsManual
        /// on the owning Schedule is false.
        /// </summary>
        public ManualSchedule(long channel_id, String title, long start_time, long duration)
        {
            ChannelID = channel_id;
            Title = title;
            StartTime = start_time;
            Duration = duration;
        }
    };

    /// <summary>
    /// Items are written as &lt;schedule&gt; because of Schedule's XmlType.
    /// </summary>
    [XmlRoot(ElementName = "schedules", Namespace = "http://www.mediaserver.example", IsNullable = false)]
    public class Schedules : List<Schedule>
    {
    }

    /// <summary>
    /// Serializes as a remove_schedule root element holding only schedule_id; an id of zero is
    /// omitted because of its DefaultValue.
    /// </summary>
    [XmlRoot(ElementName = "remove_schedule", Namespace = "http://www.mediaserver.example", IsNullable = false)]
    public class ScheduleRemover
    {
        [XmlElement(ElementName = "schedule_id"), DefaultValue(0)]
        public long ScheduleID { get; set; }
    }
}
