/*
 * Drives the add-in's Media Center menu pages and turns button presses into requests sent to a
 * separate service over a named pipe. Markup pages receive this object under the "Application" key
 * and bind to its localized label properties. Button presses arrive in MenuProcessing as the page
 * label plus the button's displayed text, and the PIN page calls OnPincodeEntered. Each action
 * goes through CommandExecute and SendCommand, which open a new pipe connection per request and
 * deserialize a boolean reply. Status text is kept in two fields whose setters raise change
 * notifications for bound markup.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;
using Microsoft.Win32;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.Pvr;
using Microsoft.MediaCenter.Guide;
using DVBLink.Common;

namespace DVBLinkAddin
{
    public class Frontend : ModelItem
    {
        /// <summary>
        /// Page labels that the markup passes to MenuProcessing; a label matching none of them
        /// throws the not-implemented error, which is then shown as a dialog.
        /// </summary>
        static private readonly string MAIN_PAGE_LABEL = "main_page";
        static private readonly string RECORDER_PAGE_LABEL = "recorder_page";
        static private readonly string PARENTAL_PAGE_LABEL = "parental_page";
        /// <summary>
        /// How long SendCommand waits for the pipe server to accept a connection, in milliseconds,
        /// on every request.
        /// </summary>
        static private readonly int PIPE_CONNECTION_TIMEOUT_MS = 10000;

        /// <summary>
        /// Supplies MediaCenterEnvironment, used both for dialogs and for the capabilities
        /// dictionary that picks the pipe name.
        /// </summary>
        private AddInHost host_;
        /// <summary>
        /// May be null, in which case Start and the Show methods skip navigation entirely.
        /// </summary>
        private HistoryOrientedPageSession session_;

        // properties
        [MarkupVisible]
        private string Title { get { return Localization.Instance.GetString(Localization.IDS_ADDIN_TITLE); } }

        // menu page
        [MarkupVisible]
        private string SyncChannelsButtonName { get { return Localization.Instance.GetString(Localization.IDS_SYNC_CHANNELS_MENU_NAME); } }

        [MarkupVisible]
        private string RecorderSettingsButtonName { get { return Localization.Instance.GetString(Localization.IDS_REC_SETTINGS_MENU_NAME); } }

        [MarkupVisible]
        private string ParentalControlButtonName { get { return Localization.Instance.GetString(Localization.IDS_PARENTAL_CONTROL_MENU_NAME); } }

        // recorder settings page
        [MarkupVisible]
        private string RecorderSettingsTitle { get { return Localization.Instance.GetString(Localization.IDS_REC_SETTINGS_MENU_NAME).ToUpper(); } }

        /// <summary>
        /// Text set by UpdateRecorderPage; null until the recorder page is first shown.
        /// </summary>
        private string recorder_settings_;

        [MarkupVisible]
        private string RecorderSettingsMessage
        {
            get { return recorder_settings_; }
            set
            {
                // Notifies only on a real change, so re-reading the same state does not raise
                // PropertyChanged again.
                if (recorder_settings_ != value)
                {
                    recorder_settings_ = value;
                    FirePropertyChanged("RecorderSettingsMessage");
                }
            }
        }

        [MarkupVisible]
        private string RecorderDefaultButtonName { get { return Localization.Instance.GetString(Localization.IDS_REC_SET_DEFAULT_MENU_NAME); } }

        [MarkupVisible]
        private string RecorderResetButtonName { get { return Localization.Instance.GetString(Localization.IDS_REC_RESET_MENU_NAME); } }

        // parental control page
        [MarkupVisible]
        private string ParentalControlTitle { get { return Localization.Instance.GetString(Localization.IDS_PARENTAL_CONTROL_MENU_NAME).ToUpper(); } }

        /// <summary>
        /// Text set by UpdateParentalPage; null until the parental page is first shown.
        /// </summary>
        private string parental_control_;

        [MarkupVisible]
        private string ParentalControlMessage
        {
            get { return parental_control_; }
            set
            {
                if (parental_control_ != value)
                {
                    parental_control_ = value;
                    FirePropertyChanged("ParentalControlMessage");
                }
            }
        }

        [MarkupVisible]
        private string ParentalLockButtonName { get { return Localization.Instance.GetString(Localization.IDS_PARENTAL_LOCK_MENU_NAME); } }

        [MarkupVisible]
        private string ParentalUnlockButtonName { get { return Localization.Instance.GetString(Localization.IDS_PARENTAL_UNLOCK_MENU_NAME); } }

        // lock code page
        [MarkupVisible]
        private string ParentalPinCodeTitle { get { return Localization.Instance.GetString(Localization.IDS_PARENTAL_PINCODE_TITLE_MSG).ToUpper(); } }

        [MarkupVisible]
        private string ParentalPinCodeMessage { get { return Localization.Instance.GetString(Localization.IDS_PARENTAL_PINCODE_MSG); } }

        //app
        Dictionary<string, object> properties_;

        public Frontend(HistoryOrientedPageSession session, AddInHost host)
        {
            session_ = session;
            host_ = host;

            // Every navigation passes this same dictionary, so each page reaches this object under
            // "Application" and can bind its properties and call OnPincodeEntered.
            properties_ = new Dictionary<string, object>();
            properties_["Application"] = this;
        }

        public void Start()
        {
            if (session_ != null)
            {
                session_.GoToPage("resx://DVBLinkAddin/DVBLinkAddin.Resources/MainPage", properties_);
            }
        }

        /// <summary>
        /// Commands are compared with the localized button labels, so the command must be the exact
        /// text shown on the button in the current language. A command matching no label on a known
        /// page is silently ignored. Any exception, including pipe failures thrown by
        /// CommandExecute, is caught here and shown as an error dialog, so the action methods need
        /// no handlers of their own.
        /// </summary>
        public void MenuProcessing(string page_label, string command)
        {
            try
            {
                if (MAIN_PAGE_LABEL == page_label)
                {
                    if (Localization.Instance.GetString(Localization.IDS_SYNC_CHANNELS_MENU_NAME) == command)
                    {
                        SynchronizeChannels();
                    }
                    else if (Localization.Instance.GetString(Localization.IDS_REC_SETTINGS_MENU_NAME) == command)
                    {
                        ShowRecorderPage();
                    }
                    else if (Localization.Instance.GetString(Localization.IDS_PARENTAL_CONTROL_MENU_NAME) == command)
                    {
                        ShowParentalPage();
                    }
                }
                else if (RECORDER_PAGE_LABEL == page_label)
                {
                    if (Localization.Instance.GetString(Localization.IDS_REC_SET_DEFAULT_MENU_NAME) == command)
                    {
                        // The set-default button sends false as the reset flag and the reset
                        // button sends true.
                        SetDefaultRecording(false);
                    }
                    else if (Localization.Instance.GetString(Localization.IDS_REC_RESET_MENU_NAME) == command)
                    {
                        SetDefaultRecording(true);
                    }
                }
                else if (PARENTAL_PAGE_LABEL == page_label)
                {
                    if (Localization.Instance.GetString(Localization.IDS_PARENTAL_LOCK_MENU_NAME) == command)
                    {
                        EnableParentalControl();
                    }
                    else if (Localization.Instance.GetString(Localization.IDS_PARENTAL_UNLOCK_MENU_NAME) == command)
                    {
                        ShowParentalUnlockPage();
                    }
                }
                else
                {
                    throw new Exception(Localization.Instance.GetString(Localization.IDS_DVBLINK_NOT_IMPLEMENTED_MSG));
                }
            }
            catch (Exception e)
            {
                MessageBoxShow(e.Message, Localization.Instance.GetString(Localization.IDS_CAPTION_ERROR));
            }
        }

        private void ShowRecorderPage()
        {
            if (session_ != null)
            {
                // Navigates first and then queries the service; the message setter notifies the
                // page that is now shown.
                session_.GoToPage("resx://DVBLinkAddin/DVBLinkAddin.Resources/Recorder", properties_);
                UpdateRecorderPage();
            }
        }

        private void UpdateRecorderPage()
        {
            // Each check costs one pipe round trip, and a pipe failure throws out to the caller's
            // catch.
            if (IsDefaultRecorder())
            {
                RecorderSettingsMessage = Localization.Instance.GetString(Localization.IDS_MCE_USED_AS_DEFAULT_RECORDER_MSG);
            }
            else
            {
                RecorderSettingsMessage = Localization.Instance.GetString(Localization.IDS_MCE_NOT_USED_AS_DEFAULT_RECORDER_MSG);
            }
        }

        private void ShowParentalPage()
        {
            if (session_ != null)
            {
                session_.GoToPage("resx://DVBLinkAddin/DVBLinkAddin.Resources/ParentalControl", properties_);
                UpdateParentalPage();
            }
        }

        private void UpdateParentalPage()
        {
            if (IsChildProtectionEnabled())
            {
                ParentalControlMessage = Localization.Instance.GetString(Localization.IDS_PARENTAL_LOCK_IS_ENABLED_MSG);
            }
            else
            {
                ParentalControlMessage = Localization.Instance.GetString(Localization.IDS_PARENTAL_LOCK_IS_DISABLED_MSG);
            }
        }

        /// <summary>
        /// Only navigates; the unlock itself happens when the PIN page calls OnPincodeEntered.
        /// </summary>
        private void ShowParentalUnlockPage()
        {
            if (session_ != null)
            {
                session_.GoToPage("resx://DVBLinkAddin/DVBLinkAddin.Resources/ParentalUnlock", properties_);
            }
        }

        /// <summary>
        /// Sends an empty payload. A true reply shows an information dialog and false shows
        /// nothing. response is non-null here because CommandExecute throws on every failure path.
        /// </summary>
        private void SynchronizeChannels()
        {
            PipeData response = null;
            CommandExecute(Constants.COMMAND_SYNC_CHANNELS, String.Empty, out response);
            if (Utils.XmlDeserialize<bool>(response.DataString))
            {
                MessageBoxShow(Localization.Instance.GetString(Localization.IDS_DVBLINK_SYNCHRONIZE_CHANNELS_MSG), Localization.Instance.GetString(Localization.IDS_CAPTION_INFORMATION));
            }
        }

        /// <summary>
        /// The flag is XML-serialized as the payload; after a true reply the status message is
        /// re-read with a second request rather than derived from the flag.
        /// </summary>
        private void SetDefaultRecording(bool reset)
        {
            PipeData response = null;
            CommandExecute(Constants.COMMAND_SET_RECORDER, Utils.XmlSerialize<bool>(reset), out response);
            if (Utils.XmlDeserialize<bool>(response.DataString))
            {
                UpdateRecorderPage();
            }
        }

        private bool IsDefaultRecorder()
        {
            PipeData response = null;
            CommandExecute(Constants.COMMAND_IS_RECORDER, String.Empty, out response);
            return Utils.XmlDeserialize<bool>(response.DataString);
        }

        private bool IsChildProtectionEnabled()
        {
            PipeData response = null;
            CommandExecute(Constants.COMMAND_IS_PARENTAL_CONTROL, String.Empty, out response);
            return Utils.XmlDeserialize<bool>(response.DataString);
        }

        /// <summary>
        /// Enabling sends an empty payload, whereas disabling sends the PIN; a true reply re-reads
        /// the lock state for the message.
        /// </summary>
        private void EnableParentalControl()
        {
            PipeData response = null;
            CommandExecute(Constants.COMMAND_SET_PARENTAL_CONTROL, String.Empty, out response);
            if (Utils.XmlDeserialize<bool>(response.DataString))
            {
                UpdateParentalPage();
            }
        }

        /// <summary>
        /// Returns the service's verdict on the PIN; false means it was rejected, and
        /// OnPincodeEntered then shows a warning.
        /// </summary>
        private bool DisableParentalControl(string pincode)
        {
            PipeData response = null;
            CommandExecute(Constants.COMMAND_RESET_PARENTAL_CONTROL, Utils.XmlSerialize<string>(pincode), out response);
            return Utils.XmlDeserialize<bool>(response.DataString);
        }

        /// <summary>
        /// Called from the PIN entry page, outside MenuProcessing, so it has a catch of its own that
        /// shows any exception, including pipe failures, in an error dialog.
        /// </summary>
        [MarkupVisible]
        private void OnPincodeEntered(string pincode)
        {
            try
            {
                if (DisableParentalControl(pincode))
                {
                    // Leaves the PIN page for the previous page in history, the parental page it
                    // was opened from, and then refreshes its message.
                    session_.BackPage();
                    UpdateParentalPage();
                }
                else
                {
                    MessageBoxShow(Localization.Instance.GetString(Localization.IDS_PARENTAL_PINCODE_ERROR_MSG), Localization.Instance.GetString(Localization.IDS_CAPTION_WARNING));
                }
            }
            catch (Exception e)
            {
                MessageBoxShow(e.Message, Localization.Instance.GetString(Localization.IDS_CAPTION_ERROR));
            }
        }

        /// <summary>
        /// Turns every failure into an exception so callers can read response.DataString directly.
        /// A transport failure gives the generic internal error, a reply with Success false uses
        /// its own DataString as the message, and a reply for a different command is also an
        /// internal error. On normal return response is non-null and answers this command.
        /// </summary>
        private void CommandExecute(string command, string xml_string, out PipeData response)
        {
            if (!SendCommand(command, xml_string, out response))
            {
                throw new Exception(Localization.Instance.GetString(Localization.IDS_DVBLINK_INTERNAL_ERROR_MSG));
            }
            if (!response.Success)
            {
                throw new Exception(response.DataString);
            }
            if (command != response.Command)
            {
                throw new Exception(Localization.Instance.GetString(Localization.IDS_DVBLINK_INTERNAL_ERROR_MSG));
            }
        }

        /// <summary>
        /// Opens a fresh client per call; the pipe name is the base name plus a suffix Utils
        /// derives from the host capabilities. The &amp;&amp; chain writes only after connecting
        /// and reads only after a successful write. Any exception, including a failed cast of
        /// Capabilities, yields false.
        /// </summary>
        private bool SendCommand(string command, string xml_string, out PipeData response)
        {
            bool result = false;
            response = null;
            try
            {
                PipeClient client = new PipeClient(Constants.DVBLINK_ADDIN_PIPE + Utils.GetPostfix((Dictionary<string, object>)host_.MediaCenterEnvironment.Capabilities));
                if (client.Connect(PIPE_CONNECTION_TIMEOUT_MS) &&
                    client.Write(new PipeData(command, xml_string)))
                {
                    result = client.Read(out response);
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        private void MessageBoxShow(string text, string caption)
        {
            // Shows an OK dialog that stays visible for the shared dialog timeout.
            host_.MediaCenterEnvironment.Dialog(text, caption, DialogButtons.Ok, Constants.DIALOG_VISIBLE_TIMEOUT_SEC, true);
        }
    }
}
