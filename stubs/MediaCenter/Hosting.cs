// Stand-in for the Media Center host's hosting and UI libraries (namespaces Microsoft.MediaCenter,
// .Hosting, .UI, .UI.Template). It is not the host: it lets the add-in run outside it. Dialogs are
// printed and kept, pages are looked up among their assembly's resources, printed and kept, and
// nothing is rendered.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;

namespace Microsoft.MediaCenter
{
    public enum DialogButtons
    {
        Ok = 1
    }

    public class MediaCenterEnvironment
    {
        /// <summary>
        /// A console session: "console" is true, so the add-in adds no user postfix to its names.
        /// </summary>
        public Dictionary<string, object> Capabilities { get; } = new Dictionary<string, object> { { "console", true } };

        /// <summary>
        /// The last dialog shown, as "caption: text".
        /// </summary>
        public string LastDialog { get; private set; }

        public void Dialog(string text, string caption, DialogButtons buttons, int timeout, bool isModal)
        {
            LastDialog = caption + ": " + text;
            Console.WriteLine(LastDialog);
        }
    }
}

namespace Microsoft.MediaCenter.Hosting
{
    public interface IAddInModule
    {
        void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo);
        void Uninitialize();
    }

    public interface IAddInEntryPoint
    {
        void Launch(AddInHost host);
    }

    public class AddInHost
    {
        public MediaCenterEnvironment MediaCenterEnvironment { get; } = new MediaCenterEnvironment();
    }

    /// <summary>
    /// Keeps the pages gone to, newest last. A page is a "resx://Assembly/ResourceSet/Name" address
    /// whose markup is the named string resource of that loaded assembly.
    /// </summary>
    public class HistoryOrientedPageSession
    {
        private readonly List<Page> history_ = new List<Page>();

        /// <summary>
        /// The session that went to a page last: what the host would be showing.
        /// </summary>
        public static HistoryOrientedPageSession Current { get; private set; }

        public Page CurrentPage { get { return history_.LastOrDefault(); } }

        public void GoToPage(string source, Dictionary<string, object> uiProperties)
        {
            string[] parts = source.Substring(source.IndexOf("://") + 3).Split('/');
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            string markup = new ResourceManager(parts[1], assembly).GetString(parts[2]);
            if (markup == null)
            {
                throw new ArgumentException("No page " + source);
            }
            history_.Add(new Page(parts[2], markup, uiProperties));
            Current = this;
            Console.WriteLine("page: " + parts[2]);
        }

        public void BackPage()
        {
            history_.RemoveAt(history_.Count - 1);
            Console.WriteLine("page: " + CurrentPage.Name);
        }
    }

    public class Page
    {
        public Page(string name, string markup, Dictionary<string, object> properties)
        {
            Name = name;
            Markup = markup;
            Properties = properties;
        }

        public string Name { get; }
        public string Markup { get; }
        public Dictionary<string, object> Properties { get; }
    }
}

namespace Microsoft.MediaCenter.UI
{
    /// <summary>
    /// Marks a member that the markup may read or call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public class MarkupVisibleAttribute : Attribute
    {
    }

    public class ModelItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void FirePropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}

namespace Microsoft.MediaCenter.UI.Template
{
    public static class MarkupVisibility
    {
        /// <summary>
        /// Lets markup reach non-public members marked MarkupVisible. Nothing restricts them here.
        /// </summary>
        public static void AllowUnrestrictedAccess()
        {
        }
    }
}
