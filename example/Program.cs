// Does the host's part for the add-in, and no more: reads the add-in's registration, creates the
// class that it names, initializes it with the chosen entry point's category and launches it with
// the host stand-in. For the menu it then takes one click a line from standard input,
// "<page label>|<button text>" or "pin|<code>", calls the page model as the page's markup does, and
// prints the page's texts; then it uninitializes the add-in.
// Usage: Example.exe menu|background
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.MediaCenter.Hosting;

static class Program
{
    static void Main(string[] args)
    {
        bool is_background = args.Length > 0 && args[0] == "background";
        XElement application = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Registration.xml"));
        XElement entry_point = application.Elements("entrypoint").First(e => ((string)e.Attribute("category") == "Background") == is_background);

        object add_in = Activator.CreateInstance(Type.GetType((string)entry_point.Attribute("addin"), true));
        ((IAddInModule)add_in).Initialize(Info(application), Info(entry_point));
        try
        {
            ((IAddInEntryPoint)add_in).Launch(new AddInHost());
            if (!is_background && HistoryOrientedPageSession.Current != null)
            {
                Menu();
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
        }
        ((IAddInModule)add_in).Uninitialize();
    }

    /// <summary>
    /// A registration element's attributes, keyed as the host does: "category" as "Category".
    /// </summary>
    static Dictionary<string, object> Info(XElement element)
    {
        return element.Attributes().ToDictionary(a => char.ToUpper(a.Name.LocalName[0]) + a.Name.LocalName.Substring(1), a => (object)a.Value);
    }

    static void Menu()
    {
        PrintPage();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] click = line.Split(new[] { '|' }, 2);
            object page_model = HistoryOrientedPageSession.Current.CurrentPage.Properties["Application"];
            Console.WriteLine("> " + line);
            try
            {
                // OnPincodeEntered is visible to the markup only.
                if (click[0] == "pin")
                    page_model.GetType().GetMethod("OnPincodeEntered", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page_model, new object[] { click[1] });
                else
                    page_model.GetType().GetMethod("MenuProcessing").Invoke(page_model, new object[] { click[0], click.Length > 1 ? click[1] : "" });
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("error: " + e.InnerException.Message);
            }
            PrintPage();
        }
    }

    /// <summary>
    /// The texts that the current page's markup takes from the page model.
    /// </summary>
    static void PrintPage()
    {
        Page page = HistoryOrientedPageSession.Current.CurrentPage;
        object page_model = page.Properties["Application"];
        Console.WriteLine("[" + page.Name + "]");
        foreach (Match reference in Regex.Matches(page.Markup, @"\[Application\.(\w+)\]"))
        {
            PropertyInfo property = page_model.GetType().GetProperty(reference.Groups[1].Value, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (property != null)
                Console.WriteLine("  " + property.Name + ": " + property.GetValue(page_model));
        }
    }
}
