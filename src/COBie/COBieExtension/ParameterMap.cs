using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DORRENO.Revit.COBie.COBieExtension.Settings;

namespace DORRENO.Revit.COBie.COBieExtension
{
    /// <summary>
    /// One entry of the parameter map: the key the add-in asks for, the Revit parameter that holds
    /// its value, and the COBie sheet and column it fills. Only COBie.Type.AssetType lists
    /// categories.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ParameterName} : {RevitParameter} : {COBieSheet}.{COBieColumn}")]
    public class ParameterMapping
    {
        public string ParameterName { get; set; }
        public string RevitParameter { get; set; }
        public string COBieSheet { get; set; }
        public string COBieColumn { get; set; }
        public List<BuiltInCategory> BICategories { get; set; }

        public ParameterMapping()
        {
            BICategories = new List<BuiltInCategory>();
        }
    }

    /// <summary>
    /// The parameter map read from the data file shipped beside the add-in. Problems reading it are
    /// kept in LoadErrors rather than thrown, so each command can refuse to run on a broken map.
    /// </summary>
    public class ParameterMap
    {
        public const string MapFileName = "COBie.Extension.ParameterMap.xml";

        /// <summary>
        /// Toolkit: the project still holds the older toolkit's hidden contacts parameter.
        /// </summary>
        public enum ParameterSystems { Extension, Toolkit }

        public List<Exception> LoadErrors { get; private set; }
        public List<ParameterMapping> Mappings { get; private set; }
        public ParameterSystems System { get; private set; }

        public ParameterMap(Document doc)
        {
            LoadErrors = new List<Exception>();
            Mappings = new List<ParameterMapping>();
            System = ParameterSystems.Extension;
            if (doc != null && doc.ProjectInformation != null && doc.ProjectInformation.LookupParameter("AcCOBie_StoredCOBieContacts") != null)
                System = ParameterSystems.Toolkit;

            string path = Path.Combine(SharedData.AddinFolder, MapFileName);
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(path);
                foreach (XmlElement nd in xDoc.DocumentElement.GetElementsByTagName("Mapping"))
                {
                    try
                    {
                        ParameterMapping pm = new ParameterMapping();
                        pm.ParameterName = nd.GetAttribute("Key");
                        pm.RevitParameter = nd.GetAttribute("Parameter");
                        pm.COBieSheet = nd.GetAttribute("Sheet");
                        pm.COBieColumn = nd.GetAttribute("Column");
                        if (string.IsNullOrEmpty(pm.ParameterName) || string.IsNullOrEmpty(pm.RevitParameter))
                            throw new FormatException("A mapping in " + MapFileName + " has no Key or Parameter: " + nd.OuterXml);
                        // Categories are named as BuiltInCategory members, e.g. OST_Doors.
                        foreach (XmlElement cat in nd.GetElementsByTagName("Category"))
                            pm.BICategories.Add((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), cat.InnerText.Trim()));
                        Mappings.Add(pm);
                    }
                    catch (Exception ex)
                    {
                        LoadErrors.Add(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LoadErrors.Add(ex);
            }
        }

        /// <summary>
        /// Name of the Revit parameter mapped to the key, or an empty string for an unknown key.
        /// </summary>
        public string GetParamName(string key)
        {
            ParameterMapping pm = Mappings.Where(x => x.ParameterName == key).FirstOrDefault();
            return pm == null ? string.Empty : pm.RevitParameter;
        }

        /// <summary>
        /// One entry per category whose elements carry parameters, listing the parameters found on
        /// its types and on its instances, ordered by category name.
        /// </summary>
        public List<CategoryParameterData> GetParamsByCategory(UIDocument uidoc)
        {
            Dictionary<BuiltInCategory, CategoryParameterData> cats = new Dictionary<BuiltInCategory, CategoryParameterData>();
            IEnumerable<Element> elems = new FilteredElementCollector(uidoc.Document).WhereElementIsNotElementType().ToElements()
                .Concat(new FilteredElementCollector(uidoc.Document).WhereElementIsElementType().ToElements());
            foreach (Element e in elems)
            {
                if (e.Category == null || !e.Category.AllowsBoundParameters)
                    continue;
                BuiltInCategory bic = (BuiltInCategory)e.Category.Id.IntegerValue;
                CategoryParameterData cpd;
                if (!cats.TryGetValue(bic, out cpd))
                    cpd = new CategoryParameterData(bic) { CatName = e.Category.Name };
                foreach (Parameter p in e.GetOrderedParameters())
                    cpd.AddParameter(p, !(e is ElementType));
                if (cpd.HasParameters)
                    cats[bic] = cpd;
            }
            return cats.Values.OrderBy(x => x.CatName).ToList();
        }
    }
}
