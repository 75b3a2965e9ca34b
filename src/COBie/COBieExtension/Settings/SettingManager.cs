/*
 * Groups seven settings objects, reports whether any of them holds unsaved changes, and converts
 * all of them to and from one XML document. GetXml builds a COBieSettings root with one child
 * element per settings object, and a private create method fills each child. SetFromXml parses a
 * string, takes the first COBieSettings element and hands each of its children to the matching Set
 * method by element name. Each create method and its Set method must use the same element and
 * attribute names, because the readers skip names they do not know without any message. Clean
 * clears the dirty flags, and InitializeAttributes passes the Revit document to the attributes
 * object.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// In the debugger the object is shown by the combined isDirty value, which evaluates all seven
    /// settings objects.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Dirty={isDirty}")]
    public class SettingManager
    {
        /// <summary>
        /// The seven settings objects are created in the constructor, and isDirty, Clean and the
        /// XML methods read them without null checks, so assigning null to any of them makes those
        /// members throw.
        /// </summary>
        public SettingsGeneral General { get; set; }
        public SettingsUnits Units { get; set; }
        public SettingsNames Names { get; set; }
        public SettingsSpaces Spaces { get; set; }
        public SettingsAttributes Attributes { get; set; }
        public SettingsCoords Coords { get; set; }
        public SettingsSchedules Schedules { get; set; }

        /// <summary>
        /// True as soon as any one of the seven settings objects reports a change; the flags are
        /// only read here, never reset. For example, if only Coords.isDirty is true, the whole
        /// manager counts as dirty.
        /// </summary>
        public bool isDirty
        {
            get
            {
                if (General.isDirty || Units.isDirty || Names.isDirty || Spaces.isDirty || Attributes.isDirty || Coords.isDirty || Schedules.isDirty) return true;
                return false;
            }
        }
        /// <summary>
        /// Every settings object starts from its own defaults. SetFromXml only overwrites values
        /// that appear in the imported XML, so any value the file leaves out keeps the default set
        /// here.
        /// </summary>
        public SettingManager()
        {
            General = new SettingsGeneral();
            Units = new SettingsUnits();
            Names = new SettingsNames();
            Spaces = new SettingsSpaces();
            Coords = new SettingsCoords();
            Attributes = new SettingsAttributes();
            Schedules = new SettingsSchedules();
        }
        /// <summary>
        /// Passes the document to the attributes object. SetAttributes can tick a parameter only if
        /// its category already exists in Attributes.catData, so that list must be filled before
        /// settings are imported.
        /// </summary>
        public void InitializeAttributes(UIDocument Doc)
        {
            Attributes.GetAttributes(Doc);
        }
        /// <summary>
        /// Builds a new document on every call, so nothing is shared between calls. The section
        /// order written here does not matter on load, because SetFromXml picks each handler by
        /// element name.
        /// </summary>
        public System.Xml.XmlDocument GetXml()
        {
            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
            // The declaration states version 1.0, UTF-8 and standalone "yes". It is the document's
            // first child, and the root element is appended after it.
            System.Xml.XmlDeclaration xDeclare = xDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            xDoc.AppendChild(xDeclare);

            // The root is appended to the document only after all seven sections are filled, so it
            // is attached once, fully built.
            System.Xml.XmlElement root = xDoc.CreateElement("COBieSettings");

            System.Xml.XmlElement ndGeneral = xDoc.CreateElement("General");
            createGeneral(ref xDoc, ref ndGeneral);
            root.AppendChild(ndGeneral);

            System.Xml.XmlElement ndUnit = xDoc.CreateElement("Units");
            createUnits(ref xDoc, ref ndUnit);
            root.AppendChild(ndUnit);

            System.Xml.XmlElement ndName = xDoc.CreateElement("Names");
            createNames(ref xDoc, ref ndName);
            root.AppendChild(ndName);

            System.Xml.XmlElement ndSpaces = xDoc.CreateElement("Spaces");
            createSpaces(ref xDoc, ref ndSpaces);
            root.AppendChild(ndSpaces);

            System.Xml.XmlElement ndAttrs = xDoc.CreateElement("Attributes");
            createAttributes(ref xDoc, ref ndAttrs);
            root.AppendChild(ndAttrs);

            System.Xml.XmlElement ndCoords = xDoc.CreateElement("Coords");
            createCoords(ref xDoc, ref ndCoords);
            root.AppendChild(ndCoords);

            System.Xml.XmlElement ndSchedules = xDoc.CreateElement("Schedules");
            createSchedules(ref xDoc, ref ndSchedules);
            root.AppendChild(ndSchedules);

            xDoc.AppendChild(root);
            return xDoc;
        }
        /// <summary>
        /// Values are assigned to the settings objects one by one as they are read, without a
        /// separate validation pass. If a section throws halfway through, the sections and values
        /// already applied stay changed, and the rest are left as they were.
        /// </summary>
        public void SetFromXml(string xmlString)
        {
            // A null or empty string returns without any change and without a message.
            if (string.IsNullOrEmpty(xmlString)) return;
            try
            {
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                // With no resolver, external DTDs and external entities named in the loaded XML
                // are not fetched.
                xDoc.XmlResolver = null;
                xDoc.LoadXml(xmlString);

                // If the text has no COBieSettings element, indexing returns null and reading
                // ChildNodes throws a NullReferenceException, which the catch below reports. If
                // there are several, only the first is read.
                var ndRoot = xDoc.GetElementsByTagName("COBieSettings")[0];
                foreach (System.Xml.XmlNode nd in ndRoot.ChildNodes)
                {
                    // Unknown section names fall through to the default case and are ignored. If a
                    // section appears twice, it is applied twice, and the later values overwrite
                    // the earlier ones.
                    switch (nd.Name)
                    {
                        case "General":
                            SetGeneral(nd);
                            break;
                        case "Units":
                            SetUnits(nd);
                            break;
                        case "Names":
                            SetNames(nd);
                            break;
                        case "Spaces":
                            SetSpaces(nd);
                            break;
                        case "Attributes":
                            SetAttributes(nd);
                            break;
                        case "Coords":
                            SetCoords(nd);
                            break;
                        case "Schedules":
                            SetSchedules(nd);
                            break;
                        default: break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure ends here, including malformed XML, a missing attribute (null
                // Value access) and a Boolean or enum text that cannot be parsed. The user sees
                // the message and stack trace, and the exception is not rethrown, so the caller
                // cannot tell that the import failed.
                System.Windows.MessageBox.Show("Failed to import xml settings:\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Import Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// General, Units, Names, Coords and Schedules have their own flags reset. For Spaces and
        /// Attributes, the flag of each category entry is reset instead, and the Spaces and
        /// Attributes objects themselves are not touched here.
        /// </summary>
        public void Clean()
        {
            General.isDirty = false;
            Units.isDirty = false;
            Names.isDirty = false;
            // Only entries in the list at the time of the call are reset. Entries added later keep
            // whatever flag they are created with.
            foreach (var catData in Spaces.CategorySettings)
            {
                catData.isDirty = false;
            }
            foreach (var catData in Attributes.catData)
            {
                catData.IsDirty = false;
            }
            Coords.isDirty = false;
            Schedules.isDirty = false;
        }

        /// <summary>
        /// Each value becomes the inner text of its own child element. SetGeneral reads these by
        /// element name, so the names here and there must stay the same.
        /// </summary>
        private void createGeneral(ref System.Xml.XmlDocument xDoc, ref System.Xml.XmlElement ndRoot)
        {
            //FirstPriority
            System.Xml.XmlElement ndFirst = xDoc.CreateElement("FirstPriority");
            ndFirst.InnerText = this.General.FirstPriorityText;
            ndRoot.AppendChild(ndFirst);

            //SecondPriority
            System.Xml.XmlElement ndSecond = xDoc.CreateElement("SecondPriority");
            ndSecond.InnerText = this.General.SecondPriorityText;
            ndRoot.AppendChild(ndSecond);

            //ThirdPriority
            System.Xml.XmlElement ndThird = xDoc.CreateElement("ThirdPriority");
            ndThird.InnerText = this.General.ThirdPriorityText;
            ndRoot.AppendChild(ndThird);

            //UseRevitID
            System.Xml.XmlElement ndUseRevitID = xDoc.CreateElement("UseRevitID");
            // A bool is written as "True" or "False", which Boolean.Parse in SetGeneral reads back
            // regardless of case.
            ndUseRevitID.InnerText = this.General.UseRevitID.ToString();
            ndRoot.AppendChild(ndUseRevitID);

            //UseDescFromTypeProps
            System.Xml.XmlElement ndUseDescFromTypes = xDoc.CreateElement("DescFromTypeProps");
            // The element name is DescFromTypeProps, not the property name; SetGeneral matches
            // this shorter name.
            ndUseDescFromTypes.InnerText = this.General.UseDescFromTypeProps.ToString();
            ndRoot.AppendChild(ndUseDescFromTypes);

            //USTemplate
            System.Xml.XmlElement ndUSTemplate = xDoc.CreateElement("USTemplate");
            ndUSTemplate.InnerText = this.General.USTemplate.ToString();
            ndRoot.AppendChild(ndUSTemplate);
        }
        /// <summary>
        /// The four enum values are written by their member names. SetUnits reads them back with
        /// Enum.Parse, which is case-sensitive by default, so renaming an enum member makes older
        /// files fail to import.
        /// </summary>
        private void createUnits(ref System.Xml.XmlDocument xDoc, ref System.Xml.XmlElement ndRoot)
        {
            //Linear
            System.Xml.XmlElement ndLinear = xDoc.CreateElement("Linear");
            ndLinear.InnerText = this.Units.Linear.ToString();
            ndRoot.AppendChild(ndLinear);

            //Area
            System.Xml.XmlElement ndArea = xDoc.CreateElement("Area");
            ndArea.InnerText = this.Units.Area.ToString();
            ndRoot.AppendChild(ndArea);

            //Volume
            System.Xml.XmlElement ndVolume = xDoc.CreateElement("Volume");
            ndVolume.InnerText = this.Units.Volume.ToString();
            ndRoot.AppendChild(ndVolume);

            //Currency
            System.Xml.XmlElement ndCurrency = xDoc.CreateElement("Currency");
            ndCurrency.InnerText = this.Units.Currency.ToString();
            ndRoot.AppendChild(ndCurrency);

            //MeasurementStandard
            System.Xml.XmlElement ndStandard = xDoc.CreateElement("MeasureStandard");
            // Written under the element name MeasureStandard, which is the name SetUnits reads.
            ndStandard.InnerText = this.Units.MeasurementStandard.ToString();
            ndRoot.AppendChild(ndStandard);

            //MeasurementOverride
            System.Xml.XmlElement ndMeasureOverride = xDoc.CreateElement("MeasureOverride");
            // This is a free string, unlike the enum values above, and SetUnits reads it back
            // unchanged.
            ndMeasureOverride.InnerText = this.Units.MeasurementOverride;
            ndRoot.AppendChild(ndMeasureOverride);
        }
        /// <summary>
        /// Space, Type and System carry their append flag as an XML attribute, and the other six
        /// entries are plain child elements.
        /// </summary>
        private void createNames(ref System.Xml.XmlDocument xDoc, ref System.Xml.XmlElement ndRoot)
        {
            //Spaces
            System.Xml.XmlElement ndSpaces = xDoc.CreateElement("Space");
            ndSpaces.InnerText = this.Names.SpaceOptionText;
            // The Space element uses the attribute name AppendType, while Type and System use
            // AppendID. SetNames reads exactly these names, so they cannot be changed on one side
            // alone.
            System.Xml.XmlAttribute ndSpaceAppend = xDoc.CreateAttribute("AppendType");
            ndSpaceAppend.Value = this.Names.AppendToSpaces.ToString();
            ndSpaces.Attributes.Append(ndSpaceAppend);
            ndRoot.AppendChild(ndSpaces);

            //Types
            System.Xml.XmlElement ndTypes = xDoc.CreateElement("Type");
            ndTypes.InnerText = this.Names.TypeOptionText;
            System.Xml.XmlAttribute ndTypeAppend = xDoc.CreateAttribute("AppendID");
            ndTypeAppend.Value = this.Names.AppendToTypes.ToString();
            ndTypes.Attributes.Append(ndTypeAppend);
            ndRoot.AppendChild(ndTypes);

            //Systems
            System.Xml.XmlElement ndSystems = xDoc.CreateElement("System");
            ndSystems.InnerText = this.Names.SystemOptionText;
            System.Xml.XmlAttribute ndSystemAppend = xDoc.CreateAttribute("AppendID");
            ndSystemAppend.Value = this.Names.AppendToSystems.ToString();
            ndSystems.Attributes.Append(ndSystemAppend);
            ndRoot.AppendChild(ndSystems);

            //Doors
            System.Xml.XmlElement ndDoors = xDoc.CreateElement("Doors");
            ndDoors.InnerText = this.Names.DoorOptionText;
            ndRoot.AppendChild(ndDoors);

            //Windows
            System.Xml.XmlElement ndWindows = xDoc.CreateElement("Windows");
            ndWindows.InnerText = this.Names.WindowOptionText;
            ndRoot.AppendChild(ndWindows);

            //Families
            System.Xml.XmlElement ndFamilies = xDoc.CreateElement("Families");
            ndFamilies.InnerText = this.Names.FamilyOptionText;
            ndRoot.AppendChild(ndFamilies);

            //ZoneLists
            System.Xml.XmlElement ndZoneLists = xDoc.CreateElement("ZoneLists");
            // Both list options are written as ListOptions member names and parsed back with
            // Enum.Parse in SetNames.
            ndZoneLists.InnerText = this.Names.ListOptionZones.ToString();
            ndRoot.AppendChild(ndZoneLists);

            //ComponentsLists
            System.Xml.XmlElement ndComponentsLists = xDoc.CreateElement("ComponentLists");
            ndComponentsLists.InnerText = this.Names.ListOptionComponents.ToString();
            ndRoot.AppendChild(ndComponentsLists);

            //ComponentsInSystems
            System.Xml.XmlElement ndComponentsInSystems = xDoc.CreateElement("ComponentsInSystems");
            ndComponentsInSystems.InnerText = this.Names.ComponentsInSystems.ToString();
            ndRoot.AppendChild(ndComponentsInSystems);
        }
        /// <summary>
        /// Writes one CategorySetting element per entry in list order, with all of its data held in
        /// attributes. A category with an empty list produces a Spaces element with no children,
        /// which SetSpaces reads as an empty list.
        /// </summary>
        private void createSpaces(ref System.Xml.XmlDocument xDoc, ref System.Xml.XmlElement ndRoot)
        {
            foreach (var catData in this.Spaces.CategorySettings)
            {
                System.Xml.XmlElement ndCategorySetting = xDoc.CreateElement("CategorySetting");

                System.Xml.XmlAttribute ndSCatName = xDoc.CreateAttribute("Name");
                // The name is the key that SetSpaces uses to pair an imported entry with the entry
                // it replaces.
                ndSCatName.InnerText = catData.Name;
                ndCategorySetting.Attributes.Append(ndSCatName);

                System.Xml.XmlAttribute ndSValue = xDoc.CreateAttribute("Value");
                // The room option is written as "Value". On load it only decides whether the
                // category counts as a room (Room); the enum value itself is not kept.
                ndSValue.InnerText = catData.RoomOption.ToString();
                ndCategorySetting.Attributes.Append(ndSValue);

                // The default, all-MEP and MEP-run options are written as RoomOptionTypes member
                // names. SetSpaces passes all three to the CategoryData constructor.
                System.Xml.XmlAttribute ndDefaults = xDoc.CreateAttribute("Default");
                ndDefaults.InnerText = catData.DefaultOption.ToString();
                ndCategorySetting.Attributes.Append(ndDefaults);

                System.Xml.XmlAttribute ndAllMEPs = xDoc.CreateAttribute("AllMEP");
                ndAllMEPs.InnerText = catData.AllMepOption.ToString();
                ndCategorySetting.Attributes.Append(ndAllMEPs);

                System.Xml.XmlAttribute ndMEPRuns = xDoc.CreateAttribute("MEPRun");
                ndMEPRuns.InnerText = catData.MepRunOption.ToString();
                ndCategorySetting.Attributes.Append(ndMEPRuns);

                ndRoot.AppendChild(ndCategorySetting);
            }
        }
        /// <summary>
        /// Writes one CategoryParameterSetting element for every category, even one with no ticked
        /// parameters. Only ticked parameters are listed, so the file records which parameters are
        /// selected and nothing about those that are not.
        /// </summary>
        private void createAttributes(ref System.Xml.XmlDocument xDoc, ref System.Xml.XmlElement ndRoot)
        {
            foreach (var category in this.Attributes.catData)
            {
                System.Xml.XmlElement ndCategorySetting = xDoc.CreateElement("CategoryParameterSetting");

                System.Xml.XmlAttribute ndCatName = xDoc.CreateAttribute("Name");
                ndCatName.Value = category.CatName;
                ndCategorySetting.Attributes.Append(ndCatName);

                System.Xml.XmlAttribute ndBIC = xDoc.CreateAttribute("BIC");
                // The category enum is written by its member name. SetAttributes uses this BIC
                // value, not the display name, to find the category again.
                ndBIC.Value = category.Cat.ToString();
                ndCategorySetting.Attributes.Append(ndBIC);

                foreach (var pSet in category.ParamLists)
                {
                    // All parameter lists of the category go into one flat set of Parameter
                    // elements. The IsInstance flag is what lets SetAttributes send each one back
                    // to the instance list or the type list.
                    var pPicked = pSet.Params.Where(x => x.IsChecked);
                    foreach (var p in pPicked)
                    {
                        System.Xml.XmlElement ndParameter = xDoc.CreateElement("Parameter");

                        System.Xml.XmlAttribute ndName = xDoc.CreateAttribute("Name");
                        ndName.InnerText = p.ParamName;
                        ndParameter.Attributes.Append(ndName);

                        System.Xml.XmlAttribute ndIsInstance = xDoc.CreateAttribute("IsInstance");
                        // Written as "True" or "False"; on load, True selects the Instance
                        // parameter list and False the Type list.
                        ndIsInstance.InnerText = p.IsInstance.ToString();
                        ndParameter.Attributes.Append(ndIsInstance);

                        ndCategorySetting.AppendChild(ndParameter);
                    }
                }
                ndRoot.AppendChild(ndCategorySetting);
            }
        }
        /// <summary>
        /// Each bounding-box choice is written as a Boolean text. The element names use plural
        /// forms such as FamiliesByBoundingBox, which SetCoords matches.
        /// </summary>
        private void createCoords(ref System.Xml.XmlDocument xDoc, ref System.Xml.XmlElement ndRoot)
        {
            //FamilyByBoundingBox
            System.Xml.XmlElement ndFamilyCoord = xDoc.CreateElement("FamiliesByBoundingBox");
            ndFamilyCoord.InnerText = this.Coords.FamilyByBoundingBox.ToString();
            ndRoot.AppendChild(ndFamilyCoord);

            //FloorByBoundingBox
            System.Xml.XmlElement ndFloorCoord = xDoc.CreateElement("FloorsByBoundingBox");
            ndFloorCoord.InnerText = this.Coords.FloorsByBoundingBox.ToString();
            ndRoot.AppendChild(ndFloorCoord);

            //RoomByBoundingBox
            System.Xml.XmlElement ndRoomCoord = xDoc.CreateElement("RoomsByBoundingBox");
            ndRoomCoord.InnerText = this.Coords.RoomsByBoundingBox.ToString();
            ndRoot.AppendChild(ndRoomCoord);

            //SpaceByBoundingBox
            System.Xml.XmlElement ndSpaceCoord = xDoc.CreateElement("SpacesByBoundingBox");
            ndSpaceCoord.InnerText = this.Coords.SpacesByBoundingBox.ToString();
            ndRoot.AppendChild(ndSpaceCoord);
        }
        /// <summary>
        /// Writes twelve Boolean flags, one element each, and SetSchedules matches them by name.
        /// </summary>
        private void createSchedules(ref System.Xml.XmlDocument xDoc, ref System.Xml.XmlElement ndRoot)
        {
            //Families
            System.Xml.XmlElement ndFamilies = xDoc.CreateElement("Families");
            ndFamilies.InnerText = this.Schedules.Families.ToString();
            ndRoot.AppendChild(ndFamilies);

            //Doors
            System.Xml.XmlElement ndDoors = xDoc.CreateElement("Doors");
            ndDoors.InnerText = this.Schedules.Doors.ToString();
            ndRoot.AppendChild(ndDoors);

            //Windows
            System.Xml.XmlElement ndWindows = xDoc.CreateElement("Windows");
            ndWindows.InnerText = this.Schedules.Windows.ToString();
            ndRoot.AppendChild(ndWindows);

            //Types
            System.Xml.XmlElement ndTypes = xDoc.CreateElement("Types");
            ndTypes.InnerText = this.Schedules.Types.ToString();
            ndRoot.AppendChild(ndTypes);

            //Spaces
            System.Xml.XmlElement ndSpaces = xDoc.CreateElement("Spaces");
            ndSpaces.InnerText = this.Schedules.Spaces.ToString();
            ndRoot.AppendChild(ndSpaces);

            //Rooms
            System.Xml.XmlElement ndRooms = xDoc.CreateElement("Rooms");
            ndRooms.InnerText = this.Schedules.Rooms.ToString();
            ndRoot.AppendChild(ndRooms);

            //DuctSystems
            System.Xml.XmlElement ndDuctSystems = xDoc.CreateElement("DuctSystems");
            ndDuctSystems.InnerText = this.Schedules.DuctSystems.ToString();
            ndRoot.AppendChild(ndDuctSystems);

            //PipeSystems
            System.Xml.XmlElement ndPipeSystems = xDoc.CreateElement("PipeSystems");
            ndPipeSystems.InnerText = this.Schedules.PipeSystems.ToString();
            ndRoot.AppendChild(ndPipeSystems);

            //ElectricalCircuits
            System.Xml.XmlElement ndCircuits = xDoc.CreateElement("Circuits");
            // ElectricalCircuits is stored under the shorter element name Circuits.
            ndCircuits.InnerText = this.Schedules.ElectricalCircuits.ToString();
            ndRoot.AppendChild(ndCircuits);

            //SwitchSystems
            System.Xml.XmlElement ndSwitchSystems = xDoc.CreateElement("SwitchSystems");
            ndSwitchSystems.InnerText = this.Schedules.SwitchSystems.ToString();
            ndRoot.AppendChild(ndSwitchSystems);

            //Levels
            System.Xml.XmlElement ndLevels = xDoc.CreateElement("Levels");
            ndLevels.InnerText = this.Schedules.Levels.ToString();
            ndRoot.AppendChild(ndLevels);

            //OmniClass
            System.Xml.XmlElement ndOmniClass = xDoc.CreateElement("OmniClass");
            ndOmniClass.InnerText = this.Schedules.OmniClass.ToString();
            ndRoot.AppendChild(ndOmniClass);
        }

        /// <summary>
        /// Assigns each recognised child in the order it appears and ignores unknown names. If a
        /// child is missing, that setting keeps its current value.
        /// </summary>
        private void SetGeneral(System.Xml.XmlNode nd)
        {
            foreach (System.Xml.XmlNode ndSettings in nd.ChildNodes)
            {
                switch (ndSettings.Name)
                {
                    case "FirstPriority":
                        this.General.FirstPriorityText = ndSettings.InnerText;
                        break;
                    case "SecondPriority":
                        this.General.SecondPriorityText = ndSettings.InnerText;
                        break;
                    case "ThirdPriority":
                        this.General.ThirdPriorityText = ndSettings.InnerText;
                        break;
                    case "UseRevitID":
                        // Boolean.Parse accepts only "True" or "False", in any case, with
                        // surrounding whitespace allowed. Any other text, such as "1" or "yes",
                        // throws, and the exception ends the whole import in SetFromXml's catch.
                        this.General.UseRevitID = Boolean.Parse(ndSettings.InnerText);
                        break;
                    case "DescFromTypeProps":
                        this.General.UseDescFromTypeProps = Boolean.Parse(ndSettings.InnerText);
                        break;
                    case "USTemplate":
                        this.General.USTemplate = Boolean.Parse(ndSettings.InnerText);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Each enum text must name a member of the target enum. Enum.Parse also accepts a numeric
        /// string, so "2" would parse into the member whose value is 2 even if no file written by
        /// createUnits contains it.
        /// </summary>
        private void SetUnits(System.Xml.XmlNode nd)
        {
            foreach (System.Xml.XmlNode ndSettings in nd.ChildNodes)
            {
                switch (ndSettings.Name)
                {
                    case "Linear":
                        this.Units.Linear = (SettingsUnits.LinearUnit)Enum.Parse(typeof(SettingsUnits.LinearUnit), ndSettings.InnerText);
                        break;
                    case "Area":
                        this.Units.Area = (SettingsUnits.AreaUnit)Enum.Parse(typeof(SettingsUnits.AreaUnit), ndSettings.InnerText);
                        break;
                    case "Volume":
                        this.Units.Volume = (SettingsUnits.VolumeUnit)Enum.Parse(typeof(SettingsUnits.VolumeUnit), ndSettings.InnerText);
                        break;
                    case "Currency":
                        this.Units.Currency = (SettingsUnits.CurrencyUnit)Enum.Parse(typeof(SettingsUnits.CurrencyUnit), ndSettings.InnerText);
                        break;
                    case "MeasureStandard":
                        this.Units.MeasurementStandard = (SettingsUnits.MeasurementStandards)Enum.Parse(typeof(SettingsUnits.MeasurementStandards), ndSettings.InnerText);
                        break;
                    case "MeasureOverride":
                        // Assigned as read, so an empty element sets an empty override string.
                        this.Units.MeasurementOverride = ndSettings.InnerText;
                        break;
                    default: break;
                }
            }
        }
        /// <summary>
        /// For Space, Type and System the inner text sets the option and an attribute sets the
        /// append flag. A missing attribute gives null, and reading its Value throws, which aborts
        /// the import.
        /// </summary>
        private void SetNames(System.Xml.XmlNode nd)
        {
            foreach (System.Xml.XmlNode ndSettings in nd.ChildNodes)
            {
                switch (ndSettings.Name)
                {
                    case "Space":
                        this.Names.SpaceOptionText = ndSettings.InnerText;
                        // Reads AppendType to match what createNames writes for the Space element.
                        this.Names.AppendToSpaces = Boolean.Parse(ndSettings.Attributes["AppendType"].Value);
                        break;
                    case "Type":
                        this.Names.TypeOptionText = ndSettings.InnerText;
                        this.Names.AppendToTypes = Boolean.Parse(ndSettings.Attributes["AppendID"].Value);
                        break;
                    case "System":
                        this.Names.SystemOptionText = ndSettings.InnerText;
                        this.Names.AppendToSystems = Boolean.Parse(ndSettings.Attributes["AppendID"].Value);
                        break;
                    case "Doors":
                        this.Names.DoorOptionText = ndSettings.InnerText;
                        break;
                    case "Windows":
                        this.Names.WindowOptionText = ndSettings.InnerText;
                        break;
                    case "Families":
                        this.Names.FamilyOptionText = ndSettings.InnerText;
                        break;
                    case "ZoneLists":
                        // The same ListOptions enum serves both the zone list and the component
                        // list.
                        this.Names.ListOptionZones = (SettingsNames.ListOptions)Enum.Parse(typeof(SettingsNames.ListOptions), ndSettings.InnerText);
                        break;
                    case "ComponentLists":
                        this.Names.ListOptionComponents = (SettingsNames.ListOptions)Enum.Parse(typeof(SettingsNames.ListOptions), ndSettings.InnerText);
                        break;
                    case "ComponentsInSystems":
                        this.Names.ComponentsInSystems = Boolean.Parse(ndSettings.InnerText);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Unlike the other readers, this one rebuilds its list instead of updating entries in
        /// place.
        /// </summary>
        private void SetSpaces(System.Xml.XmlNode nd)
        {
            // The existing list is emptied before reading. A Spaces element with no children
            // leaves no categories at all, and a failure part-way keeps only the entries read so
            // far. The entries replaced are kept to compare the imported choices with.
            var replaced = this.Spaces.CategorySettings.ToList();
            this.Spaces.CategorySettings.Clear();

            foreach (System.Xml.XmlNode ndCat in nd.ChildNodes)
            {
                // Every CategorySetting must carry all five attributes: Name, Value, Default,
                // AllMEP and MEPRun. If one is missing, the null Value access throws, which aborts
                // the import and leaves the list holding only the entries read before it.
                string catName = ndCat.Attributes["Name"].Value;
                CategoryData.RoomOptionTypes roomOption = (CategoryData.RoomOptionTypes)Enum.Parse(typeof(CategoryData.RoomOptionTypes), ndCat.Attributes["Value"].Value);
                CategoryData.RoomOptionTypes defOption = (CategoryData.RoomOptionTypes)Enum.Parse(typeof(CategoryData.RoomOptionTypes), ndCat.Attributes["Default"].Value);
                CategoryData.RoomOptionTypes allOption = (CategoryData.RoomOptionTypes)Enum.Parse(typeof(CategoryData.RoomOptionTypes), ndCat.Attributes["AllMEP"].Value);
                CategoryData.RoomOptionTypes runOption = (CategoryData.RoomOptionTypes)Enum.Parse(typeof(CategoryData.RoomOptionTypes), ndCat.Attributes["MEPRun"].Value);

                // The default, all-MEP and MEP-run options go into the constructor. The Value
                // option is not passed to it and only sets asRoom below.
                CategoryData catData = new CategoryData(catName, defOption, allOption, runOption);

                if (roomOption == CategoryData.RoomOptionTypes.Room)
                    catData.asRoom = true;
                else
                    catData.asRoom = false;
                // The new entry starts clean on its default, so it is marked dirty here when its
                // choice differs from the one it replaces, as the other pages' setters do.
                CategoryData old = replaced.FirstOrDefault(x => x.Name == catName);
                if (old != null && old.asRoom != catData.asRoom)
                    catData.isDirty = true;

                // Entries are kept in file order, and old categories missing from the file are
                // dropped.
                this.Spaces.CategorySettings.Add(catData);
            }
        }
        /// <summary>
        /// Only ticks parameters and never clears a tick, so the result is the union of what was
        /// already ticked and what the file lists. Categories, parameter lists or parameter names
        /// that cannot be found are skipped without a message.
        /// </summary>
        private void SetAttributes(System.Xml.XmlNode nd)
        {
            foreach (System.Xml.XmlNode ndCategorySetting in nd.ChildNodes)
            {
                // The BIC text must name a BuiltInCategory member. Otherwise Enum.Parse throws and
                // the import stops.
                BuiltInCategory bic = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), ndCategorySetting.Attributes["BIC"].Value);
                // Lookup is by category enum value, so a category whose display name changed is
                // still matched.
                var catData = this.Attributes.catData.Where(x => x.Cat == bic).FirstOrDefault();
                if (catData != null)
                {
                    // Each child is cast to XmlElement, so every child of a
                    // CategoryParameterSetting must be an element. A comment or other node type
                    // would throw an InvalidCastException during the loop.
                    foreach (System.Xml.XmlElement ndParameter in ndCategorySetting.ChildNodes)
                    {
                        string pName = ndParameter.Attributes["Name"].Value;
                        bool isInstance = Boolean.Parse(ndParameter.Attributes["IsInstance"].Value);
                        ParamList pList;

                        // The IsInstance flag selects the first instance list or the first type
                        // list of the category. If a category has several lists of one kind, only
                        // the first is searched.
                        if (isInstance)
                            pList = catData.ParamLists.Where(x => x.ParamType == ParamList.ParameterTypes.Instance).FirstOrDefault();
                        else
                            pList = catData.ParamLists.Where(x => x.ParamType == ParamList.ParameterTypes.Type).FirstOrDefault();

                        if (pList != null)
                        {
                            // Names are compared exactly and case-sensitively, and only the first
                            // parameter with that name is ticked.
                            var param = pList.Params.Where(x => x.ParamName == pName).FirstOrDefault();
                            if (param != null)
                                param.IsChecked = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets the four bounding-box choices by element name. Any name other than the four plural
        /// forms written by createCoords is ignored.
        /// </summary>
        private void SetCoords(System.Xml.XmlNode nd)
        {
            foreach (System.Xml.XmlNode ndSettings in nd.ChildNodes)
            {
                switch (ndSettings.Name)
                {
                    case "FamiliesByBoundingBox":
                        this.Coords.FamilyByBoundingBox = Boolean.Parse(ndSettings.InnerText);
                        break;
                    case "FloorsByBoundingBox":
                        this.Coords.FloorsByBoundingBox = Boolean.Parse(ndSettings.InnerText);
                        break;
                    case "RoomsByBoundingBox":
                        this.Coords.RoomsByBoundingBox = Boolean.Parse(ndSettings.InnerText);
                        break;
                    case "SpacesByBoundingBox":
                        this.Coords.SpacesByBoundingBox = Boolean.Parse(ndSettings.InnerText);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Sets the twelve schedule flags the same way. A flag whose element is missing keeps its
        /// current value, and a non-Boolean text aborts the import.
        /// </summary>
        private void SetSchedules(System.Xml.XmlNode nd)
        {
            foreach (System.Xml.XmlNode ndSettings in nd.ChildNodes)
            {
                switch (ndSettings.Name)
                {
                    case "Families":
                        this.Schedules.Families = Boolean.Parse(ndSettings.InnerText);
                        break;
                    case "Doors":
                        this.Schedules.Doors = Boolean.Parse(ndSettings.InnerText);
                        break;
                    case "Windows":
                        this.Schedules.Windows = Boolean.Parse(ndSettings.InnerText);
                        break;
                    case "Types":
                        this.Schedules.Types = Boolean.Parse(ndSettings.InnerText);
                        break;
                    case "Spaces":
                        this.Schedules.Spaces = Boolean.Parse(ndSettings.InnerText);
                        break;
                    case "Rooms":
                        this.Schedules.Rooms = Boolean.Parse(ndSettings.InnerText);
                        break;
                    case "DuctSystems":
                        this.Schedules.DuctSystems = Boolean.Parse(ndSettings.InnerText);
                        break;
                    case "PipeSystems":
                        this.Schedules.PipeSystems = Boolean.Parse(ndSettings.InnerText);
                        break;
                    // Matches the shorter element name Circuits that createSchedules writes for
                    // ElectricalCircuits.
                    case "Circuits":
                        this.Schedules.ElectricalCircuits = Boolean.Parse(ndSettings.InnerText);
                        break;
                    case "SwitchSystems":
                        this.Schedules.SwitchSystems = Boolean.Parse(ndSettings.InnerText);
                        break;
                    case "Levels":
                        this.Schedules.Levels = Boolean.Parse(ndSettings.InnerText);
                        break;
                    case "OmniClass":
                        this.Schedules.OmniClass = Boolean.Parse(ndSettings.InnerText);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
