using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Specialized;

namespace DORRENO.Revit.COBie.COBieExtension.Contacts
{
    /// <summary>
    /// Holds one ContactField per FieldType. The typed accessors below look fields up by DataType
    /// and return null when the field is absent, which can happen for contacts read from XML.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{EmailText}")]
    public class Contact: INotifyPropertyChanged
    {
        /// <summary>
        /// All the individual fields stored with this contact. Including Created By information. 
        /// </summary>
        public List<ContactField> AllFields { get; set; }
        /// <summary>
        /// All fields that are required per COBie specs
        /// </summary>
        public List<ContactField> RequiredFields
        {
            get
            {
                // Required is nullable, so only an explicit true counts here. The creation time
                // and Nothing-typed fields are kept out of both lists.
                return AllFields.Where(x => x.Required == true && x.DataType != ContactField.FieldType.Nothing && x.DataType != ContactField.FieldType.CreatedOn).ToList();
            }
        }
        /// <summary>
        /// All fields that are not explicitly required by COBie specs
        /// </summary>
        public List<ContactField> OptionalFields
        {
            get
            {
                // A field whose Required is null is treated as optional.
                return AllFields.Where(x => (x.Required == false || x.Required == null) && x.DataType != ContactField.FieldType.Nothing && x.DataType != ContactField.FieldType.CreatedOn).ToList();
            }
        }
        public string EmailText { get
        {
            // Email is null when an imported contact had no Email element. Returning an empty
            // string keeps bindings and email comparisons from throwing.
            if (Email != null)
                return Email.Value;
            return string.Empty;
        } }
        /// <summary>
        /// The ContactField object that would store Created By information
        /// </summary>
        public ContactField Creator { get { return AllFields.Where(x => x.DataType == ContactField.FieldType.CreatedBy).FirstOrDefault(); } }
        /// <summary>
        /// The Created By value the exporters write: a contact created as its own creator
        /// (ContactDialogVM.selfCreating) gives its own email.
        /// </summary>
        public string CreatorEmail { get { return Creator.Value == ContactDialogVM.selfCreating ? EmailText : Creator.Value; } }
        /// <summary>
        /// The ContactField object that would store Creattion Date information
        /// </summary>
        public ContactField CreationTime { get { return AllFields.Where(x => x.DataType == ContactField.FieldType.CreatedOn).FirstOrDefault(); } }
        /// <summary>
        /// A generated GUID that can be used to uniquely identify this specific contact. ID will persist through exports/imports
        /// </summary>
        public Guid ID { get;private set; }
        /// <summary>
        /// True if any field has been changed. Marking False will reset 'Dirty' status for all internal ContactFields.
        /// </summary>
        public bool Dirty
        {
            get
            {
                if (AllFields.Where(x=> x.Dirty).Count() > 0)
                    return true;
                // A contact read from XML without a creator has no Creator field.
                return Creator != null && Creator.Dirty;
            }
            set
            {
                // Any assignment, true or false, clears every field's flag. The assigned value is
                // never stored.
                if (Creator != null)
                    Creator.Dirty = false;
                foreach (ContactField ctF in AllFields)
                {
                    ctF.Dirty = false;
                }
            }
        }
        /// <summary>
        /// Returns True if the current active Revit Username has not yet claimed any contact.
        /// This is used to enable or disable interface elements that deal with claiming this contact.
        /// </summary>
        public bool CanClaim
        {
            get
            {
                // This depends only on the current user name, not on this contact, so every
                // contact returns the same value.
                return SharedData.myXS.RefMgr.AllReferences.Where(x => x.RevitID == SharedData.myXS.RefMgr.RevitUserName).FirstOrDefault() == null;
            }
        }
        /// <summary>
        /// Returns True if this contact is currently claimed by the current active Revit Username.
        /// This is used to enable or disable interface elements that deal with detaching this contact.
        /// </summary>
        public bool CanDetach
        {
            get
            {
                // The link is matched by email text, so contacts that share an email all report
                // true.
                ContactReference cRef = SharedData.myXS.RefMgr.GetReference(SharedData.myXS.RefMgr.RevitUserName);
                if (cRef == null)
                    return false;
                if (cRef.ContactEmail == EmailText)
                    return true;
                return false;
            }
        }

        public ContactField Email { get { return AllFields.Where(x => x.DataType == ContactField.FieldType.Email).FirstOrDefault(); } }
        public ContactField FirstName { get { return AllFields.Where(x => x.DataType == ContactField.FieldType.FirstName).FirstOrDefault(); } }
        public ContactField LastName { get { return AllFields.Where(x => x.DataType == ContactField.FieldType.LastName).FirstOrDefault(); } }
        public ContactField Company { get { return AllFields.Where(x => x.DataType == ContactField.FieldType.Company).FirstOrDefault(); } }
        public ContactField Department { get { return AllFields.Where(x => x.DataType == ContactField.FieldType.Department).FirstOrDefault(); } }
        public ContactField OrganizationCode { get { return AllFields.Where(x => x.DataType == ContactField.FieldType.OrganizationCode).FirstOrDefault(); } }
        public ContactField Phone { get { return AllFields.Where(x => x.DataType == ContactField.FieldType.Phone).FirstOrDefault(); } }
        public ContactField Street { get { return AllFields.Where(x => x.DataType == ContactField.FieldType.Street).FirstOrDefault(); } }
        public ContactField POBox { get { return AllFields.Where(x => x.DataType == ContactField.FieldType.POBox).FirstOrDefault(); } }
        public ContactField Town { get { return AllFields.Where(x => x.DataType == ContactField.FieldType.Town).FirstOrDefault(); } }
        public ContactField State { get { return AllFields.Where(x => x.DataType == ContactField.FieldType.State).FirstOrDefault(); } }
        public ContactField Zip { get { return AllFields.Where(x => x.DataType == ContactField.FieldType.Zip).FirstOrDefault(); } }
        public ContactField Country { get { return AllFields.Where(x => x.DataType == ContactField.FieldType.Country).FirstOrDefault(); } }
        public ContactField Classification { get { return AllFields.Where(x => x.DataType == ContactField.FieldType.Classification).FirstOrDefault(); } }
        /// <summary>
        /// Generates a new Contact object using the provided values
        /// </summary>
        /// <param name="contactCreator">Creating contact information</param>
        /// <param name="email">This contact's email</param>
        /// <param name="company">This contact's company</param>
        /// <param name="phone">This contact's phone number</param>
        /// <param name="creationTime">Creation time of this contact, current time if not set</param>
        /// <param name="IDOverride">If loading a contact, this can be used to preserve it's GUID identifier</param>
        public Contact(string contactCreator, string email, string company, string phone, DateTime? creationTime,string firstName="", string lastName="", string department="", string orgCode="", 
            string street="", string POBox="", string town="", string state="",   string zip="", string country="", string IDOverride="", string classification="")
        {
            // A non-empty override must be GUID text, or Guid.Parse throws. Clone passes the
            // existing ID here, so a clone keeps its source's identity.
            if (string.IsNullOrEmpty(IDOverride))
                ID = Guid.NewGuid();
            else
                ID = Guid.Parse(IDOverride);

            AllFields = new List<ContactField>();

            // This order is the element order GetXml writes, and the order in which fields appear
            // in RequiredFields and OptionalFields.
            AllFields.Add(new ContactField(ContactField.FieldType.CreatedBy, contactCreator));
            if (!creationTime.HasValue)
                AllFields.Add(new ContactField(ContactField.FieldType.CreatedOn, DateTime.Now.ToString()));
            else
                AllFields.Add(new ContactField(ContactField.FieldType.CreatedOn, creationTime.ToString()));
            AllFields.Add(new ContactField(ContactField.FieldType.Email, email));
            AllFields.Add(new ContactField(ContactField.FieldType.FirstName, firstName));
            AllFields.Add(new ContactField(ContactField.FieldType.LastName, lastName));
            AllFields.Add(new ContactField(ContactField.FieldType.Company, company));
            AllFields.Add(new ContactField(ContactField.FieldType.Department, department));
            AllFields.Add(new ContactField(ContactField.FieldType.OrganizationCode, orgCode));
            AllFields.Add(new ContactField(ContactField.FieldType.Phone, phone));
            AllFields.Add(new ContactField(ContactField.FieldType.Street, street));
            AllFields.Add(new ContactField(ContactField.FieldType.POBox, POBox));
            AllFields.Add(new ContactField(ContactField.FieldType.Town, town));
            AllFields.Add(new ContactField(ContactField.FieldType.State, state));
            AllFields.Add(new ContactField(ContactField.FieldType.Zip, zip));
            AllFields.Add(new ContactField(ContactField.FieldType.Country, country));
            AllFields.Add(new ContactField(ContactField.FieldType.Classification, classification));
            

            foreach(ContactField cF in AllFields)
            {
                // Only this constructor hooks field changes. Contacts built from XML never raise
                // EmailText change notifications.
                cF.ValueChanged += new ContactField.ValueChangeHandler(FieldChange);
            }
            
            // The XML constructor does not subscribe here. Callers use SetupRefMgrSubscription for
            // those contacts.
            SharedData.myXS.RefMgr.AllReferences.CollectionChanged+=new NotifyCollectionChangedEventHandler(refsChanged);
        }
        /// <summary>
        /// Imports a node of Contact XML data and generates a new Contact object using it's stored values.
        /// </summary>
        /// <param name="contactNode">Contact XML node obtained from an imported file.</param>
        public Contact(XmlNode contactNode,ReferenceManager RefMgr)
        {
            // If any attribute exists, an "ID" attribute holding a GUID must be among them.
            // Otherwise the indexer yields null, or the Guid constructor throws.
            if (contactNode.Attributes.Count == 0)
                ID = Guid.NewGuid();
            else
            {
                ID = new Guid(contactNode.Attributes["ID"].Value);
            }

            AllFields = new List<ContactField>();

            // Element names other than "Creator" and "Reference" must match a FieldType name
            // exactly, or Enum.Parse throws. GetXml writes the creator as "CreatedBy", which
            // reaches CreatedBy through Enum.Parse.
            foreach(XmlNode node in contactNode.ChildNodes)
            {
                string refID=string.Empty;
                if (node.Name == "Creator")
                    AllFields.Add(new ContactField(ContactField.FieldType.CreatedBy, node.InnerText));
                    
                else if (node.Name=="Reference")
                {
                    refID = node.InnerText;
                }
                else
                    AllFields.Add(new ContactField((ContactField.FieldType)Enum.Parse(typeof(ContactField.FieldType), node.Name), node.InnerText));

                // The reference is tied to EmailText as read so far, so the Email element must
                // come before Reference. GetXml writes Reference last for this reason. This runs
                // even when the caller later discards the contact.
                if (!string.IsNullOrEmpty(refID) && RefMgr!=null && RefMgr.LoadException==null)
                {
                    // An existing reference for this email has its user name replaced, so one
                    // email maps to at most one reference through this path.
                    ContactReference foundRef = RefMgr.AllReferences.Where(x => x.ContactEmail == EmailText).FirstOrDefault();
                    if (foundRef == null)
                        RefMgr.AllReferences.Add(new ContactReference(refID,EmailText));
                    else
                        foundRef.RevitID = refID;
                }
            }

            // A missing creation time is filled with the load time. Other missing fields stay
            // absent, and their accessors return null.
            if (CreationTime == null)
            {
                AllFields.Add(new ContactField(ContactField.FieldType.CreatedOn, DateTime.Now.ToString()));
            }
        }
        /// <summary>
        /// Clones the AllFields data from an existing contact into this one.
        /// </summary>
        /// <param name="c">The Contact to clone from</param>
        public void CloneFromExisting(Contact c)
        {
            // Values are copied only for fields present in both contacts, matched by DataType. ID
            // and this contact's field set are unchanged.
            foreach(ContactField ctF in AllFields)
            {
                ContactField cF = c.AllFields.Where(x => x.DataType == ctF.DataType).FirstOrDefault();
                if (cF != null)
                    ctF.Value = cF.Value;
            }
        }

        public Contact Clone()
        {
            // Every typed field must exist, or this throws a NullReferenceException. The clone
            // carries the same ID.
            return new Contact(Creator.Value, Email.Value, Company.Value, Phone.Value, CreationTime.ValueAsDate,
                FirstName.Value, LastName.Value, Department.Value, OrganizationCode.Value, Street.Value, POBox.Value, Town.Value, 
                State.Value, Zip.Value, Country.Value, ID.ToString(), Classification.Value);
        }

        public override string ToString()
        {
            return EmailText;
        }

        /// <summary>
        /// Lets XML-loaded contacts refresh CanClaim and CanDetach when references change.
        /// </summary>
        public void SetupRefMgrSubscription(ReferenceManager mgr)
        {
            mgr.AllReferences.CollectionChanged += new NotifyCollectionChangedEventHandler(refsChanged);
        }

        //Status of a contact field may have changed, if this is the email property, refresh its text.
        private void FieldChange(ContactField sender, string oldValue, string newValue)
        {
            // Only email changes matter, since EmailText, ToString and the debugger display all
            // come from it.
            if (sender.DataType == ContactField.FieldType.Email)
                OnPropertyChanged("EmailText");
        }

        private void refsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any reference change can alter the claim state of every contact, so both flags are
            // raised.
            OnPropertyChanged("CanClaim");
            OnPropertyChanged("CanDetach");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName)); 
        }
        
    }
}
