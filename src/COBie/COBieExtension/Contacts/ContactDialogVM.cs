using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Xml;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DORRENO.Revit.COBie.COBieExtension.Contacts
{
    /// <summary>
    /// Backs the contact manager dialog. It owns the contact list, the edit or select state, and
    /// XML load, import and export.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("ContactDialogVM, Dirty={isDirty}")]
    public class ContactDialogVM: INotifyPropertyChanged
    {
         /// <summary>
         /// Rules for adding contacts.
         /// Replace=remove all, then add
         /// AddOverwrite=Add new, if exists-clone from new to old.
         /// AddIgnore=Add new, if exists-leave old.
         /// </summary>
        public enum ImportMode { Replace, AddOverwrite, AddIgnore }

        /// <summary>
        /// This is the first creator option and means the contact is its own creator. Choosing it
        /// stores this literal text as the Creator value; the exporters write the contact's own
        /// email in its place (Contact.CreatorEmail).
        /// </summary>
        public const string selfCreating = "<This Contact>";
        private Contact _editing;
        private bool _editMode = false;
        private Exception _loadError = null;

        /// <summary>
        /// All Contacts currently defined in the Contact Manager
        /// </summary>
        public ObservableCollection<Contact> Contacts { get; set; }
        /// <summary>
        /// True if we are editing/creating a contact
        /// </summary>
        public bool EditMode 
        {
            get
            {
                return _editMode;
            }
            set
            {
                // SelectMode is derived from EditMode, so both are raised together, and only on a
                // real change.
                if (_editMode != value)
                {
                    _editMode = value;
                    OnPropertyChanged("EditMode");
                    OnPropertyChanged("SelectMode");
                }
            } 
        }
        /// <summary>
        /// True if we are selecting a contact
        /// </summary>
        public bool SelectMode { get { return !EditMode; } }
        /// <summary>
        /// The contact currently being updated/created.
        /// </summary>
        public Contact EditingContact
        {
            get
            {
                return _editing;
            }
            set
            {
                if (_editing!=value)
                {
                    _editing = value;
                    OnPropertyChanged("EditingContact");
                    // SelectedCreator reads from EditingContact, so it must refresh too.
                    OnPropertyChanged("SelectedCreator");
                }
            }
        }
        /// <summary>
        /// A list of possible entries for the 'Creator' dropdown selector
        /// </summary>
        public List<string> ContactOptions 
        { 
            get
            {
                List<string> opts = new List<string>();
                opts.Add(selfCreating);
                // The options are sorted by email, and duplicate emails appear once per contact.
                // Every contact needs an Email field here, or Email.Value throws.
                opts.AddRange(Contacts.OrderBy(x=>x.Email.Value).Select(x => x.Email.Value).ToList());
                return opts;
            } 
        }
        /// <summary>
        /// If true, then some properties have been changed and should be persisted in an external storage
        /// </summary>
        public bool isDirty { get; set; }

        public Exception LoadError { get { return _loadError; } }
        public string SelectedCreator {
            get
            {
                // An empty Creator shows DefaultCreator only if it names a listed email. For
                // example, a DefaultCreator that matches no contact displays "<This Contact>".
                if (EditingContact == null)
                    return string.Empty;
                string cString = EditingContact.Creator.Value;
                if (string.IsNullOrEmpty(cString))
                {
                    if (string.IsNullOrEmpty(DefaultCreator) || !ContactOptions.Contains(DefaultCreator))
                        return selfCreating;
                    else
                        return DefaultCreator;
                }
                else
                    return EditingContact.Creator.Value;
            }
            set
            {
                if (EditingContact != null && (EditingContact.Creator.Value != value))
                {
                    EditingContact.Creator.Value = value;
                    OnPropertyChanged("SelectedCreator");
                }
            }
        }
        /// <summary>
        /// Sets the default creator email for this dialog. Empty string or contact that doesn't exit represent <This Contact> as creator
        /// </summary>
        public string DefaultCreator { get; set; }
        /// <summary>
        /// Returns the contact currently set as default creator, returns null if none set and exist. 
        /// </summary>
        public Contact DefaultContact
        {
            get
            {
                // Null when DefaultCreator matches no contact's email.
                return Contacts.Where(x => x.EmailText == DefaultCreator).FirstOrDefault();
            }
        }

        public ContactDialogVM()
        {
            Contacts = new ObservableCollection<Contact>();
            // Keeps the creator dropdown options in step with the contact list.
            Contacts.CollectionChanged += new NotifyCollectionChangedEventHandler(contChange);
        }

        public ContactDialogVM(string contactsXML, ReferenceManager RefMgr)
        {
            Contacts = new ObservableCollection<Contact>();
            Contacts.CollectionChanged += new NotifyCollectionChangedEventHandler(contChange);
            // Parse failures are kept in LoadError instead of being thrown. Contacts read before
            // the failure stay in the list.
            LoadFromXML(contactsXML,RefMgr);
        }

        /// <summary>
        /// Generates an XML document (XmlDocument) of all the Contacts in Contacts
        /// </summary>
        /// <returns></returns>
        public XmlDocument GetXml()
        {
            XmlDocument result = new XmlDocument();

            //create the xml declaration and append it to XML document
            XmlDeclaration xmldecl = result.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            result.AppendChild(xmldecl);

            //create a new element and assign it to rootelement then append this element to XMLDocument
            XmlElement rootElement = result.CreateElement("ContactList");


            // Each contact becomes a Contact element with an ID attribute and one child per field,
            // named after its FieldType, so the XML constructor can read it back.
            foreach (Contact c in Contacts)
            {
                XmlElement newElement = result.CreateElement("Contact");
                XmlAttribute IDAttribute = result.CreateAttribute("ID");
                IDAttribute.Value = c.ID.ToString();
                newElement.Attributes.Append(IDAttribute);

                foreach(ContactField cField in c.AllFields)
                {
                    XmlElement elem = result.CreateElement(cField.DataType.ToString());
                    elem.InnerText = cField.Value;
                    newElement.AppendChild(elem);
                }

                // Reference is appended after the fields, so Email is already set when an import
                // resolves it.
                ContactReference RevitRef=SharedData.myXS.RefMgr.AllReferences.Where(x => x.ContactEmail == c.EmailText).FirstOrDefault();
                if (RevitRef != null)
                {
                    XmlElement elem = result.CreateElement("Reference");
                    elem.InnerText = RevitRef.RevitID;
                    newElement.AppendChild(elem);
                }

                rootElement.AppendChild(newElement);
            }

            // The root goes in after the declaration and holds every contact, even when the list
            // is empty.
            result.AppendChild(rootElement);
            return result;
        }

        /// <summary>
        /// Imports XML generated from GetXml()
        /// </summary>
        /// <param name="contactsXML">XML String containing the contact data</param>
        public Exception ImportContacts(string contactsXML, ImportMode mode)
        {
            //For checking errors in XML String provided by user
            if (!string.IsNullOrEmpty(contactsXML))
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(contactsXML);
                    // This matches Contact elements at any depth, not only direct children of
                    // ContactList.
                    XmlNodeList contList = doc.GetElementsByTagName("Contact");

                    // The list is cleared before parsing. A failure partway leaves only the
                    // contacts read so far.
                    if (mode == ImportMode.Replace)
                        Contacts.Clear();

                    foreach (XmlNode node in contList)
                    {
                        // Constructing the contact updates the shared references even if the
                        // contact is then ignored.
                        Contact newContact = new Contact(node, SharedData.myXS.RefMgr);

                        switch (mode)
                        {
                            case ImportMode.Replace:
                                Contacts.Add(newContact);
                                break;
                            case ImportMode.AddIgnore:
                                // Duplicates are detected by exact, case-sensitive email match.
                                Contact existingC = Contacts.Where(x => x.Email.Value == newContact.Email.Value).FirstOrDefault();
                                if (existingC == null)
                                    Contacts.Add(newContact);
                                break;
                            case ImportMode.AddOverwrite:
                                Contact existingAdd = Contacts.Where(x => x.Email.Value == newContact.Email.Value).FirstOrDefault();

                                //adding new
                                if (existingAdd == null)
                                    Contacts.Add(newContact);
                                //cloning data from new contact into existing.
                                else
                                {
                                    // The existing contact keeps its ID. Only matching field
                                    // values are overwritten.
                                    existingAdd.CloneFromExisting(newContact);
                                }

                                break;
                        }

                    }

                }
                catch (Exception e)
                {
                    // Errors are returned instead of thrown, and earlier changes are not rolled
                    // back.
                    return e;
                }

            }
            // Null means success. Empty input also returns null and changes nothing.
            return null;

        }

        private void contChange(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("ContactOptions");
        }

        private void LoadFromXML(string contactsXML, ReferenceManager RefMgr)
        {
            //For checking errors in XML String provided by user
            if (!string.IsNullOrEmpty(contactsXML))
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(contactsXML);
                    XmlNodeList contList = doc.GetElementsByTagName("Contact");
                    foreach (XmlNode node in contList)
                    {
                        Contacts.Add(new Contact(node,RefMgr));
                    }
                }
                catch (Exception e)
                {
                    _loadError = e;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        
    }
}
