using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace COBieExample
{
    /// <summary>
    /// Plays the host for the add-in: reads the manifest from the add-in's output folder, loads the
    /// classes it names, reports each command's availability and runs the command named on the
    /// command line (by its Text, e.g. Setup, or class name) on a small stand-in project.
    /// Usage: COBieExample [command] [add-in folder]
    /// </summary>
    class Program
    {
        class Command { public string Text, ClassName, AvailabilityClassName; }

        static int Main(string[] args)
        {
            string folder = args.Length > 1 ? args[1] : FindAddinFolder();
            string manifest = Path.Combine(folder, "COBieExtension.addin");
            Console.WriteLine("Manifest: " + manifest);

            XmlDocument xml = new XmlDocument();
            xml.Load(manifest);
            List<Command> commands = new List<Command>();
            Assembly addin = null;
            foreach (XmlNode nd in xml.SelectNodes("/RevitAddIns/AddIn[@Type='Command']"))
            {
                // Like Revit, load the assembly the manifest names, relative to the manifest.
                addin = Assembly.LoadFrom(Path.Combine(folder, nd["Assembly"].InnerText));
                commands.Add(new Command { Text = nd["Text"].InnerText, ClassName = nd["FullClassName"].InnerText, AvailabilityClassName = nd["AvailabilityClassName"].InnerText });
            }

            // A small project: a level, two rooms, a door type with one instance.
            Document doc = new Document(Path.Combine(Path.GetTempPath(), "COBieExample.rvt"));
            doc.Application.Username = "example";
            doc.ProjectInformation.Name = "Example Project";
            Level lvl = doc.Add(new Level { Name = "Level 1", Elevation = 0.0 });
            Room office = doc.Add(new Room { Name = "Office", Number = "101", LevelId = lvl.Id, Area = 120.0 });
            doc.Add(new Room { Name = "Hall", Number = "102", LevelId = lvl.Id, Area = 60.0 });
            FamilySymbol door = doc.Add(new FamilySymbol { Name = "Door 900", Category = Category.Get(doc, BuiltInCategory.OST_Doors), FamilyName = "Single Door" });
            doc.Add(new FamilyInstance(door) { Name = "Door 900", LevelId = lvl.Id, Room = office, Location = new LocationPoint(new XYZ(1, 2, 0)) });
            UIApplication project = new UIApplication(new UIDocument(doc));
            UIApplication family = new UIApplication(new UIDocument(new Document(Path.Combine(Path.GetTempPath(), "COBieExample.rfa")) { IsFamilyDocument = true }));
            UIApplication none = new UIApplication(null);

            Console.WriteLine();
            Console.WriteLine(string.Format("{0,-14}{1,-10}{2,-10}{3,-10}", "Command", "Project", "Family", "None"));
            foreach (Command c in commands)
            {
                IExternalCommandAvailability avail = (IExternalCommandAvailability)addin.CreateInstance(c.AvailabilityClassName);
                Console.WriteLine(string.Format("{0,-14}{1,-10}{2,-10}{3,-10}", c.Text,
                    avail.IsCommandAvailable(project, new CategorySet()), avail.IsCommandAvailable(family, new CategorySet()), avail.IsCommandAvailable(none, new CategorySet())));
            }

            if (args.Length == 0) return 0;
            Command cmd = commands.FirstOrDefault(x => x.Text == args[0] || x.ClassName.EndsWith("." + args[0]));
            if (cmd == null)
            {
                Console.WriteLine("No command " + args[0] + " in the manifest.");
                return 1;
            }
            if (!((IExternalCommandAvailability)addin.CreateInstance(cmd.AvailabilityClassName)).IsCommandAvailable(project, new CategorySet()))
            {
                Console.WriteLine(cmd.Text + " is not available for the project.");
                return 1;
            }

            Console.WriteLine();
            Console.WriteLine("Running " + cmd.Text + " (" + cmd.ClassName + ")");
            string message = string.Empty;
            try
            {
                IExternalCommand command = (IExternalCommand)addin.CreateInstance(cmd.ClassName);
                Result result = command.Execute(new ExternalCommandData(project), ref message, new ElementSet());
                Console.WriteLine("Result: " + result);
                Console.WriteLine("Message: " + message);
                return 0;
            }
            catch (Exception ex)
            {
                // Under Mono a command stops at its first WPF window (or browser link): there is
                // no WPF here to show it.
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Console.WriteLine("Stopped (no WPF window or link opens here): " + inner.GetType().Name + ": " + inner.Message);
                Console.WriteLine("Message: " + message);
                return 2;
            }
        }

        /// <summary>
        /// The add-in project's output folder for this program's configuration (Debug/Release).
        /// </summary>
        static string FindAddinFolder()
        {
            DirectoryInfo exe = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            string config = exe.Parent.Name;
            DirectoryInfo d = exe;
            while (d != null && !Directory.Exists(Path.Combine(d.FullName, "src", "COBie", "COBieExtension")))
            {
                d = d.Parent;
            }
            return Path.Combine(d.FullName, "src", "COBie", "COBieExtension", "bin", config, "net48");
        }
    }
}
