/*
 * Reads Media Center's default recording options from one registry key through a single shared
 * Settings instance and converts each stored value into a bool, an enum or a TimeSpan. The getters
 * wrapped in try/catch fall back to a fixed value (false, RunType.None or KeepLength -1) when
 * reading or parsing fails. The padding and episode getters instead pass a default to the Settings
 * read and have no catch.
 */
using System;
using System.Xml.Serialization;
using Microsoft.MediaCenter.Pvr;

namespace DVBLinkAddin
{
    static class RecordingSettings
    {
        private static readonly string REGISTRY_PATH = @"Software\Microsoft\Windows\CurrentVersion\Media Center\Settings\VideoSettings";
        private static readonly string ANY_LANGUAGE_KEY = "RecordingAnyLanguage";
        private static readonly string KEEP_UNTIL_KEY = "RecordingKeepUntil";
        private static readonly string ALLOWED_SHOW_TYPES_KEY = "RecordingAllowedShowTypes";
        private static readonly string SERIES_ON_ANY_CHANNEL_KEY = "RecordingSeriesOnAnyChannel";
        private static readonly string SERIES_AT_ANY_TIME_KEY = "RecordingSeriesAtAnyTime";
        private static readonly string MAX_EPISODES_KEY = "RecordingMaxEpisodes";
        private static readonly string PRE_PADDING_KEY = "RecordingSoftPrePadding";
        private static readonly string POST_PADDING_KEY = "RecordingSoftPostPadding";

        /// <summary>
        /// Created once with the video settings path; every getter shares it.
        /// </summary>
        static private Settings settings_ = new Settings(REGISTRY_PATH);

        public static bool IsAnyLanguage
        {
            get
            {
                bool result = false;
                try
                {
                    // Any nonzero stored integer reads as true; a missing or unreadable value
                    // gives false through the catch.
                    result = Convert.ToBoolean(settings_.Value<int>(ANY_LANGUAGE_KEY).Value);
                }
                catch
                {
                    result = false;
                }
                return result;
            }
        }

        public static KeepLength KeepUntil
        {
            get
            {
                // (KeepLength)(-1) marks a missing or unparseable setting, so callers can compare
                // against it.
                KeepLength result = unchecked((KeepLength)(-1));
                try
                {
                    // The stored string is parsed as an enum name, ignoring case.
                    result = (KeepLength)System.Enum.Parse(typeof(KeepLength), settings_.String(KEEP_UNTIL_KEY).Value, true);
                }
                catch
                {
                    result = unchecked((KeepLength)(-1));
                }
                return result;
            }
        }

        public static bool IsAnyChannel
        {
            get
            {
                bool result = false;
                try
                {
                    result = Convert.ToBoolean(settings_.Value<int>(SERIES_ON_ANY_CHANNEL_KEY).Value);
                }
                catch
                {
                    result = false;
                }
                return result;
            }
        }

        public static TimeSpan PrePadding
        {
            get
            {
                // Negated so the value reads as an offset before the start: a stored 120 gives a
                // TimeSpan of minus 120 seconds, and a missing value gives zero.
                return new TimeSpan(0, 0, -settings_.Value<int>(PRE_PADDING_KEY, 0).Value.Value);
            }
        }

        public static TimeSpan PostPadding
        {
            get
            {
                // Seconds after the end, kept positive: a stored 300 gives plus five minutes.
                return new TimeSpan(0, 0, settings_.Value<int>(POST_PADDING_KEY, 0).Value.Value);
            }
        }

        public static RunType AllowedShowTypes
        {
            get
            {
                RunType result = RunType.None;
                try
                {
                    // Parsed by name, ignoring case; any failure falls back to RunType.None.
                    result = (RunType)System.Enum.Parse(typeof(RunType), settings_.String(ALLOWED_SHOW_TYPES_KEY).Value, true);
                }
                catch
                {
                    result = RunType.None;
                }
                return result;
            }
        }

        public static bool IsSeriesAtAnyTime
        {
            get
            {
                bool result = false;
                try
                {
                    result = Convert.ToBoolean(settings_.Value<int>(SERIES_AT_ANY_TIME_KEY).Value);
                }
                catch
                {
                    result = false;
                }
                return result;
            }
        }

        private static int MaxEpisodes
        {
            get
            {
                // A missing value yields Int32.MaxValue.
                return settings_.Value<int>(MAX_EPISODES_KEY, Int32.MaxValue).Value.Value;
            }
        }
    }
}
