/*
 * Revit command that loads a parameter map into shared state and then opens the modify window as a
 * modal dialog over the host's main window.
 */
#region References
using System.Diagnostics;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using DORRENO.Revit.COBie.COBieExtension.Modify;
using Autodesk.Revit.UI;

#endregion

namespace DORRENO.Revit.COBie.COBieExtension
{
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class cmdModify : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The map is stored in SharedData before the window is created.
            SharedData.ParamMap = new ParameterMap(commandData.Application.ActiveUIDocument.Document);
            // Any load error aborts the command before the window opens.
            if (SharedData.ParamMap.LoadErrors.Count > 0)
            {
                message = "Failed to load parameter map, command could not be run.";
                return Result.Failed;
            }

            Wnd_Modify form = new Wnd_Modify(commandData.Application.ActiveUIDocument);
            WindowInteropHelper helper = new WindowInteropHelper(form);
            // Owning the WPF window by the host process's main window handle keeps the dialog
            // above it.
            helper.Owner = Process.GetCurrentProcess().MainWindowHandle;

            // Blocks until the window closes; the dialog result is ignored, so the command reports
            // success whatever the user chose.
            form.ShowDialog();
            return Result.Succeeded;
        }
    }
}
