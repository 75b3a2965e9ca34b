/*
 * Backs the zone manager view: it loads every Revit room and space into SpaceData, calls
 * SharedData.myXS.GetZones, and exposes filtered, sorted or level-grouped lists for binding.
 * Filter and preview settings raise PropertyChanged for the bound properties. Selection changes on
 * zones and spaces flow through zoneSelChange and spaceSelChange into HighlightChange and
 * IsolateChange, which select, hide or unhide the elements listed in RoomFloorMap inside Revit
 * transactions. Dirty combines a local flag, set when the zone collection changes, with each
 * zone's own flag. GetXml writes the zones and their space IDs as XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

namespace DORRENO.Revit.COBie.COBieExtension.ZoneManager
{
	public class ZoneManagerVM : INotifyPropertyChanged
	{
		public enum RoomOption
		{
			All,
			Rooms,
			Spaces
		}

		/// <summary>
		/// Document that every lookup, collector and transaction here runs against; it is set once,
		/// in the constructor.
		/// </summary>
		private Document RevDoc;
		public ObservableCollection<ZoneData> Zones { get; private set; }
		/// <summary>
		/// Rebuilt on each read, so bindings get a freshly sorted list whenever SortedZones is
		/// raised on zone additions and renames.
		/// </summary>
		public List<ZoneData> SortedZones
		{ 
			get {
				return Zones.OrderBy(x => x.Name).ToList();
			}
		}

		public ObservableCollection<SpaceData> AllSpaces { get; private set; }

		/// <summary>
		/// Maps a space's UniqueId, the same value as SpaceData.ID, to the element that
		/// highlighting and isolation act on; it starts empty and is filled from outside this
		/// class.
		/// </summary>
		public Dictionary<string, ElementId> RoomFloorMap { get; set; }

		/// <summary>
		/// Yields SpaceData items, or LevelGrouping items when GroupByLevel is set, so the bound
		/// template must accept either kind.
		/// </summary>
		public IEnumerable<Object> TopItems
		{
			get {
				IEnumerable<SpaceData> src = AllSpaces;

				if (_unassigned)
				{
					// Keeps only spaces that no zone's Spaces collection contains.
					src = src.Where(x => Zones.Where(y => y.Spaces.Contains(x)).FirstOrDefault() == null);
				}

				switch (_opt)
				{
					case RoomOption.Rooms:
						src = src.Where(x => x.IsRoom);
						break;
					case RoomOption.Spaces:
						src = src.Where(x => x.IsSpace);
						break;
					default:
						break;
				}

				// The sort key is the text of IsSpace plus Number, so rooms ("False…") come before
				// spaces ("True…"), and numbers compare as text: room 10 (key False10) sorts
				// before room 9 (key False9).
				src = src.OrderBy(x => x.IsSpace.ToString() + x.Number);

				if (_level)
				{
					List<LevelGrouping> lvlRet = new List<LevelGrouping>();

					// Each group keeps the sorted order within its level; the group's name is read
					// from RevDoc, so every LevelID must resolve to an element.
					var grps = src.GroupBy(x => x.LevelID);

					foreach (var grp in grps)
					{
						Element e = RevDoc.GetElement(grp.Key);
						LevelGrouping lvlGrp = new LevelGrouping(grp.Key, e.Name);
						foreach (var item in grp)
						{
							lvlGrp.Spaces.Add(item);
						}

						lvlRet.Add(lvlGrp);
					}

					return lvlRet;

				}
				else
					return src;
			}
		}

		private bool _unassigned;
		public bool UnassignedOnly
		{
			get { return _unassigned; }
			set
			{
				if (_unassigned != value)
				{
					_unassigned = value;
					OnPropertyChanged("UnassignedOnly");
					// Each filter setter also raises TopItems so the view re-reads the query.
					OnPropertyChanged("TopItems");
				}
			}
		}

		private bool _level;

		public bool GroupByLevel
		{
			get { return _level; }
			set { 
				if(_level != value)
				{
					_level = value;
					OnPropertyChanged("GroupByLevel");
					OnPropertyChanged("TopItems");
				}
			}
		}

		private RoomOption _opt;

		public RoomOption RoomOptionValue
		{
			get { return _opt; }
			set { 
				if(_opt != value)
				{
					_opt = value;
					OnPropertyChanged("RoomOptionValue");
					OnPropertyChanged("TopItems");
					OnPropertyChanged("ShowingAll");
					OnPropertyChanged("ShowingRooms");
					OnPropertyChanged("ShowingSpaces");

					// Changing the room filter reapplies highlighting and isolation to the current
					// selection.
					HighlightChange();
					IsolateChange();
				}
			}
		}

		private View3D _preview;

		public View3D PreviewView
		{
			get { return _preview; }
			set { 
				if(_preview != value)
				{
					_preview = value;
					OnPropertyChanged("PreviewView");
				}
			}
		}

		private bool _showPreview = true;

		public bool ShowPreview
		{
			get { return _showPreview; }
			set { 
				if(_showPreview != value)
				{
					_showPreview = value;
					OnPropertyChanged("ShowPreview");
				}
			}
		}

		public string CurrentUser
		{
			get
			{
				// Looks up the Revit user name in the reference manager and returns its contact
				// email, or an empty string when no reference or email is found.
				return SharedData.myXS.RefMgr.GetReference(RevDoc.Application.Username)?.ContactEmail ?? string.Empty;
			}
		}

		private bool _dirty;

		public bool Dirty { 
			get
			{
				// True when the local flag is set or any zone reports Dirty.
				if (_dirty || Zones.Where(x => x.Dirty).FirstOrDefault() != null) return true; else return false;
			}
		}

		/// <summary>
		/// With CleanAllZones false only the local flag is cleared, so Dirty can still be true
		/// through a zone.
		/// </summary>
		public void Clean(bool CleanAllZones)
		{
			_dirty = false;

			if (CleanAllZones)
				foreach (var item in Zones)
				{
					item.Dirty = false;
				}
		}

		public ZoneManagerVM(Document doc, View3D preview = null)
		{
			RevDoc = doc;
			Zones = new ObservableCollection<ZoneData>();
			AllSpaces = new ObservableCollection<SpaceData>();

			// Zones are loaded before the CollectionChanged hook is attached, so loading does not
			// run zonesChanged; RoomFloorMap is still null while loading runs.
			CollectZones(RevDoc);

			Zones.CollectionChanged += zonesChanged;
			RoomFloorMap = new Dictionary<string, ElementId>();

			_preview = preview;

			// Clears any dirty state left over from loading.
			Clean(true);
		}

		private bool _highlight = true;
		public bool HighlightInPreview { 
			get { return _highlight; }
			set {
				if (_highlight != value)
				{
					_highlight = value;
					OnPropertyChanged("HighlightInPreview");
					HighlightChange();
				}
			}
		}

		private bool _isolate;

		public bool IsolateInPreview
		{
			get { return _isolate; }
			set {
				if (_isolate != value)
				{
					_isolate = value;
					OnPropertyChanged("IsolateInPreview");
					IsolateChange();
				}
			}
		}

		private void HighlightChange()
		{
			// The existing selection is always cleared first, so turning highlighting off or
			// having nothing selected leaves the selection empty.
			using (Transaction t = new Transaction(RevDoc, "Highlight Change"))
			{
				t.Start();
				UIDocument uiDoc = new UIDocument(RevDoc);
				uiDoc.Selection.SetElementIds(new List<ElementId>());

				List<SpaceData> data = new List<SpaceData>();

				if (HighlightInPreview)
				{
					if (SelectedZone != null || SelectedSpace != null)
					{
						// A selected zone takes precedence over a selected space; the selection
						// handlers normally leave only one of them set.
						if (SelectedZone != null)
							data = SelectedZone.Spaces.ToList();
						else if (SelectedSpace != null)
							data.Add(SelectedSpace);

						List<ElementId> ids = new List<ElementId>();
						foreach (SpaceData sd in data)
						{
							// Spaces whose UniqueId no longer resolves, or that have no map entry,
							// are skipped.
							Element space = RevDoc.GetElement(sd.ID);
							if (space != null)
							{
								// RoomFloorMap is keyed by UniqueId, matching SpaceData.ID; the
								// mapped element is selected, not the space.
								if (RoomFloorMap.ContainsKey(space.UniqueId))
								{
									var floor = RevDoc.GetElement(RoomFloorMap[space.UniqueId]);
									if (floor != null)
									{
										ids.Add(floor.Id);
									}
								}
							}
						}

						uiDoc.Selection.SetElementIds(ids);
					}
				}

				t.Commit();
			}
		}

		private void IsolateChange()
		{
			if (IsolateInPreview)
			{
				if (SelectedZone != null || SelectedSpace != null)
				{
					List<ElementId> hide = new List<ElementId>();
					List<ElementId> unhide = new List<ElementId>();

					if (SelectedZone != null)
					{
						// Every mapped element outside the selected zone is hidden, and every one
						// inside it is unhidden.
						foreach (var kvp in RoomFloorMap)
						{
							if (SelectedZone.Spaces.Where(x => x.ID == kvp.Key).FirstOrDefault() == null)
								hide.Add(kvp.Value);
							else
								unhide.Add(kvp.Value);
						}
					}
					else
					{
						if(RoomFloorMap.ContainsKey(SelectedSpace.ID))
							unhide.Add(RoomFloorMap[SelectedSpace.ID]);

						// Collects the elements mapped from every other space; Distinct drops
						// repeats when several spaces share one element.
						hide = RoomFloorMap.Keys.Where(x => x != SelectedSpace.ID).Select(x => RoomFloorMap[x]).Distinct().ToList();
					}

					using (Transaction t = new Transaction(RevDoc, "Isolate Change"))
					{
						t.Start();
						// Hiding runs before unhiding, so an element in both lists ends up
						// visible; an empty list skips its call.
						if(hide.Count > 0)
							_preview.HideElements(hide);

						if(unhide.Count > 0)
							_preview.UnhideElements(unhide);		

						t.Commit();
					}
				}
			}
			else if(!IsolateInPreview)
			{
				// Turning isolation off unhides every mapped element whatever is selected; with an
				// empty map no transaction is opened.
				var unhide = RoomFloorMap.Keys.Select(x => RoomFloorMap[x]).Distinct().ToList();

				if (unhide.Count > 0)
				{
					using (Transaction t = new Transaction(RevDoc, "Isolate Change"))
					{
						t.Start();
						_preview.UnhideElements(unhide);
						t.Commit();
					}
				}
			}

		}

		#region Events and Event Handlers

		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string propName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		private void CollectZones(Document Doc)
		{
			// Only Room and Space instances are kept from the SpatialElement collector.
			var fec = new FilteredElementCollector(Doc).OfClass(typeof(SpatialElement)).Where(x => x is Room || x is Space).Cast<SpatialElement>();

			foreach (var spatial in fec)
			{
				string name = string.Empty;

				if (!string.IsNullOrEmpty(spatial.Name))
				{
					if (string.IsNullOrEmpty(spatial.Number))
					{
						name = spatial.Name;
					}
					else
					{
						// Strips the number from the name: Name "Office 101" with Number "101"
						// gives "Office"; every occurrence of the number is removed.
						name = spatial.Name.Replace(spatial.Number, string.Empty).Trim();
					}
				}


				SpaceData newData = new SpaceData(name, spatial.Number);
				newData.ID = spatial.UniqueId;
				newData.IsRoom = spatial is Room;
				newData.LevelID = spatial.LevelId;
				// A zero area marks a space without a valid outline.
				newData.HasValidOutline = spatial.Area > 0;
				// Each space's selection events are routed to spaceSelChange.
				newData.SelectionChange += spaceSelChange;

				AllSpaces.Add(newData);

			}
			// GetZones receives this view model; the hook loop below must run after it.
			SharedData.myXS.GetZones(this, new UIDocument(Doc));

			// Zones loaded by GetZones are hooked here as zonesChanged hooks zones added later.
			foreach (ZoneData zone in Zones)
			{
				zone.SelectionChange += zoneSelChange;
				zone.PropertyChanged += zonePropChange;
			}

		}

		private void zonesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null && e.NewItems.Count > 0)
				foreach (ZoneData o in e.NewItems)
				{
					o.SelectionChange += zoneSelChange;
					o.PropertyChanged += zonePropChange;
				}

			// Any add, remove, move or reset of the zone list marks the manager dirty.
			_dirty = true;

			// The tree, the selection and the detail pane all depend on the zone list too.
			OnPropertyChanged("SortedZones");
			OnPropertyChanged("TopItems");
			OnPropertyChanged("SelectedZone");
			OnPropertyChanged("HasSelectedZone");
		}

		private void zoneSelChange(ZoneData sender, bool NewSelectionState)
		{
			// A zone and a space are never left selected together: selecting a zone deselects the
			// space, while the zone that a space's selection deselects leaves that space alone.
			if (NewSelectionState && SelectedSpace != null)
				SelectedSpace.IsSelected = false;

			HighlightChange();
			IsolateChange();
			OnPropertyChanged("SelectedZone");
			OnPropertyChanged("HasSelectedZone");
			OnPropertyChanged("SelectedSpace");
		}

		private void zonePropChange(object sender, PropertyChangedEventArgs e)
		{
			// Only renames change the sort order, so other zone property changes are ignored.
			if (e.PropertyName == "Name")
				OnPropertyChanged("SortedZones");
		}

		/// <summary>
		/// Does for a space what zoneSelChange does for a zone, then refreshes the preview and
		/// selection bindings.
		/// </summary>
		private void spaceSelChange(SpaceData sender, bool NewSelectionState)
		{
			if (NewSelectionState && SelectedZone != null)
				SelectedZone.IsSelected = false;


			HighlightChange();
			IsolateChange();
			OnPropertyChanged("SelectedZone");
			OnPropertyChanged("HasSelectedZone");
			OnPropertyChanged("SelectedSpace");
		}

		#endregion

		public XmlDocument TempSaveData { get { return _tempSave; } }
		private XmlDocument _tempSave;
		public void SaveTempData()
		{
			// Snapshots the zones as XML; cleaning afterwards means Dirty reports only changes
			// made since this snapshot.
			_tempSave = GetXml();
			Clean(true);
		}

		public ZoneData SelectedZone
		{
			// First selected zone in collection order, or null when none is selected.
			get { return Zones.Where(x => x.IsSelected).FirstOrDefault(); }
		}

		public bool HasSelectedZone
		{
			get { return (SelectedZone != null); }
		}

		public SpaceData SelectedSpace
		{
			get { return AllSpaces.Where(x => x.IsSelected).FirstOrDefault(); }
		}

		public bool ShowingAll
		{
			get { return RoomOptionValue == RoomOption.All; }
		}

		public bool ShowingRooms
		{
			get { return RoomOptionValue == RoomOption.Rooms; }
		}

		public bool ShowingSpaces
		{
			get { return RoomOptionValue == RoomOption.Spaces; }
		}

		/// <summary>
		/// Builds a ZoneList root holding one Zone element per zone with its attributes and one
		/// Space child per member, identified by UniqueId; with no zones the root is empty.
		/// </summary>
		public XmlDocument GetXml()
		{
			XmlDocument SaveData = new XmlDocument();

			//=> write the declaration
			XmlDeclaration xmldecl = SaveData.CreateXmlDeclaration("1.0", "UTF-8", "yes");
			SaveData.AppendChild(xmldecl);

			XmlElement root = SaveData.CreateElement("ZoneList");

			foreach (ZoneData zd in Zones)
			{
				XmlElement el = SaveData.CreateElement("Zone");

				#region Attributes
				XmlAttribute att = null;

				att = SaveData.CreateAttribute("ID");
				att.Value = zd.ID.ToString();
				el.Attributes.Append(att);

				att = SaveData.CreateAttribute("Name");
				att.Value = zd.Name;
				el.Attributes.Append(att);

				att = SaveData.CreateAttribute("Description");
				att.Value = zd.Description;
				el.Attributes.Append(att);

				att = SaveData.CreateAttribute("CreatedBy");
				att.Value = zd.CreatedBy;
				el.Attributes.Append(att);

				att = SaveData.CreateAttribute("CreatedOn");
				att.Value = zd.CreatedOn;
				el.Attributes.Append(att);


				att = SaveData.CreateAttribute("Category");
				att.Value = zd.Category;
				el.Attributes.Append(att);
				#endregion

				foreach (SpaceData sd in zd.Spaces)
				{
					XmlElement sEl = SaveData.CreateElement("Space");

					XmlAttribute attS = null;

					attS = SaveData.CreateAttribute("ID");
					attS.Value = sd.ID;
					sEl.Attributes.Append(attS);

					el.AppendChild(sEl);
				}

				root.AppendChild(el);
			}



			SaveData.AppendChild(root);
			return SaveData;
		}

	}
}
