/*
 * Checks the add-in's command wiring without running a command. It checks which commands are
 * enabled with a project, a family or no document open. It checks that the shipped manifest's
 * command entries resolve to command and availability types in the add-in assembly. It also checks
 * that every settings page, view model, zone and contact field that offers a help popup gives it
 * text.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DORRENO.Revit.COBie.COBieExtension.Contacts;
using DORRENO.Revit.COBie.COBieExtension.Export;
using DORRENO.Revit.COBie.COBieExtension.Settings;
using DORRENO.Revit.COBie.COBieExtension.ZoneManager;
using Xunit;

namespace DORRENO.Revit.COBie.COBieExtension.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Setup, Modify and Export need an open project; Help and About are always on.
        /// </summary>
        [Theory]
        [InlineData(typeof(AvailSetup), true)]
        [InlineData(typeof(AvailModify), true)]
        [InlineData(typeof(AvailExport), true)]
        [InlineData(typeof(AvailHelp), false)]
        [InlineData(typeof(AvailAbout), false)]
        public void AvailabilityFollowsTheOpenDocument(Type availType, bool needsProject)
        {
            IExternalCommandAvailability avail = (IExternalCommandAvailability)Activator.CreateInstance(availType);
            // The three contexts are a project at a .rvt path, a document flagged by
            // IsFamilyDocument, and an application with no active document.
            UIApplication project = new UIApplication(new UIDocument(new Document("C:\\Projects\\Start.rvt")));
            UIApplication family = new UIApplication(new UIDocument(new Document("C:\\Start.rfa") { IsFamilyDocument = true }));
            UIApplication none = new UIApplication(null);

            Assert.True(avail.IsCommandAvailable(project, new CategorySet()));
            // For Setup (needsProject true), both lines expect false; for Help (false), both
            // expect true, so a family document counts the same as no document.
            Assert.Equal(!needsProject, avail.IsCommandAvailable(family, new CategorySet()));
            Assert.Equal(!needsProject, avail.IsCommandAvailable(none, new CategorySet()));
        }

        /// <summary>
        /// Every command in the shipped manifest names a command class and an availability class
        /// of the add-in assembly, under the vendor its storage is locked to.
        /// </summary>
        [Fact]
        public void ManifestNamesTheAddinsCommands()
        {
            var addin = typeof(SharedData).Assembly;
            XmlDocument manifest = new XmlDocument();
            // The manifest is read from the folder the add-in assembly was loaded from, so the
            // test fails to load unless the .addin file sits beside the built assembly.
            manifest.Load(Path.Combine(Path.GetDirectoryName(addin.Location), "COBieExtension.addin"));
            // Only AddIn entries whose Type attribute is Command are checked; entries of any other
            // type are skipped.
            var commands = manifest.SelectNodes("/RevitAddIns/AddIn[@Type='Command']").Cast<XmlNode>().ToList();

            // This is sequence equality, so both the button texts and their order in the manifest
            // are fixed.
            Assert.Equal(new[] { "Setup", "Modify", "Zones", "Export", "Plain Export", "Help", "About" }, commands.Select(c => c["Text"].InnerText));
            // Guid.Parse throws on a malformed id, and the distinct count matches the entry count
            // only if no two commands share an id.
            Assert.Equal(commands.Count, commands.Select(c => Guid.Parse(c["AddInId"].InnerText)).Distinct().Count());
            foreach (XmlNode c in commands)
            {
                Assert.Equal(Path.GetFileName(addin.Location), c["Assembly"].InnerText);
                Assert.Equal(SharedData.XSVendor, c["VendorId"].InnerText);
                // Assembly.GetType returns null for a name it can't find, which the asserts below
                // report with that name as the message.
                Type command = addin.GetType(c["FullClassName"].InnerText);
                Type avail = addin.GetType(c["AvailabilityClassName"].InnerText);
                Assert.True(command != null && typeof(IExternalCommand).IsAssignableFrom(command), c["FullClassName"].InnerText);
                Assert.True(avail != null && typeof(IExternalCommandAvailability).IsAssignableFrom(avail), c["AvailabilityClassName"].InnerText);
            }
        }

        /// <summary>
        /// Each help popup a window asks for is found in the popup file shipped with the add-in.
        /// </summary>
        [Fact]
        public void EveryPopupTheFieldsAskForHasText()
        {
            // The owners are the three settings pages, the export view model, a zone, and one
            // ContactField per FieldType except Nothing, so a new enum value is checked
            // automatically.
            var owners = new object[] { new SettingsGeneral(), new SettingsUnits(), new SettingsCoords(), new ExportVM(), new ZoneData("Zone") }
                .Concat(Enum.GetValues(typeof(ContactField.FieldType)).Cast<ContactField.FieldType>()
                    .Where(t => t != ContactField.FieldType.Nothing).Select(t => (object)new ContactField(t)));
            foreach (object owner in owners)
            {
                foreach (var prop in owner.GetType().GetProperties().Where(p => p.PropertyType == typeof(PopupData)))
                {
                    PopupData pu = (PopupData)prop.GetValue(owner);
                    // The test fails on a null popup or empty text, naming the owner type,
                    // property and owner.
                    Assert.True(pu != null && pu.PopupText.Length > 0, owner.GetType().Name + "." + prop.Name + " " + owner);
                }
            }
        }
    }
}
