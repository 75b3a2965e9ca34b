/*
 * Revit command that opens SharedData.HelpLink through the shell, which lets Windows pick the
 * handler, and then reports success.
 */
using System.Diagnostics;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

namespace DORRENO.Revit.COBie.COBieExtension
{
    [Transaction(TransactionMode.Manual)]
    public class Help : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Process.Start(SharedData.HelpLink);
            return Result.Succeeded;
        }
    }
}
