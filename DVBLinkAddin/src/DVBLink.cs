/*
 * Starts the add-in in one of two roles chosen by the caller. In background mode it becomes the
 * single server by creating a named mutex and starting a Backend, unless another process already
 * holds that mutex; otherwise it starts a Frontend for the page session. The constructor first
 * unlocks unrestricted markup access through reflection. Run must come before CleanupSystem, which
 * reads the mutex and mode that Run sets.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using DVBLink;
using DVBLink.Logging;

namespace DVBLinkAddin
{
    class DVBLink
    {
        private AddInHost host_ = null;
        private HistoryOrientedPageSession session_ = null;
        private Backend server_addin_ = null;
        private Frontend client_addin_ = null;
        private Mutex single_server_mutex_ = null;
        /// <summary>
        /// True only in the instance that created the mutex and started the Backend; CleanupSystem
        /// relies on it to stop only what this instance started.
        /// </summary>
        private Boolean is_server_mode_ = false;

        public DVBLink(HistoryOrientedPageSession session, AddInHost host)
        {
            Unrestrict();

            session_ = session;
            host_ = host;
            is_server_mode_ = false;
        }
        
        public void Run(Boolean is_background_mode)
        {
            // If the language resource cannot be loaded, neither role starts and an error dialog
            // is shown instead.
            if (Localization.Instance.LoadLanguage())
            {
                if (is_background_mode)
                {
                    // try to open it first in case the server instance is already running
                    try
                    {
                        String postfix = global::DVBLink.Common.Utils.GetPostfix((Dictionary<String, Object>)host_.MediaCenterEnvironment.Capabilities);
                        // If OpenExisting succeeds, another instance is already serving. This one
                        // keeps the handle only so that CleanupSystem can close it, and it starts
                        // nothing.
                        single_server_mutex_ = Mutex.OpenExisting(Constants.DVBLINK_ADDIN_INSTANCE + postfix);
                    }
                    catch (Exception e)
                    {
                        Type type = e.GetType();
                        // Only the no-such-mutex exception starts the server. Any other failure,
                        // such as being denied access to the mutex, leaves this instance with no
                        // role.
                        if (type.Equals(typeof(System.Threading.WaitHandleCannotBeOpenedException)))
                        {
                            // no instance with the same GUID is running - start server
                            String postfix = global::DVBLink.Common.Utils.GetPostfix((Dictionary<String, Object>)host_.MediaCenterEnvironment.Capabilities);
                            // initiallyOwned is true, so the creating thread owns the mutex. The
                            // postfix is computed the same way as before OpenExisting, so every
                            // instance checks and creates one and the same name.
                            single_server_mutex_ = new Mutex(true, Constants.DVBLINK_ADDIN_INSTANCE + postfix);
                            // Set only here, so CleanupSystem stops Backend only in the instance
                            // that started it.
                            is_server_mode_ = is_background_mode;
                            server_addin_ = new Backend(host_);
                            server_addin_.Start();
                        }
                    }
                }
                else
                {
                    client_addin_ = new Frontend(session_, host_);
                    client_addin_.Start();
                }
            }
            else
            {
                host_.MediaCenterEnvironment.Dialog(
                    Constants.ERROR_LANGUAGE_FILE,
                    Constants.CAPTION_ERROR,
                    DialogButtons.Ok,
                    Constants.DIALOG_VISIBLE_TIMEOUT_SEC,
                    true);
            }
        }

        /// <summary>
        /// The mutex handle is closed in both branches, but the Backend is stopped only in server
        /// mode. The Frontend is not stopped here.
        /// </summary>
        public void CleanupSystem()
        {
            if (is_server_mode_)
            {
                // undo all the things that system process was doing while server mode is on
                single_server_mutex_.Close();
                server_addin_.Stop();
            }
            else if (single_server_mutex_ != null)
            {
                // The handle that found a running server is released too.
                single_server_mutex_.Close();
            }
        }

        /// <summary>
        /// Searches the loaded assemblies for the Media Center markup visibility type by its full
        /// name, stopping at the first assembly that defines it. It then invokes that type's public
        /// static AllowUnrestrictedAccess with no arguments.
        /// </summary>
        private void Unrestrict()
        {
            Assembly[] assemblyArray = AppDomain.CurrentDomain.GetAssemblies();
            Type type = null;
            foreach (Assembly assembly in assemblyArray)
            {
                type = assembly.GetType("Microsoft.MediaCenter.UI.Template.MarkupVisibility");
                if (type != null)
                {
                    break;
                }
            }
            System.Reflection.MethodInfo method = type.GetMethod("AllowUnrestrictedAccess",
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            method.Invoke(null, null);
        }
    }
}
