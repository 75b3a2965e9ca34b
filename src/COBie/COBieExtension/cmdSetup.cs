#region References
using System.Diagnostics;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using DORRENO.Revit.COBie.COBieExtension.Landing;
using Autodesk.Revit.UI;

#endregion

namespace DORRENO.Revit.COBie.COBieExtension
{
    /// <summary>
    /// Opens the landing window, from which contacts and default settings are set up. The
    /// parameter map is built first, because loading contacts reads it.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class cmdSetup : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            SharedData.ParamMap = new ParameterMap(commandData.Application.ActiveUIDocument.Document);
            if (SharedData.ParamMap.LoadErrors.Count > 0)
            {
                message = "Failed to load parameter map, command could not be run.";
                return Result.Failed;
            }

            Wnd_Landing form = new Wnd_Landing(commandData.Application.ActiveUIDocument);
            WindowInteropHelper helper = new WindowInteropHelper(form);
            helper.Owner = Process.GetCurrentProcess().MainWindowHandle;

            form.ShowDialog();
            return Result.Succeeded;
        }
    }
}
