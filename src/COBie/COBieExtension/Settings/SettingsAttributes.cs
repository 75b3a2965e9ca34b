/*
 * Holds the parameter selections for each category, loaded from the open document, and answers
 * which checked parameter names should be exported for a given category and parameter type. Its
 * dirty flag is not stored; it is derived from the category entries.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DORRENO.Revit.COBie.COBieExtension.Export;
using DORRENO.Revit.COBie.COBieExtension.Settings;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    public class SettingsAttributes : SettingsBase
    {
        public List<CategoryParameterData> catData { get; set; }
        public SettingsAttributes()
        {
            catData = new List<CategoryParameterData>();
        }
        /// <summary>
        /// Reads true if any category entry is dirty, and false on an empty list. Setting it writes
        /// the same value to every entry, so assigning false clears them all.
        /// </summary>
        public override bool isDirty
        {
            get { return (catData.Where(x => x.IsDirty).FirstOrDefault() != null); }
            set
            {
                foreach (var p in catData)
                {
                    p.IsDirty = value;                    
                }
            }
        }
        /// <summary>
        /// Assigns a new list, so earlier selections and their dirty flags are dropped.
        /// </summary>
        public void GetAttributes(UIDocument Doc)
        {
            catData = SharedData.ParamMap.GetParamsByCategory(Doc);
        }
        public List<string> GetExportableParams(BuiltInCategory bic, ParamList.ParameterTypes pType)
        {
            var po = catData.Where(x => x.Cat == bic).FirstOrDefault();
            // Returns null rather than an empty list when the category or the parameter type has
            // no entry.
            if (po == null) return null;

            var pl = po.ParamLists.Where(x => x.ParamType == pType).FirstOrDefault();
            if (pl == null) return null;

            return pl.Params.Where( x => x.IsChecked ).Select(x => x.ParamName).ToList();
        }
    }
}
