#region References
using System.Diagnostics;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using DORRENO.Revit.COBie.COBieExtension.ZoneManager;
using Autodesk.Revit.UI;

#endregion

namespace DORRENO.Revit.COBie.COBieExtension
{
    /// <summary>
    /// Opens the zone manager. Its preview elements are made inside a transaction group that is
    /// rolled back, so only the zones, stored after the rollback, stay in the model.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class cmdZones : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            SharedData.ParamMap = new ParameterMap(uiDoc.Document);
            // Any load error aborts the command; Revit shows the message when Failed is returned.
            if (SharedData.ParamMap.LoadErrors.Count > 0)
            {
                message = "Failed to load parameter map, command could not be run.";
                return Result.Failed;
            }

            // The zone manager reads zones and contacts through the storage of this document.
            if (SharedData.myXS == null || SharedData.myXS.DocumentPath != uiDoc.Document.PathName)
            {
                SharedData.myXS = new COBieXS(uiDoc);
            }

            Wnd_ZoneManager form;
            using (TransactionGroup tg = new TransactionGroup(uiDoc.Document, "Zone Manager"))
            {
                tg.Start();
                form = new Wnd_ZoneManager(uiDoc.Document);
                WindowInteropHelper helper = new WindowInteropHelper(form);
                helper.Owner = Process.GetCurrentProcess().MainWindowHandle;

                form.ShowDialog();
                // Discards the preview's "Temp Mods": the 3D view, material, floor types and floors.
                tg.RollBack();
            }

            // Save only takes a snapshot; it is written to the project here, after the rollback.
            if (form.myVM.TempSaveData != null)
            {
                System.Exception ex = SharedData.myXS.SaveZones(form.myVM);
                if (ex != null)
                {
                    message = ex.Message;
                    return Result.Failed;
                }
            }
            return Result.Succeeded;
        }
    }
}
