/*
 * Holds the fixed values the add-in shares: identifiers, the name of the single-instance mutex, a
 * pipe name, the text and timeout of the language error dialog, and the command strings.
 */
namespace DVBLinkAddin
{
    internal static class Constants
    {
        public const string DVBLINK_APP_GUID = "{D3CBA05A-EBBE-44d3-A32F-85E4A8246C29}";
        public const string DVBLINK_ENTRY_POINT_GUID = "{D3CBA05A-EBBE-44d3-A32F-85E4A8246C29}";
        /// <summary>
        /// The Global\ prefix puts the mutex in the machine-wide kernel namespace, so it is seen
        /// across user sessions. DVBLink.Run appends a postfix from the host capabilities to this
        /// name before using it.
        /// </summary>
        public const string DVBLINK_ADDIN_INSTANCE = @"Global\DVBLinkAddin-" + DVBLINK_APP_GUID;
        public const string DVBLINK_ADDIN_PIPE = "dvblink-addin-pipe";
        public const string CAPTION_ERROR = "Error";
        public const string ERROR_LANGUAGE_FILE = "Unable to load language resource file";
        /// <summary>
        /// Seconds the language error dialog stays visible, passed to MediaCenterEnvironment.Dialog
        /// in DVBLink.Run.
        /// </summary>
        public const int DIALOG_VISIBLE_TIMEOUT_SEC = 60;

        /// <summary>
        /// Command names are plain lowercase strings, so changing one changes the value that every
        /// user of the constant sends or matches.
        /// </summary>
        public const string COMMAND_SYNC_CHANNELS = "sync_channels";
        public const string COMMAND_IS_RECORDER = "is_recorder"; // check if this tuner is a recorder
        public const string COMMAND_SET_RECORDER = "set_recorder"; // setup this tuner as a recorder
        public const string COMMAND_IS_PARENTAL_CONTROL = "is_parental_control"; // check if parental control is enabled
        public const string COMMAND_SET_PARENTAL_CONTROL = "set_parental_control"; // enable parental control
        public const string COMMAND_RESET_PARENTAL_CONTROL = "reset_parental_control"; // disable parental control

        public const string COMMAND_GET_CHANNELS = "get_channels";

        public const string COMMAND_SEARCH_EPG = "search_epg";

        public const string COMMAND_GET_SCHEDULES = "get_schedules";

        public const string COMMAND_GET_RECORDINGS = "get_recordings";

        public const string COMMAND_ADD_SCHEDULE = "add_schedule";
        public const string COMMAND_UPDATE_SCHEDULE = "update_schedule";
        public const string COMMAND_REMOVE_SCHEDULE = "remove_schedule";
        public const string COMMAND_REMOVE_RECORDING = "remove_recording";
    }
}
