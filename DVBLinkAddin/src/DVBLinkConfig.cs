/*
 * Wraps a native configuration library that ships in the DVBLink install folder. Init loads it
 * with LoadLibrary by full path, so the DllImport calls, which name only the file, resolve to that
 * already-loaded module; Term frees it. Each query or command wrapper turns a native return above
 * zero into true and maps any exception, such as a missing library or entry point, to false.
 * Strings cross as NUL-terminated byte arrays, UTF-8 or UTF-16 depending on the call.
 */
using System;
using System.Text;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using DVBLink;
using DVBLink.Common;
using DVBLink.Logging;
using System.IO;

namespace DVBLinkAddin
{
    public class DVBLinkConfig
    {
        /// <summary>
        /// Must match the file name in the DllImport attributes, so that the module Init loads is
        /// the one the imports bind to.
        /// </summary>
        private static readonly String DVBLINK_CONFIG_DLL_NAME = "mc_config_provider.dll";

        #region DVBLink library imports
        [DllImport(@"mc_config_provider.dll")]
        private static extern Int32 IsEPGChannelDataNeeded();

        [DllImport(@"mc_config_provider.dll", CharSet = CharSet.Ansi)]
        private static extern Int32 SendEPGChannelData(byte[] services);

        [DllImport(@"mc_config_provider.dll", CharSet = CharSet.Ansi)]
        private static extern Int32 GetChannelEPGInformation(Int32 channel_id, byte[] epg_id_buffer, ref Int32 epg_id_len, byte[] epg_info_buffer, ref Int32 epg_info_len);

        [DllImport(@"mc_config_provider.dll")]
        private static extern Int32 RefreshChannelListAndEPG();

        [DllImport(@"mc_config_provider.dll")]
        private static extern Int32 SetDefaultRecorder(Int32 reset);

        [DllImport(@"mc_config_provider.dll")]
        private static extern Int32 IsDefaultRecorder();

        [DllImport(@"mc_config_provider.dll")]
        private static extern Int32 IsChildProtectionEnabled();

        [DllImport(@"mc_config_provider.dll")]
        private static extern Int32 EnableChildProtection();

        [DllImport(@"mc_config_provider.dll", CharSet = CharSet.Ansi)]
        private static extern Int32 DisableChildProtection(byte[] lockCode);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(String name);

        [DllImport("kernel32.dll")]
        private static extern Int32 FreeLibrary(IntPtr handle);
        #endregion

        #region Public
        public Boolean Init()
        {
            try
            {
                // The path gets a trailing backslash only when it lacks one, so X and X\ both
                // become X\mc_config_provider.dll.
                String dll_name = DVBLinkSettings.GetInstallPath();
                if (!dll_name.EndsWith("\\"))
                    dll_name += "\\";
                dll_name += DVBLINK_CONFIG_DLL_NAME;
                // A missing file returns false without throwing, and config_handle_ stays zero.
                if (!File.Exists(dll_name))
                    return false;

                config_handle_ = LoadLibrary(dll_name);
                if (IntPtr.Zero == config_handle_)
                    return false;
            }
            catch
            {
                // Any exception while building the path or loading the library is reported as
                // false; for example, a null install path throws in EndsWith and ends up here.
                return false;
            }

            return true;
        }

        public void Term()
        {
            // Does nothing when Init never loaded the library.
            if (config_handle_ != IntPtr.Zero)
                FreeLibrary(config_handle_);
        }

        public bool IsEPGChannelRequired()
        {
            Boolean success = false;
            try
            {
                // A positive result means the data is needed; zero, a negative value or an
                // exception all read as not needed.
                if (IsEPGChannelDataNeeded() > 0)
                    success = true;
            }
            catch
            {
                success = false;
            }

            return success;
        }

        public bool SendWmisChannels(String xml_string)
        {
            Boolean success = false;
            try
            {
                // The XML goes as raw UTF-8 bytes, ended by a NUL, rather than through the Ansi
                // string marshalling.
                byte[] utf8bytes = Encoding.UTF8.GetBytes(xml_string + "\0");
                if (SendEPGChannelData(utf8bytes) > 0)
                    success = true;
            }
            catch
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// The frequency is cast to Int32 and passed as the channel id, so only its low 32 bits
        /// reach the native call. Both out strings start empty and stay empty on any failure.
        /// </summary>
        public bool GetChannelEpgInfo(long frequency, out String epg_id_string, out String epg_string)
        {
            Boolean success = false;
            epg_id_string = String.Empty;
            epg_string = String.Empty;
            try
            {
                Int32 epg_id_len = 0;
                Int32 epg_len = 0;
                // The first call, with null buffers, is a size query. A negative result is taken
                // to mean both lengths were filled in; any other result ends with false.
                if (GetChannelEPGInformation((Int32)frequency, null, ref epg_id_len, null, ref epg_len) < 0)
                {
                    byte[] epg_id_buffer = new byte[epg_id_len];
                    byte[] epg_buffer = new byte[epg_len];

                    // The second call fills the buffers that were sized from the first call's
                    // lengths. Only a positive result counts as success.
                    if (GetChannelEPGInformation((Int32)frequency, epg_id_buffer, ref epg_id_len, epg_buffer, ref epg_len) > 0)
                    {
                        epg_id_string = Encoding.UTF8.GetString(epg_id_buffer);
                        epg_string = Encoding.UTF8.GetString(epg_buffer);
                        // The buffers can end in NULs when the reported lengths include
                        // terminators or exceed the data, and TrimEnd removes them. For example,
                        // "abc" followed by two NULs becomes "abc".
                        epg_id_string = epg_id_string.TrimEnd('\0');
                        epg_string = epg_string.TrimEnd('\0');
                        success = true;
                    }
                }
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }

        public bool SynchronizeChannels()
        {
            Boolean success = false;
            try
            {
                if (RefreshChannelListAndEPG() > 0)
                    success = true;
            }
            catch
            {
                success = false;
            }

            return success;
        }

        public Boolean SetDefaultRecorder(Boolean reset)
        {
            Boolean success = false;
            try
            {
                // This managed method shares its name with the import. The Int32 argument selects
                // the native overload, so this is not a recursive call; reset maps to 1 and
                // otherwise to 0.
                if (SetDefaultRecorder(reset ? 1 : 0) > 0)
                    success = true;
            }
            catch
            {
                success = false;
            }

            return success;
        }

        public Boolean IsDefaultRecorderSelected()
        {
            Boolean success = false;
            try
            {
                if (IsDefaultRecorder() > 0)
                    success = true;
            }
            catch
            {
                success = false;
            }

            return success;
        }

        public Boolean IsParentalControlEnabled()
        {
            Boolean success = false;
            try
            {
                if (IsChildProtectionEnabled() > 0)
                    success = true;
            }
            catch
            {
                success = false;
            }

            return success;
        }

        public Boolean EnableParentalControl()
        {
            Boolean success = false;
            try
            {
                if (EnableChildProtection() > 0)
                    success = true;
            }
            catch
            {
                success = false;
            }

            return success;
        }

        public Boolean DisableParentalControl(String lock_code)
        {
            Boolean success = false;
            try
            {
                // The lock code is sent as UTF-16 bytes ended by a NUL, e.g. "12" becomes six bytes.
                if (DisableChildProtection(Encoding.Unicode.GetBytes(lock_code + "\0")) > 0)
                    success = true;
            }
            catch
            {
                success = false;
            }

            return success;
        }

        #endregion

        /// <summary>
        /// Stays zero until Init loads the library; Term checks it to decide whether to free.
        /// </summary>
        private IntPtr config_handle_ = IntPtr.Zero;
    }
}
