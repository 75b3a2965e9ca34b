/*
 * Decides whether Revit enables each command of the add-in. Setup, modify and export are enabled
 * only when a project document is active, and are turned off when no document is open or the
 * active one is a family. Help and about are always enabled. None of the classes look at the
 * selected categories.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace DORRENO.Revit.COBie.COBieExtension
{
    // Available commands for COBie
    #region SetupCommands
    
    public class AvailSetup : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // With no open document, ActiveUIDocument is null, so this test must come first;
            // reading .Document before it would throw.
            if(applicationData.ActiveUIDocument == null)
            {
                return false;
            }
            else
            {
                // A family document has no project context for these commands, so they stay
                // disabled there.
                if(applicationData.ActiveUIDocument.Document.IsFamilyDocument == true)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
    }
    
    /// <summary>
    /// Applies the same rule as AvailSetup, and as a separate type it can be changed without
    /// affecting the other commands.
    /// </summary>
    public class AvailModify : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            if(applicationData.ActiveUIDocument == null)
            {
                return false;
            }
            else
            {
                if(applicationData.ActiveUIDocument.Document.IsFamilyDocument == true)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
    }   
    
    /// <summary>
    /// Export uses the same project-only rule, so it stays greyed out while a family is being
    /// edited.
    /// </summary>
    public class AvailExport : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            if(applicationData.ActiveUIDocument == null)
            {
                return false;
            }
            else
            {
                if(applicationData.ActiveUIDocument.Document.IsFamilyDocument == true)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
    }

    /// <summary>
    /// Returns true even when no document is open.
    /// </summary>
    public class AvailHelp : IExternalCommandAvailability
    {
        // Always Available
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }

    public class AvailAbout : IExternalCommandAvailability
    {
        // Always Available
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
    #endregion
}
