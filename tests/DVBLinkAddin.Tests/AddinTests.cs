/*
 * Runs the add-in against the host stubs. Each test lays out the data folder, initializes the
 * add-in with a "Category" entry point value and launches it. It then checks the page the stub
 * session went to last and the last dialog the stub environment kept. "More Programs" leads to the
 * menu pages, and "Background" leads to the backend, which these tests expect to fail at the pipe.
 * Page models are read from the page's "Application" property by reflection, since the texts they
 * expose are not public.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using DVBLink.Common;
using Microsoft.MediaCenter.Hosting;
using Xunit;

namespace DVBLinkAddin.Tests
{
    /// <summary>
    /// The add-in as the host starts it.
    /// </summary>
    public class AddinTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test starts with its own
        /// host and an empty LastDialog.
        /// </summary>
        private readonly AddInHost host_ = new AddInHost();

        private global::DVBLinkAddin.DVBLinkAddin Initialize(string category)
        {
            var add_in = new global::DVBLinkAddin.DVBLinkAddin();
            add_in.Initialize(new Dictionary<string, object>(), new Dictionary<string, object> { { "Category", category } });
            return add_in;
        }

        private static Page CurrentPage
        {
            get { return HistoryOrientedPageSession.Current.CurrentPage; }
        }

        private static object PageText(string property)
        {
            object page_model = CurrentPage.Properties["Application"];
            // Only non-public instance properties are searched, so a public or missing name makes
            // GetProperty return null and the call throw NullReferenceException.
            return page_model.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page_model);
        }

        [Fact]
        public void MenuLaunchOpensTheMainPage()
        {
            DataFolder.Lay();

            Initialize("More Programs").Launch(host_);

            Assert.Equal("MainPage", CurrentPage.Name);
            Assert.Equal("DVBLink", PageText("Title"));
            Assert.Equal("Synchronize channels", PageText("SyncChannelsButtonName"));
        }

        [Fact]
        public void WithoutLanguageFileOnlyTheErrorDialogShows()
        {
            DataFolder.Lay(language: "missing.xml");
            // The stub changes Current only in GoToPage, so keeping the session from before the
            // launch lets the test show that no page was gone to.
            HistoryOrientedPageSession before = HistoryOrientedPageSession.Current;

            Initialize("More Programs").Launch(host_);

            Assert.Equal("Error: Unable to load language resource file", host_.MediaCenterEnvironment.LastDialog);
            Assert.Same(before, HistoryOrientedPageSession.Current);
        }

        [Fact]
        public void OnlyOneBackgroundInstanceStartsTheBackend()
        {
            DataFolder.Lay();
            var first = Initialize("Background");
            var second = Initialize("background");

            // The backend starts, and fails at the pipe, which needs Windows. The pipe server whose
            // constructor threw has no stream, and its finalizer must not fault on that.
            Assert.Throws<PlatformNotSupportedException>(() => first.Launch(host_));
            // GetUninitializedObject skips the constructor, which gives the same state as a server
            // whose constructor threw. Calling Finalize directly then makes any fault in it fail
            // the test.
            object not_made = FormatterServices.GetUninitializedObject(typeof(PipeServer));
            typeof(PipeServer).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(not_made, null);
            // OpenExisting throws when no mutex has that name, so this checks that the first
            // launch created the instance mutex before the second instance is launched.
            Mutex.OpenExisting(Constants.DVBLINK_ADDIN_INSTANCE).Close();
            // A fresh host is used, and no exception is expected here: the second instance must
            // not reach the pipe as the first one did.
            second.Launch(new AddInHost());

            second.Uninitialize();
            first.Uninitialize();
        }

        [Fact]
        public void MenuButtonsOpenTheirPages()
        {
            DataFolder.Lay();
            Initialize("More Programs").Launch(host_);
            // The main page's "Application" property is the Frontend that handles the menu
            // buttons.
            Frontend menu = (Frontend)CurrentPage.Properties["Application"];

            menu.MenuProcessing("main_page", "Recorder settings");
            Assert.Equal("Recorder", CurrentPage.Name);
            // The page then asks the backend, and without a pipe that ends in the internal error.
            Assert.Equal("Error: The background service did not answer.", host_.MediaCenterEnvironment.LastDialog);

            menu.MenuProcessing("main_page", "Parental control");
            Assert.Equal("ParentalControl", CurrentPage.Name);
            menu.MenuProcessing("parental_page", "Unlock");
            Assert.Equal("ParentalUnlock", CurrentPage.Name);
            Assert.Equal("LOCK CODE", PageText("ParentalPinCodeTitle"));

            // The lock code entry, outside MenuProcessing, shows the failure in a dialog too.
            typeof(Frontend).GetMethod("OnPincodeEntered", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, new object[] { DataFolder.LOCK_CODE });
            Assert.Equal("Error: The background service did not answer.", host_.MediaCenterEnvironment.LastDialog);
            // A failed lock code leaves the session on the unlock page.
            Assert.Equal("ParentalUnlock", CurrentPage.Name);
        }

        [Fact]
        public void UnknownPageIsNotImplemented()
        {
            DataFolder.Lay();
            Initialize("More Programs").Launch(host_);
            Frontend menu = (Frontend)CurrentPage.Properties["Application"];

            // A known button name under a page name the menu does not handle gives the
            // not-implemented dialog, and no page is gone to.
            menu.MenuProcessing("settings_page", "Synchronize channels");

            Assert.Equal("Error: This is not implemented.", host_.MediaCenterEnvironment.LastDialog);
            Assert.Equal("MainPage", CurrentPage.Name);
        }
    }
}
