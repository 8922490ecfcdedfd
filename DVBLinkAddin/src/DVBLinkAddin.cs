/*
 * Acts as the Media Center add-in entry point. Initialize records whether the entry point's
 * Category is "Background". Launch then creates a DVBLink with a fresh history page session and
 * the host, and runs it in that mode. Uninitialize cleans up only if Launch created it.
 */
using System.Collections.Generic;

using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter.Store;
using Microsoft.MediaCenter.Guide;

namespace DVBLinkAddin
{
    public class DVBLinkAddin : IAddInModule, IAddInEntryPoint
    {
        DVBLink dvblink_;
        bool is_background_ = false;

        public void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo)
        {
            // The third argument makes the comparison ignore case, so "background" also selects
            // background mode. Any other Category leaves the default of false.
            if (string.Compare((string)entryPointInfo["Category"], "Background", true) == 0) is_background_ = true;
        }

        public void Uninitialize()
        {
           if (dvblink_ != null) dvblink_.CleanupSystem();
        }

        public void Launch(AddInHost host)
        {
            dvblink_ = new DVBLink(new HistoryOrientedPageSession(), host);
            dvblink_.Run(is_background_);
        }
    }
}
