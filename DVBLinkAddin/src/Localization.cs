/*
 * Holds the string keys the add-in uses for captions, messages, buttons and menu names, and
 * exposes one shared Localization object through Instance. The key constants are fixed at compile
 * time. The private constructor and the static readonly field mean the Instance property is the
 * only way to reach an object of this class. The text behind each key comes from the
 * BaseLocalization base class, whose code is not in this file.
 */
using System.Resources;

using DVBLink.Common;

namespace DVBLinkAddin
{
   public class Localization : BaseLocalization
   {
      #region Definitions
      /// <summary>
      /// The value of each constant is exactly its own identifier. Because these are const, their
      /// values are copied into every assembly that uses them, so changing a value takes effect
      /// only after callers are rebuilt.
      /// </summary>
      public const string IDS_ADDIN_TITLE = "IDS_ADDIN_TITLE";
      public const string IDS_CAPTION_ERROR = "IDS_CAPTION_ERROR";
      public const string IDS_CAPTION_WARNING = "IDS_CAPTION_WARNING";
      public const string IDS_CAPTION_INFORMATION = "IDS_CAPTION_INFORMATION";
      public const string IDS_YES_BUTTON = "IDS_YES_BUTTON";
      public const string IDS_LATER_BUTTON = "IDS_LATER_BUTTON";
      public const string IDS_DVBLINK_INTERNAL_ERROR_MSG = "IDS_DVBLINK_INTERNAL_ERROR_MSG";
      public const string IDS_MCE_USED_AS_DEFAULT_RECORDER_MSG = "IDS_MCE_USED_AS_DEFAULT_RECORDER_MSG";
      public const string IDS_MCE_NOT_USED_AS_DEFAULT_RECORDER_MSG = "IDS_MCE_NOT_USED_AS_DEFAULT_RECORDER_MSG";
      public const string IDS_DVBLINK_WINDOW_MODE_MSG = "IDS_DVBLINK_WINDOW_MODE_MSG";
      public const string IDS_DVBLINK_BEFORE_REMOVE_CHANNELS_MSG = "IDS_DVBLINK_BEFORE_REMOVE_CHANNELS_MSG";
      public const string IDS_DVBLINK_AFTER_REMOVE_CHANNELS_MSG = "IDS_DVBLINK_AFTER_REMOVE_CHANNELS_MSG";
      public const string IDS_DVBLINK_NOT_INSTALLED_MSG = "IDS_DVBLINK_NOT_INSTALLED_MSG";      
      public const string IDS_DVBLINK_NOT_RESPONSE_MSG = "IDS_DVBLINK_NOT_RESPONSE_MSG";
      public const string IDS_DVBLINK_DETECTED_CHANGES_MSG = "IDS_DVBLINK_DETECTED_CHANGES_MSG";
      public const string IDS_DVBLINK_NOT_DETECTED_CHANGES_MSG = "IDS_DVBLINK_NOT_DETECTED_CHANGES_MSG";
      public const string IDS_DVBLINK_CHANNELS_FOR_TUNER = "IDS_DVBLINK_CHANNELS_FOR_TUNER";
      public const string IDS_DVBLINK_ADDED_CHANNELS_MSG = "IDS_DVBLINK_ADDED_CHANNELS_MSG";
      public const string IDS_DVBLINK_DELETED_CHANNELS_MSG = "IDS_DVBLINK_DELETED_CHANNELS_MSG";
      public const string IDS_DVBLINK_NOT_IMPLEMENTED_MSG = "IDS_DVBLINK_NOT_IMPLEMENTED_MSG";
      public const string IDS_DVBLINK_INVALID_RESPONSE_MSG = "IDS_DVBLINK_INVALID_RESPONSE_MSG";
      public const string IDS_DVBLINK_KEY_NOT_FOUND_MSG = "IDS_DVBLINK_KEY_NOT_FOUND_MSG";
      public const string IDS_DVBLINK_LIB_LOAD_FAILED_MSG = "IDS_DVBLINK_LIB_LOAD_FAILED_MSG";
      public const string IDS_DVBLINK_SOURCES_NOT_RUNING_MSG = "IDS_DVBLINK_SOURCES_NOT_RUNING_MSG";
      public const string IDS_DVBLINK_CHANNELS_NOT_AVAILABLE_MSG = "IDS_DVBLINK_CHANNELS_NOT_AVAILABLE_MSG";
      public const string IDS_DVBLINK_SATELLITE_CREATE_ERROR_MSG = "IDS_DVBLINK_SATELLITE_CREATE_ERROR_MSG";
      public const string IDS_MCE_DEVICES_NOT_FOUND = "IDS_MCE_DEVICES_NOT_FOUND";
      public const string IDS_SYNC_CHANNELS_MENU_NAME = "IDS_SYNC_CHANNELS_MENU_NAME";
      public const string IDS_CLEAR_CHANNELS_MENU_NAME = "IDS_CLEAR_CHANNELS_MENU_NAME";
      public const string IDS_REC_SETTINGS_MENU_NAME = "IDS_REC_SETTINGS_MENU_NAME";
      public const string IDS_REC_SET_DEFAULT_MENU_NAME = "IDS_REC_SET_DEFAULT_MENU_NAME";
      public const string IDS_REC_RESET_MENU_NAME = "IDS_REC_RESET_MENU_NAME";

      /// <summary>
      /// These keys cover the parental lock: menu entries, state messages and the PIN prompt, title
      /// and error text.
      /// </summary>
      public const string IDS_PARENTAL_CONTROL_MENU_NAME = "IDS_PARENTAL_CONTROL_MENU_NAME";
      public const string IDS_PARENTAL_LOCK_MENU_NAME = "IDS_PARENTAL_LOCK_MENU_NAME";
      public const string IDS_PARENTAL_UNLOCK_MENU_NAME = "IDS_PARENTAL_UNLOCK_MENU_NAME";
      public const string IDS_PARENTAL_LOCK_IS_ENABLED_MSG = "IDS_PARENTAL_LOCK_IS_ENABLED_MSG";
      public const string IDS_PARENTAL_LOCK_IS_DISABLED_MSG = "IDS_PARENTAL_LOCK_IS_DISABLED_MSG";
      public const string IDS_PARENTAL_PINCODE_TITLE_MSG = "IDS_PARENTAL_PINCODE_TITLE_MSG";
      public const string IDS_PARENTAL_PINCODE_MSG = "IDS_PARENTAL_PINCODE_MSG";
      public const string IDS_PARENTAL_PINCODE_ERROR_MSG = "IDS_PARENTAL_PINCODE_ERROR_MSG";

      /// <summary>
      /// These are keys for manual recording captions and for the channel synchronization prompt.
      /// </summary>
      public const string IDS_MANUAL_RECORDING = "IDS_MANUAL_RECORDING";
      public const string IDS_MANUAL_RECORDING_EXT = "IDS_MANUAL_RECORDING_EXT";
      public const string IDS_DVBLINK_SYNCHRONIZE_CHANNELS_MSG = "IDS_DVBLINK_SYNCHRONIZE_CHANNELS_MSG";
      #endregion

      /// <summary>
      /// The constructor is private, so no other code can create a second instance.
      /// </summary>
      private Localization()
      {
      }

      /// <summary>
      /// Every caller gets the same object, which already exists by the time it is first read.
      /// </summary>
      public static Localization Instance
      {
         get { return instance_; }
      }

      /// <summary>
      /// The static initializer runs once when the class is first used, and the CLR guards it
      /// against concurrent first access. Because the field is readonly, the instance can never be
      /// replaced afterwards.
      /// </summary>
      private static readonly Localization instance_ = new Localization();
   }
}
