/*
 * Runs a WPF dialog for grouping Revit rooms and spaces into zones, with a ZoneManagerVM built
 * from the document as its shared state and DataContext. The constructor can first build a
 * temporary isometric 3D preview. In it, each room with a valid outline gets a temporary floor
 * whose thickness equals the room's height. It then binds routed commands to the buttons. Dragging
 * a SpaceData onto a ZoneData tree item adds it to that zone, and the remove handlers take it out
 * again. Each change raises "TopItems" on the view model. Saving goes through SaveTempData, and
 * closing runs a dirty check that can cancel the close.
 */
namespace DORRENO.Revit.COBie.COBieExtension.ZoneManager
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Windows.Input;
    using System.ComponentModel; 
    using System.Windows.Media;
    using System.Windows.Controls;
    using System.Windows;
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using System.Windows.Interop;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Interaction logic for Wnd_ZoneManager.xaml
    /// </summary>
    public partial class Wnd_ZoneManager : Window
    {
        /// <summary>
        /// Shared by every handler below and set as the window's DataContext, so bindings and
        /// code-behind act on the same zone and space collections.
        /// </summary>
        public ZoneManagerVM myVM;

        /// <summary>
        /// The RoutedCommand fields are created before InitializeComponent, so they already exist
        /// while the XAML loads.
        /// </summary>
        public Wnd_ZoneManager(Document Doc)
        {
            cmdNewZone = new RoutedCommand();
            cmdRename = new RoutedCommand();
            cmdDelete = new RoutedCommand();
            cmdAll = new RoutedCommand();
            cmdCatBrowse = new RoutedCommand();
            cmdCancel = new RoutedCommand();
            cmdSave = new RoutedCommand();
            cmdSaveFinish = new RoutedCommand();
            cmdRemoveFromZone = new RoutedCommand();

            InitializeComponent();

            myVM = new ZoneManagerVM(Doc, null);
            this.DataContext = myVM;

            //Determine if there are many spaces in the model.  If so, ask user if 
            //they would like to create a preview (it may take a long time)
            if(myVM.AllSpaces.Count>100)
            {
                // The prompt appears only above 100 spaces: 101 spaces asks, while exactly 100
                // goes straight on with the view model's own ShowPreview value.
                string sMessage = "This model has a large number of Rooms/Spaces and may take several minutes to generate the Zone Manager preview.  Please select an option below to proceed.";

                TaskDialog td = new TaskDialog("Show Preview?");
                // With cancellation off, the user must pick a command link. Only "Skip Preview"
                // turns the preview off, and "Load Preview" leaves ShowPreview as the view model
                // set it.
                td.AllowCancellation = false;
                td.MainContent = sMessage;
                td.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
                td.MainInstruction = "Would you like to skip preview generation?";
                td.TitleAutoPrefix = false;
                td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Skip Preview", "Do not generate the preview window, allowing the dialog to load faster.");    
                td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Load Preview", "Generate the preview window.  This will take additional load time but will allow visualization of the rooms/spaces on the dialog.");
                TaskDialogResult tdr = td.Show();

                if(tdr == TaskDialogResult.CommandLink1)
                {
                    myVM.ShowPreview = false;
                }
            }


            // Everything down to the second commit builds the temporary view, floor types and
            // floors that the preview shows.
            if (myVM.ShowPreview)
            {

                // This transaction is committed inside cmdZones' transaction group, which is rolled
                // back when the window closes, so the view, the material and the floor type changes
                // do not stay in the document.
                using (Transaction t = new Transaction(Doc, "Temp Mods"))
                {
                    t.Start();

                    //Create a default isometric 3d view for visualization
                    var VF = from x in new FilteredElementCollector(Doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                             where x.ViewFamily == ViewFamily.ThreeDimensional
                             select x;

                    // First requires at least one 3D view family type in the document, and the
                    // view is created from that type.
                    View3D TmpView = View3D.CreateIsometric(Doc, VF.First().Id);
                    // A locked 3D view is unlocked before its category and element settings are
                    // changed below.
                    if(TmpView.IsLocked)
                    {
                        TmpView.Unlock();
                    }

                    //Identify all categories in the model.  Exclude those categories that 
                    //do not support parameters.  Provide special handling to the 
                    // - Walls
                    // - Roofs
                    // - Doors
                    // - Windows
                    //These categories need an override instead of the default hide in the view settings.

                    List<BuiltInCategory> lstOverrideCats = new List<BuiltInCategory>();
                    // These four categories are faded with the override settings instead of
                    // hidden, so walls, roofs, doors and windows stay visible as context around
                    // the rooms.
                    lstOverrideCats.Add(BuiltInCategory.OST_Walls);
                    lstOverrideCats.Add(BuiltInCategory.OST_Roofs);
                    lstOverrideCats.Add(BuiltInCategory.OST_Doors);
                    lstOverrideCats.Add(BuiltInCategory.OST_Windows);

                    List<Category> lstCats = new List<Category>();
                    List<int> lstIntCats = new List<int>();
                    // The collector is limited to the new view, so only categories with elements
                    // in it are listed. The integer id list keeps each category to one entry, and
                    // categories that cannot take bound parameters are left out.
                    foreach (Element e in new FilteredElementCollector(Doc, TmpView.Id).WhereElementIsNotElementType())
                    {
                        if (e.Category != null && e.Category.AllowsBoundParameters && !lstIntCats.Contains(e.Category.Id.IntegerValue))
                        {
                            lstCats.Add(e.Category);
                            lstIntCats.Add(e.Category.Id.IntegerValue);
                        }
                    }

                    // One settings object is used both for the category overrides and for each
                    // existing floor: halftone, coarse detail and 70 percent surface transparency.
                    OverrideGraphicSettings ogs;
                    ogs = new OverrideGraphicSettings();
                    ogs.SetHalftone(true);
                    ogs.SetDetailLevel(ViewDetailLevel.Coarse);
                    ogs.SetSurfaceTransparency(70);

                    //Apply Category Visibilities to the temporary isometric view
                    //Only enabled model categories will be visible within the view. 
                    foreach (Category c in lstCats)
                    {
                        //Handle categories that need override
                        if (c.Id.IntegerValue != (int)BuiltInCategory.OST_Floors)
                        {
                            // The category id is cast to BuiltInCategory and compared with the
                            // four override categories; any other id falls to the hide branch.
                            if (lstOverrideCats.Contains((BuiltInCategory)c.Id.IntegerValue))
                            {
                                // A category whose override fails is skipped silently and the loop
                                // moves on.
                                try
                                {
                                    TmpView.SetCategoryOverrides(c.Id, ogs);
                                }
                                catch { }
                            }
                            else
                            {
                                // Hiding is wrapped the same way, so a category that cannot be
                                // hidden stays as it was.
                                try
                                {
                                    TmpView.SetVisibility(c, false);
                                }
                                catch { }
                            }
                        }
                        else
                        //Floor category is only thing to show
                        {
                            try
                            {
                                // Floors stay visible, but each floor already in the view is faded
                                // element by element. The temporary floors are created after this
                                // loop, so they do not get the faded look. If one element fails,
                                // the shared try stops the rest of this floor loop.
                                TmpView.SetVisibility(c, true);

                                //Handle individual element visibilities to show
                                foreach (Element e in new FilteredElementCollector(Doc, TmpView.Id).OfCategoryId(c.Id).WhereElementIsNotElementType())
                                {
                                    TmpView.SetElementOverrides(e.Id, ogs);
                                }
                            }
                            catch { }
                        }
                    }

                    // Shaded display with edges lets the green transparent material of the
                    // temporary floors show in the preview.
                    TmpView.DisplayStyle = DisplayStyle.ShadingWithEdges;

                    // The view model keeps the temporary view so other code can reach it.
                    myVM.PreviewView = TmpView;


                    //Apply a temporary material to a floor type used to create the temporary floors that will be 
                    //sketched on each room within the model.  This step sets the thickness and a graphical material
                    //on the floor type so the rooms/spaces are easy to see.
                    var FloorTypes = from x in new FilteredElementCollector(Doc).OfClass(typeof(FloorType)).Cast<FloorType>()
                                  where x.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Floors && FloorHasCompoundStructure(x)
                                  select x;

                    //Get first floor type
                    FloorType RT = FloorTypes.FirstOrDefault();
                    
                    //Remove any layers after the first, from the copy that is set back on RT below
                    CompoundStructure RTCS = RT.GetCompoundStructure();
                    // Layers are deleted from the highest index down to 1 so the remaining indexes
                    // do not shift. For example, with 3 layers it deletes index 2 and then index
                    // 1, leaving only layer 0.
                    if(RTCS.LayerCount > 1)
                    {
                        for (int LayerCounter = RTCS.LayerCount - 1; LayerCounter >= 1; LayerCounter --)
                        {
                            RTCS.DeleteLayer(LayerCounter);
                        }
                    }

                    //Create a temporary material to use
                    ElementId mid = Material.Create(Doc, "##COBie Temp Display Material##");
                    // The new material is made green with 60 percent transparency so room volumes
                    // stand out through the faded model.
                    Material m = (Material)(Doc.GetElement(mid));
                    m.Transparency = 60;
                    m.Color = new Autodesk.Revit.DB.Color(0, 255, 0);
                    // The material goes on layer 0, the only layer left, and SetCompoundStructure
                    // writes the edited structure back to the floor type.
                    RTCS.SetMaterialId(0, mid);
                    RT.SetCompoundStructure(RTCS);

                    //Dictionary used to store a collection of floor types by room height.  As we duplicate each
                    //floor type, we will store it within this hash to make it easy to retrieve/reference
                    Dictionary<double, FloorType> Heights = new Dictionary<double, FloorType>();
                    // Keys are exact layer widths in Revit's internal feet, so 10.0 and 10.0000001
                    // would map to two different floor types. The first floor type is stored under
                    // its own width.
                    Heights.Add(RT.GetCompoundStructure().GetLayerWidth(0), RT);

                    // Revit allows one open transaction at a time, so this one is committed before
                    // the floor transaction starts.
                    t.Commit();

                    //switch to the new transaction -- failure handling needed to apply sketch then delete it
                    using (Transaction sk_Floors = new Transaction(Doc, "Create Temporary Roofs"))
                    {

                        // The floors get their own transaction so its failure handling applies
                        // only to the sketches.
                        sk_Floors.Start();

                        //Setup failure handling to delete failures since we expect
                        //some to occur when the sketches are applied (overlapping rooms)
                        FailureHandlingOptions FO = sk_Floors.GetFailureHandlingOptions();
                        // FP is set as the failures preprocessor for this transaction, so warnings
                        // raised when floors are committed pass through it.
                        FloorsFailureProcessor FP = new FloorsFailureProcessor();
                        FO.SetFailuresPreprocessor(FP);
                        sk_Floors.SetFailureHandlingOptions(FO);

                        
                        //Loop through each room and apply a floor to it
                        foreach (SpaceData SD in myVM.AllSpaces.Where(x => x.HasValidOutline))
                        {
                           
                            // Ids that do not resolve to a SpatialElement give null, and that
                            // space is skipped.
                            SpatialElement SE = Doc.GetElement(SD.ID) as SpatialElement;
                       
                            if (SE != null)
                            {

                                // Rooms or spaces with zero area are skipped before any boundary
                                // is read.
                                if (SE.Area > 0)
                                {
                                    try
                                    {
                                        //Loop through and get only the first boundary segment (some rooms with holes will have multiple)
                                        //since this is just a representation, this isn't critical.
                                        CurveArray TL = new CurveArray();
                                        // Only the first boundary loop is used. If there are no
                                        // loops or any later step throws, the catch below skips
                                        // this room, and it gets no entry in RoomFloorMap.
                                        foreach (BoundarySegment bs in SE.GetBoundarySegments(new SpatialElementBoundaryOptions())[0])
                                        {
                                            TL.Append(bs.GetCurve());
                                        }

                                        // The floor thickness comes from ROOM_HEIGHT in internal
                                        // units, so the temporary floor acts as a block as tall as
                                        // the room.
                                        double Height = SE.get_Parameter(BuiltInParameter.ROOM_HEIGHT).AsDouble();

                                        FloorType CurFloorType;
                                        // One floor type is kept per distinct height. For example,
                                        // the first room of height 10 duplicates RT as "height 10"
                                        // with layer width 10 and stores it, and later rooms of
                                        // height 10 reuse that type.
                                        if (Heights.ContainsKey(Height))
                                        {
                                            //Use pre-created floor type
                                            CurFloorType = Heights[Height];
                                        }
                                        else
                                        {
                                            //Duplicate floor type and set new layer width
                                            CurFloorType = (FloorType)RT.Duplicate("height " + Height.ToString());
                                            // The duplicate's single layer is set to the room
                                            // height and written back before the type is cached.
                                            CompoundStructure cs = CurFloorType.GetCompoundStructure();
                                            cs.SetLayerWidth(0, Height);
                                            CurFloorType.SetCompoundStructure(cs);
                                            Heights.Add(Height, CurFloorType);
                                        }

                                        // The floor is sketched on the room's level from the
                                        // boundary curves, with the structural flag false.
                                        Floor TempFloor = Doc.Create.NewFloor(TL, CurFloorType, (Level)Doc.GetElement(SE.LevelId), false);

                                        //Associate the two together
                                        myVM.RoomFloorMap.Add(SE.UniqueId, TempFloor.Id);
                                        // The floor's thickness parameter is set to the type's
                                        // layer width, so it matches the room height.
                                        TempFloor.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM).Set(CurFloorType.GetCompoundStructure().GetLayerWidth(0));

                                }
                                    catch
                                {

                                }
                            }
                        
                            }
                        }
                        
                        // The preview control shows the temporary view and allows manipulation. It
                        // is created while the floor transaction is still open and is added to the
                        // grid after the commit.
                        PreviewControl MyExplorer = new PreviewControl(Doc, TmpView.Id);
                        MyExplorer.IsManipulationEnabled = true;

                        // Failures raised by the new floors go through FP at this commit.
                        sk_Floors.Commit();

                        // The preview is placed into the gd_PreviewControl grid.
                        this.gd_PreviewControl.Children.Add(MyExplorer);
                    }
                    
                }
        }
            else
            {
                // Without a preview, the grid and the highlight and isolate text blocks are
                // collapsed.
                gd_PreviewControl.Visibility = System.Windows.Visibility.Collapsed;
                tb_Highlight.Visibility = System.Windows.Visibility.Collapsed;
                tb_Isolate.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Delete can run only while a zone is selected, and every other bound command can
            // always run. Rename and category browse are bound here but are not given to any
            // button in this code.
            CommandBinding cbNewZone = new CommandBinding(cmdNewZone, exec_NewZone, avail_Always);
            CommandBinding cbRename = new CommandBinding(cmdRename, exec_Rename, avail_Always);
            CommandBinding cbDelete = new CommandBinding(cmdDelete, exec_Delete, avail_ZoneSelected);
            CommandBinding cbAll = new CommandBinding(cmdAll, exec_All, avail_Always);
            CommandBinding cbCatBrowse = new CommandBinding(cmdCatBrowse, exec_CatBrowse, avail_Always);
            CommandBinding cbCancel = new CommandBinding(cmdCancel, exec_Cancel, avail_Always);
            CommandBinding cbSave = new CommandBinding(cmdSave, exec_Save, avail_Always);
            CommandBinding cbSaveFinish = new CommandBinding(cmdSaveFinish, exec_SaveFinish, avail_Always);

            this.CommandBindings.Add(cbNewZone);
            this.CommandBindings.Add(cbRename);
            this.CommandBindings.Add(cbDelete);
            this.CommandBindings.Add(cbAll);
            this.CommandBindings.Add(cbCatBrowse);
            this.CommandBindings.Add(cbCancel);
            this.CommandBindings.Add(cbSave);
            this.CommandBindings.Add(cbSaveFinish);

            // Giving the buttons these commands makes each button enabled or disabled through the
            // CanExecute handler bound above.
            btn_NewZone.Command = cmdNewZone;
            btn_Delete.Command = cmdDelete;
            btn_All.Command = cmdAll;
            btn_Cancel.Command = cmdCancel;
            btn_Save.Command = cmdSave;
            btn_SaveFinish.Command = cmdSaveFinish;



        }

        #region Tree Commands
        /// <summary>
        /// Public routed commands created in the constructor; all but cmdRemoveFromZone get a
        /// CommandBinding there.
        /// </summary>
        public RoutedCommand cmdNewZone;
        public RoutedCommand cmdRename;
        public RoutedCommand cmdDelete;
        public RoutedCommand cmdAll;
        public RoutedCommand cmdCatBrowse;
        public RoutedCommand cmdCancel;
        public RoutedCommand cmdSave;
        public RoutedCommand cmdSaveFinish;
        public RoutedCommand cmdRemoveFromZone;

        private void exec_NewZone(object sender, ExecutedRoutedEventArgs e)
        {
            //Determine unique name
            int i = 1;

            // Counts up from 1 until a name is free, so gaps are filled first. With "Zone 1" and
            // "Zone 3" present, the new zone is "Zone 2", and with none present it is "Zone 1".
            while(true)
            {
                string zName = "Zone " + i;
                ZoneData zd = myVM.Zones.Where(x => x.Name == zName).FirstOrDefault();
                if(zd == null)
                {
                    //Add Zone
                    ZoneData newZone = new ZoneData(zName, "");
                    newZone.CreatedBy = myVM.CurrentUser;
                    // The creation time is formatted with SharedData.DateTimeFormat and the
                    // creator is the view model's CurrentUser.
                    newZone.CreatedOn = DateTime.Now.ToString(SharedData.DateTimeFormat);
                    myVM.Zones.Add(newZone);
                    break;
                } 
                i++;
            }
        }

        private void exec_Rename(object sender, ExecutedRoutedEventArgs e)
        {
            MessageBox.Show("Rename");
        }

        private void exec_Delete(object sender, ExecutedRoutedEventArgs e)
        {
            // The zone is removed only on Yes. Through the button, avail_ZoneSelected keeps this
            // command disabled while SelectedZone is null.
            if(MessageBox.Show("Selected Zone will be permanently deleted, would you like to proceed?","Delete",MessageBoxButton.YesNo,MessageBoxImage.Exclamation)==MessageBoxResult.Yes)
            {
                myVM.Zones.Remove(myVM.SelectedZone);
            }
        }

        private void exec_All(object sender, ExecutedRoutedEventArgs e)
        {
            // Clears all filters at once: both rooms and spaces are shown, with no level grouping
            // and unassigned rooms included.
            myVM.RoomOptionValue = ZoneManagerVM.RoomOption.All;
            myVM.GroupByLevel = false;
            myVM.UnassignedOnly = false;
        }

        public void exec_CatBrowse(object sender, ExecutedRoutedEventArgs e)
        {
            MessageBox.Show("Category Browse");
        }

        /// <summary>
        /// Close raises Closing, and Window_Closing runs the dirty check there, so unsaved changes
        /// still prompt.
        /// </summary>
        private void exec_Cancel(object sender, ExecutedRoutedEventArgs e)
        {
            //Close without saving.
            this.Close();
        }

        private void exec_Save(object sender, ExecutedRoutedEventArgs e)
        {
            // Saves through the view model and then confirms; the window stays open.
            myVM.SaveTempData();
            MessageBox.Show("Zones saved to project.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);

            //Do not close dialog
        }
        private void exec_SaveFinish(object sender, ExecutedRoutedEventArgs e)
        {
            //Save to project.  Close dialog.
            myVM.SaveTempData();
            // Saves first, so the close that follows goes through Window_Closing with the view
            // model's Dirty flag as SaveTempData leaves it.
            this.Close();
        }
        
        private void exec_RemoveFromZone(object sender, ExecutedRoutedEventArgs e)
        {
            //Find the zone the current space is a member of;
            ZoneData zData = myVM.Zones.Where(x => x.Spaces.Contains(myVM.SelectedSpace)).FirstOrDefault();
        }

        /// <summary>
        /// Marking the event handled stops the CanExecute query from routing further.
        /// </summary>
        private void avail_Always(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void avail_ZoneSelected(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (myVM.SelectedZone != null);
            e.Handled = true;
        }

        private void avail_SpaceSelected(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (myVM.SelectedSpace != null);
            e.Handled = true;
        }

        /// <summary>
        /// Returns true when the close may go ahead. Yes saves and then proceeds, No proceeds and
        /// drops the changes, and Cancel returns false. A clean form returns true without asking.
        /// </summary>
        private bool CheckDirty()
        {
            //If the form IS dirty, warn the user that clicking OK will erase these changes, 
            //and require them to save or cancel.
            if (myVM.Dirty)
            {
                MessageBoxResult mbr = MessageBox.Show("You have made unsaved changes; if you close without saving you will lose these changes.  Would you like to save before proceeding?", "Save Changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                switch (mbr)
                {
                    case MessageBoxResult.Yes:
                        // exec_Save does not use its arguments, so nulls are passed; it also shows
                        // its success message.
                        exec_Save(null, null);
                        return true;
                    case MessageBoxResult.No:
                        return true;
                    case MessageBoxResult.Cancel:
                        return false;
                }
            }

            return true;

        }
        #endregion

        #region Control Events

        private void btn_RoomSwitch_Click(object sender, RoutedEventArgs e)
        {
            // Each click moves one step along the cycle All, Rooms, Spaces and back to All; any
            // other value is left as it is.
            switch (myVM.RoomOptionValue)
            {
                case ZoneManagerVM.RoomOption.All:
                    myVM.RoomOptionValue = ZoneManagerVM.RoomOption.Rooms;
                    break;
                case ZoneManagerVM.RoomOption.Rooms:
                    myVM.RoomOptionValue = ZoneManagerVM.RoomOption.Spaces;
                    break;
                case ZoneManagerVM.RoomOption.Spaces:
                    myVM.RoomOptionValue = ZoneManagerVM.RoomOption.All;
                    break;
                default:
                    return;
            }
        }


        #endregion

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A false result from CheckDirty cancels the close, so the window stays open with its
            // changes.
            if (!CheckDirty())
            {
                e.Cancel = true;
            }
        }


        #region Drag and Drop
        /// <summary>
        /// Drag and Drop behavior
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts on any mouse move with the left button down over an element bound to a
            // SpaceData, and the SpaceData object itself is the drag payload. DoDragDrop does not
            // return until the drop ends.
            if(e.LeftButton == MouseButtonState.Pressed)
            {
                
                FrameworkElement fe = sender as FrameworkElement;
                if(fe!=null && fe.DataContext is SpaceData)
                {
                    DragDrop.DoDragDrop(fe, fe.DataContext, DragDropEffects.Copy); 
                }
               
            }
        }

        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            //Set Default Value
            e.Effects = DragDropEffects.None;
            // Effects default to None, so any target that is not a zone, and any payload that is
            // not a SpaceData, refuses the drop.
            e.Handled = true;

            FrameworkElement fe = sender as FrameworkElement;
            if(fe!=null && fe.DataContext is ZoneData)
            {
                if (e.Data.GetDataPresent(typeof(SpaceData)))
                {
                    //Check to make sure this isn't already a member of another group 
                    ZoneData zd = (ZoneData)fe.DataContext;
                    SpaceData sd = (SpaceData)e.Data.GetData(typeof(SpaceData));

                    // Only the target zone's own Spaces are compared by ID. A space already in
                    // this zone is refused, but it may still be dropped into a different zone.
                    if(zd.Spaces.Where(x=>x.ID == sd.ID).FirstOrDefault() == null)
                    {
                        e.Effects = DragDropEffects.Copy;
                        e.Handled = true;
                    }
                    else
                    {
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                    }
                    
                }
            }
        }

        private void Grid_Drop(object sender, DragEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if(fe!=null && fe.DataContext is ZoneData)
            {
                if (e.Data.GetDataPresent(typeof(SpaceData)))
                {
                    SpaceData sd = (SpaceData)e.Data.GetData(typeof(SpaceData));
                    ZoneData zd = (ZoneData)fe.DataContext;
                    // The drop adds the dragged instance without checking again and relies on
                    // DragOver having refused duplicates. Raising "TopItems" refreshes the tree.
                    zd.Spaces.Add(sd);
                    myVM.OnPropertyChanged("TopItems");
                }
            }
        }


        #endregion

        /// <summary>
        /// The button's DataContext is the space, and its owning zone is found by climbing the
        /// visual tree to the enclosing zone item.
        /// </summary>
        private void btn_RemoveFromZone_Click(object sender, RoutedEventArgs e)
        {
            //Remove the Space from it's zone.
            FrameworkElement fe = sender as FrameworkElement;

            if (fe != null && fe.DataContext is SpaceData)
            {
                SpaceData SD = (SpaceData)fe.DataContext;
                ZoneData ZD = FindZoneData(fe);

                if(ZD != null)
                {
                    ZD.Spaces.Remove(SD);
                    myVM.OnPropertyChanged("TopItems");
                }
            }
        }

        /// <summary>
        /// Climbs TreeViewItem ancestors until one is bound to a ZoneData, or returns null when
        /// none is left. For a space nested in a zone, the first hit is the space's own item with a
        /// SpaceData context, so the loop goes on to the zone's item.
        /// </summary>
        private ZoneData FindZoneData(Visual child)
        {
            Visual v = child;
            TreeViewItem TVI;
            do
            {
                v = FindParent(v, typeof(TreeViewItem));
                if (v == null)
                {
                    return null;
                }
                TVI = (TreeViewItem)v;
            } while (!(TVI.DataContext is ZoneData));

            return (ZoneData)TVI.DataContext;
        }

        /// <summary>
        /// The search starts at the parent, so the child itself is never returned. IsInstanceOfType
        /// also matches subclasses, and null comes back when the root is passed.
        /// </summary>
        private Visual FindParent(Visual child, Type typeOfParent)
        {
            DependencyObject v = VisualTreeHelper.GetParent(child);

            while (v != null && !typeOfParent.IsInstanceOfType(v))
            {
                v = VisualTreeHelper.GetParent(v);
            }

            return v as Visual;
        }

        /// <summary>
        /// Returns false when reading the roof type's compound structure throws, and true
        /// otherwise.
        /// </summary>
        private bool RoofHasCompoundStructure(RoofType rt )
        {
            try
            {
                rt.GetCompoundStructure();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Used in the floor type query so types whose compound structure cannot be read are never
        /// chosen as the template.
        /// </summary>
        private bool FloorHasCompoundStructure(FloorType ft)
        {
            try
            {
                ft.GetCompoundStructure();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any mouse button pressed on the text block removes its space from the enclosing zone,
        /// the same way as the remove button.
        /// </summary>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //Remove the Space from it's zone.
            FrameworkElement fe = sender as FrameworkElement;

            if (fe != null && fe.DataContext is SpaceData)
            {
                SpaceData SD = (SpaceData)fe.DataContext;
                ZoneData ZD = FindZoneData(fe);

                if(ZD != null)
                {
                    ZD.Spaces.Remove(SD);
                    myVM.OnPropertyChanged("TopItems");
                }

              
            }
        }
    }
}
