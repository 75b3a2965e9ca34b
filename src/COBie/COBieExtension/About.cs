/*
 * Revit command that shows the Dlg_About dialog modally and reports success once the dialog is
 * closed.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

namespace DORRENO.Revit.COBie.COBieExtension
{
    [Transaction(TransactionMode.Manual)]
    public class About : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Dlg_About about = new Dlg_About();
            about.ShowDialog();
            return Result.Succeeded;
        }
    }
}
