/*
 * Keeps COBie contacts, contact references, wizard settings and zones in Revit extensible storage
 * for one document, using two XSManager instances: one for contacts, references and settings, and
 * one for zones. The constructor first checks whether the current main schema exists. If it does
 * not, it copies data from older schemas into the new fields and erases the old schemas. Settings,
 * contacts and the reference manager are built lazily on first property access, and only while the
 * main manager reports no startup error. Zones are parsed from, and saved to, an XML string held
 * in the zone manager's field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

namespace DORRENO.Revit.COBie.COBieExtension
{
  /// <summary>
  /// Each instance is tied to the UIDocument given to its constructor, and the properties below
  /// share that document's storage.
  /// </summary>
  public class COBieXS
  {
    /// <summary>
    /// _contactVM and _refMgr are both filled by LoadContactsAndReferences, so reading either
    /// ContactVM or RefMgr loads both.
    /// </summary>
    private Contacts.ContactDialogVM _contactVM = null;
    private Settings.WizardVM _wizard = null;
    private Contacts.ReferenceManager _refMgr = null;
    public DORRENO.Revit.Common.XSMgr.XSManager XSMgr { get; set; }
    public DORRENO.Revit.Common.XSMgr.XSManager XSMgrZones { get; set; }
    public bool xsError { get { return XSMgr.StartupError; } }
    public bool xsErrorZones { get { return this.XSMgrZones.StartupError; } }
    /// <summary>
    /// True once SettingVM has been read with working storage or has been set; checking it does not
    /// trigger the lazy load.
    /// </summary>
    public bool SettingsInitialized { get { return _wizard != null; } }
    public Settings.WizardVM SettingVM
    {
      get
      {
        // Built once while the field stays non-null; if the main storage failed to start, nothing
        // is built and the getter returns null.
        if (_wizard == null && XSMgr.StartupError == false)
        {
          this._wizard = new Settings.WizardVM();
          // The settings XML from the main schema is handed to the wizard together with the
          // document.
          string xml = this.XSMgr.getFieldData(SharedData.XSSettingsName);
          this._wizard.Initialize(this.RevDoc, xml);
        }
        return _wizard;
      }
      set { _wizard = value; }
    }

    public Contacts.ContactDialogVM ContactVM
    {
      get
      {
        // Once a contact read fails, _contactVM is reset to null, so a later access to this
        // property runs the shared load again.
        if (this._contactVM == null && XSMgr.StartupError == false)
        {
          LoadContactsAndReferences();
        }
        return _contactVM;
      }
      set { _contactVM = value; }
    }

    public Contacts.ReferenceManager RefMgr
    {
      get {
        if (_refMgr == null && XSMgr.StartupError == false)
        {
          LoadContactsAndReferences();
        }
        return _refMgr; 
      }
      set { _refMgr = value; }
    }
    public Autodesk.Revit.UI.UIDocument RevDoc { get; set; }
    private string _docPath = string.Empty;
    public string DocumentPath { get { return _docPath; } }

    public COBieXS(Autodesk.Revit.UI.UIDocument myDoc)
    {
      this.RevDoc = myDoc;
      // The path is captured only at construction, so DocumentPath keeps this value even if the
      // document is later saved elsewhere.
      this._docPath = RevDoc.Document.PathName;
              
      // Determine if you need to update XS Scheme
      bool isOld = (Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(new Guid(SharedData.XSID)) == null);
      // isOld is computed before these managers are built, so it reflects whether the main schema
      // existed beforehand rather than after setup.
      this.XSMgr = new DORRENO.Revit.Common.XSMgr.XSManager(myDoc, SharedData.XSID, SharedData.XSVendor, SharedData.XSName, SharedData.XSDesc, SharedData.GetFields());
      this.XSMgrZones = new DORRENO.Revit.Common.XSMgr.XSManager(myDoc, SharedData.XSIDZones, SharedData.XSVendor, SharedData.XSNameZones, SharedData.XSDescZones, SharedData.GetFieldsZones());
      // Only the absence of the main schema triggers the upgrade; the zone schema is not checked
      // separately.
      if (isOld == true)
      {
        UpgradeOld(myDoc);
      }

      // A failure of either manager is reported here. After that, the accessors below return null
      // or an Exception instead of data.
      if (this.XSMgr.StartupError != false || this.XSMgrZones.StartupError != false)
      {
        Autodesk.Revit.UI.TaskDialog.Show("Error", "Failed to start extensible storage; contacts, settings, and zones may not function properly.");
      }
    }

    public string GetWizardXml()
    {
      // Returns an empty string rather than null when storage is unavailable.
      if (this.XSMgr == null || this.XSMgr.StartupError != false)
      {
        return string.Empty;
      }
      return this.XSMgr.getFieldData(SharedData.XSSettingsName);
    }

    /// <summary>
    /// Returns null on success and the failure as an Exception otherwise. Zones are appended to
    /// vm.Zones one by one, so a failure part way through leaves the zones already read in place.
    /// </summary>
    public Exception GetZones(ZoneManager.ZoneManagerVM vm, Autodesk.Revit.UI.UIDocument RevDoc)
    {
      if (this.XSMgrZones == null || this.XSMgrZones.StartupError != false)
      {
        return new Exception("Failed to start extensible storage; zone manager may not function properly.");
      }

      // After switching to another document, the error flag is checked again before any read.
      if (this.XSMgrZones.RevitDoc != RevDoc)
      {
        this.XSMgrZones.RevitDoc = RevDoc;
        if (this.XSMgrZones.StartupError != false)
        {
          return new Exception("Failed to start extensible storage; zone manager may not function properly.");
        }
      }
      string xml = XSMgrZones.getFieldData(SharedData.XSZoneName);
      // An empty or null field means there are no zones, and it returns null as a success.
      if (string.IsNullOrEmpty(xml) == false)
      {
        XmlDocument doc = new XmlDocument();
        try
        {
          doc.LoadXml(xml);
          foreach (XmlNode node in doc.GetElementsByTagName("Zone"))
          {
            ZoneManager.ZoneData zone;
            // ID is optional and becomes an empty string. Name, Category, Description, CreatedBy
            // and CreatedOn are read unchecked, so if any is missing the read throws and the catch
            // below returns that exception.
            if (node.Attributes["ID"] == null)
            {
              zone = new ZoneManager.ZoneData(node.Attributes["Name"].Value, "");
            }
            else
            {
              zone = new ZoneManager.ZoneData(node.Attributes["Name"].Value, node.Attributes["ID"].Value);
            }
            zone.Category = node.Attributes["Category"].Value;
            zone.Description = node.Attributes["Description"].Value;
            zone.CreatedBy = node.Attributes["CreatedBy"].Value;
            zone.CreatedOn = node.Attributes["CreatedOn"].Value;

            // Each child node is matched to a space by its ID attribute, and IDs not found in
            // vm.AllSpaces are skipped, so AllSpaces must be filled before this call.
            foreach (XmlNode ndSpace in node.ChildNodes)
            {
              ZoneManager.SpaceData spaceData = vm.AllSpaces.Where(x => x.ID == ndSpace.Attributes["ID"].Value).FirstOrDefault();
              if (spaceData != null)
              {
                zone.Spaces.Add(spaceData);
              }
            }
            vm.Zones.Add(zone);
          }
        }
        catch (Exception ex)
        {
          return ex;
        }
      }
      return null;
    }
    public Exception SaveZones(ZoneManager.ZoneManagerVM vm)
    {
      if (this.XSMgrZones == null || this.XSMgrZones.StartupError != false)
      {
        return new Exception("Failed to start extensible storage; zone manager may not function properly.");
      }
      // The XML prepared in the view model's TempSaveData is written whole to the zone field,
      // replacing what was stored there.
      string xml = vm.TempSaveData.OuterXml;
      if (this.XSMgrZones.setFieldData(SharedData.XSZoneName, xml, "Save Zones"))
      {
        return null;
      }
      return new Exception("Failed to store zones in extensible storage.");
    }

    /// <summary>
    /// Copies data from two earlier schemas on the project information element into the current
    /// fields. Each old schema is erased only if every copy made from it reported success.
    /// </summary>
    private void UpgradeOld(Autodesk.Revit.UI.UIDocument myDoc)
    {
      Autodesk.Revit.DB.ProjectInfo pInfo = myDoc.Document.ProjectInformation;
      {
        // 1) Contacts & References
        Guid guid = new Guid("9de4afdf-2410-4a07-bb5a-31533f8536e8");
        Autodesk.Revit.DB.ExtensibleStorage.Schema sch = Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(guid);
        // Skipped when the old schema is absent or the new manager failed to start, which leaves
        // any old data untouched.
        if (sch != null && this.XSMgr != null && this.XSMgr.StartupError != true)
        {
          Autodesk.Revit.DB.ExtensibleStorage.Entity ent = pInfo.GetEntity(sch);
          if (ent.IsValid())
          {
            string xmlOld;
            string IdsOld;
            string SettingsOld;
            xmlOld = ent.Get<string>(sch.GetField("Contacts"));
            IdsOld = ent.Get<string>(sch.GetField("IDList"));
            SettingsOld = ent.Get<string>(sch.GetField("Settings"));

            // &= does not short-circuit, so all three writes run even after one fails, and a
            // single failure keeps the old schema.
            bool stored = this.XSMgr.setFieldData(SharedData.XSContactsName, xmlOld, "Upgrade Contacts");
            stored &= this.XSMgr.setFieldData(SharedData.XSContactIDsName, IdsOld, "Upgrade References");
            stored &= this.XSMgr.setFieldData(SharedData.XSSettingsName, SettingsOld, "Upgrade Settings");

            // The old schema is erased only once all its data is stored in the new one.
            if (stored)
            {
              // Errors while erasing are swallowed; a schema that cannot be removed stays, with
              // its data also present in the new field.
              try
              {
                using (Autodesk.Revit.DB.Transaction KillTrans = new Autodesk.Revit.DB.Transaction(myDoc.Document, "Delete Old COBie XS"))
                {
                  Autodesk.Revit.DB.ExtensibleStorage.Schema.EraseSchemaAndAllEntities(sch, true);
                }
              }
              catch
              {
                // nothing to do...
              }
            }
          }
        }

        // 2) Zones
        Guid guidZones = new Guid("aeccc270-1699-451a-a27f-ba7d9ddaa207");
        Autodesk.Revit.DB.ExtensibleStorage.Schema schZones = Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(guidZones);
        if (schZones != null && this.XSMgrZones != null && this.XSMgrZones.StartupError != true)
        {
          Autodesk.Revit.DB.ExtensibleStorage.Entity ent = pInfo.GetEntity(schZones);
          // stored starts false, so an entity that is not valid skips the erase.
          bool stored = false;
          if (ent.IsValid())
          {
            string zonexmlOld = ent.Get<string>(schZones.GetField("Zones"));
            stored = this.XSMgrZones.setFieldData(SharedData.XSZoneName, zonexmlOld, "Upgrade Zones");
          }
          // As for the contacts, the old zones are erased only once they are stored in the new schema.
          if (stored)
          {
            try
            {
              using (Autodesk.Revit.DB.Transaction KillTrans = new Autodesk.Revit.DB.Transaction(myDoc.Document, "Delete Old COBie XS"))
              {
                Autodesk.Revit.DB.ExtensibleStorage.Schema.EraseSchemaAndAllEntities(schZones, true);
              }
            }
            catch
            {
              // nothing to do...
            }
          }
        }
      
      }
    }

    /// <summary>
    /// Builds the reference manager from the stored ID list and the current Revit user name. It
    /// then fills the contact view model either from toolkit contacts held in a project parameter,
    /// when the parameter system is Toolkit, or from the contacts XML field.
    /// </summary>
    private void LoadContactsAndReferences()
    {
      bool STKContacts = false;
      string contactsXml = XSMgr.getFieldData(SharedData.XSContactsName);
      string refIDs = this.XSMgr.getFieldData(SharedData.XSContactIDsName);
      // _refMgr is assigned before any read of RefMgr below, so those reads do not re-enter this
      // method.
      _refMgr = new Contacts.ReferenceManager(refIDs, this.RevDoc.Application.Application.Username);

      if (SharedData.ParamMap.System == ParameterMap.ParameterSystems.Toolkit)
      {
        Autodesk.Revit.DB.Parameter pARem = this.RevDoc.Document.ProjectInformation.LookupParameter(AcCOBie.StoredCOBieContacts.kParamName);
        if (pARem != null)
        {
          AcCOBie.StoredCOBieContacts _storedinfo = null;

          try
          {
            string tmp = pARem.AsString();
            if (string.IsNullOrEmpty(tmp) == false)
            {
              System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
              binaryFormatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
              binaryFormatter.Binder = new RalsaTra.SimpleSerializationBinder();
              // The first four bytes of the decoded Base64 text are read as a 32-bit count. The
              // serialized contacts start after them, so the stream is opened at offset 4.
              byte[] contactBytes = Convert.FromBase64String(tmp);
              int count;
              count = BitConverter.ToInt32(contactBytes, 0);
              System.IO.MemoryStream ms = new System.IO.MemoryStream(contactBytes, 4, contactBytes.Length - 4);
              ms.Position = 0;

              _storedinfo = binaryFormatter.Deserialize(ms) as AcCOBie.StoredCOBieContacts;

              _contactVM = new Contacts.ContactDialogVM();
              // A contact with the shared upgrade address is added first, ahead of the converted
              // contacts, which pass the same address as their first argument.
              Contacts.Contact cUpgrade = new Contacts.Contact("toolkit@upgrade", "toolkit@upgrade", "<Unknown>", "<Unknown>", DateTime.Now);
              _contactVM.Contacts.Add(cUpgrade);
              foreach (KeyValuePair<string, AcCOBie.COBieContact> pair in _storedinfo.DictContacts)
              {
                AcCOBie.COBieContact stktcnt = pair.Value;
                Contacts.Contact cr = new Contacts.Contact("toolkit@upgrade", stktcnt.Email, stktcnt.Company, stktcnt.Phone, DateTime.Now, stktcnt.GivenName, stktcnt.FamilyName, stktcnt.Department, stktcnt.OrganizationCode, stktcnt.Street, stktcnt.PostalBox, stktcnt.Town, stktcnt.StateRegion, stktcnt.PostalCode, stktcnt.Country, string.Empty, stktcnt.Category);
                _contactVM.Contacts.Add(cr);
              }
              // Set only once every toolkit contact is converted; until then the stored contacts
              // are loaded below instead.
              STKContacts = true;
              // STKContacts is already true, so even if this write fails, the converted contacts
              // stay in memory and the XML field is not loaded below.
              bool stored = XSMgr.setFieldData(SharedData.XSContactsName, _contactVM.GetXml().OuterXml, "Store upgraded contacts in Extensible Storage");
              foreach (Contacts.Contact cr in _contactVM.Contacts)
              {
                cr.SetupRefMgrSubscription(this.RefMgr);
              }

              // The toolkit parameter is cleared only once its contacts are stored.
              if (stored)
              {
                using (Autodesk.Revit.DB.Transaction TTemp = new Autodesk.Revit.DB.Transaction(this.RevDoc.Document, "Remove toolkit contacts"))
                {
                  TTemp.Start();
                  pARem.Set(string.Empty);
                  TTemp.Commit();
                }
              }

            }
          }
          catch (Exception ex)
          {
            // A failure before STKContacts is set falls through to loading the XML field. A later
            // failure, while storing or clearing the parameter, keeps the converted contacts.
            Autodesk.Revit.UI.TaskDialog tdUpgrade = new Autodesk.Revit.UI.TaskDialog("Upgrade Failed");
            tdUpgrade.MainInstruction = "Failed to upgrade toolkit contacts.";
            tdUpgrade.ExpandedContent = ex.ToString();
            tdUpgrade.Show();
          }
        }
      }
      if (STKContacts == false)
      {
        this.ContactVM = new Contacts.ContactDialogVM(contactsXml, RefMgr);
        if (this.ContactVM.LoadError == null)
        {
          foreach (Contacts.Contact cr in this.ContactVM.Contacts)
          {
            cr.SetupRefMgrSubscription(this.RefMgr);
          }
        }
        else
        {
          Autodesk.Revit.UI.TaskDialog td = new Autodesk.Revit.UI.TaskDialog("Error");
          td.MainInstruction = "Error reading contacts";
          td.MainContent = "Failed to read contacts from extensible storage.  Please contact program creators for support.";
          td.ExpandedContent = this.ContactVM.LoadError.ToString();
          td.Show();
          // Resetting to null lets the next ContactVM read retry the load. Returning here also
          // skips the default-creator step.
          this.ContactVM = null;
          return;
        }      
      }

      // When the reference list loaded, the current Revit user's reference, if one exists, sets
      // DefaultCreator to that reference's contact email.
      if (this.RefMgr.LoadException == null)
      {
        Contacts.ContactReference cr = this.RefMgr.GetReference(this.RevDoc.Application.Application.Username);
        if (cr != null)
        {
          this.ContactVM.DefaultCreator = cr.ContactEmail;
        }
      }

    }
  }
}
