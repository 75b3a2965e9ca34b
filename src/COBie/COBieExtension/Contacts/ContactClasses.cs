/*
 * Models the fields of a COBie Contact record and the saved links between Revit users and
 * contacts. Each ContactField maps its FieldType to a display label, a COBie column name, a Revit
 * parameter name and a three-state requirement. Writing its Value marks it dirty and raises
 * ValueChanged. ContactValidator reads that requirement to reject empty input during WPF binding
 * validation. ReferenceManager parses an XML string of ContactReference elements into an
 * observable list, and GetXml writes the list back out in the same shape.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Xml;

namespace DORRENO.Revit.COBie.COBieExtension.Contacts
{
    /// <summary>
    /// Contact data
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{DataType} : {FieldName} : {RequiredText}")]
    public class ContactField
    {
        #region Public Types

        /// <summary>
        /// Every mapping property switches on this type. Nothing has no case in any switch, so it
        /// falls to the defaults: the label "-Error-", an empty column, an empty parameter and a
        /// null requirement.
        /// </summary>
        public enum FieldType
        {
            CreatedBy,
            CreatedOn,
            Email,
            FirstName,
            LastName,
            Company,
            Department,
            OrganizationCode,
            Phone,
            Street,
            POBox,
            Town,
            State,
            Zip,
            Country,
            Classification,
            Nothing,
        }
        public delegate void ValueChangeHandler(ContactField sender, string oldValue, string newValue);

        #endregion

        #region Public Events

        /// <summary>
        /// Raised only from the Value setter, and only when the new string differs from the old
        /// one.
        /// </summary>
        public event ValueChangeHandler ValueChanged;

        #endregion

        #region Public Properties

        public FieldType DataType { get; set; }

        public string FieldName
        {
            get
            {
                switch (DataType)
                {
                    case FieldType.CreatedBy: return "Created By";
                    case FieldType.CreatedOn: return "Created On";
                    case FieldType.Email: return "Email";
                    case FieldType.FirstName: return "First/Given Name";
                    case FieldType.LastName: return "Last/Family Name";
                    case FieldType.Company: return "Company";
                    case FieldType.Department: return "Department";
                    case FieldType.OrganizationCode: return "Organization Code";
                    case FieldType.Phone: return "Phone";
                    case FieldType.Street: return "Street";
                    case FieldType.POBox: return "Post Office (P.O.) Box";
                    case FieldType.Town: return "Town";
                    case FieldType.State: return "State/Region";
                    case FieldType.Zip: return "Zip/Postal Code";
                    case FieldType.Country: return "Country";
                    case FieldType.Classification: return "Classification";
                    default: return "-Error-";
                }
            }
        }

        /// <summary>
        /// Adds an asterisk only when the requirement is true. For example, Email gives "Email*"
        /// and CreatedOn gives "Created On".
        /// </summary>
        public string DisplayText
        {
            get
            {
                var required = this.Required;
                if (required == true && required.HasValue) return FieldName + "*";
                return FieldName;
            }
        }

        public string COBieWorksheet
        {
            get { return "Contact"; }
        }

        /// <summary>
        /// The header in the COBie Contact sheet, which can differ from the label: FirstName maps
        /// to "GivenName" and Classification maps to "Category".
        /// </summary>
        public string COBieColumn
        {
            get
            {
                switch (DataType)
                {
                    case FieldType.CreatedBy: return "CreatedBy";
                    case FieldType.CreatedOn: return "CreatedOn";
                    case FieldType.Email: return "Email";
                    case FieldType.FirstName: return "GivenName";
                    case FieldType.LastName: return "FamilyName";
                    case FieldType.Company: return "Company";
                    case FieldType.Department: return "Department";
                    case FieldType.OrganizationCode: return "OrganizationCode";
                    case FieldType.Phone: return "Phone";
                    case FieldType.Street: return "Street";
                    case FieldType.POBox: return "PostalBox";
                    case FieldType.Town: return "Town";
                    case FieldType.State: return "StateRegion";
                    case FieldType.Zip: return "PostalCode";
                    case FieldType.Country: return "Country";
                    case FieldType.Classification: return "Category";
                    default: return string.Empty;
                }
            }
        }

        /// <summary>
        /// Classification and Nothing have no case here, so both return an empty parameter name.
        /// </summary>
        public string RevitParameter
        {
            get
            {
                switch (DataType)
                {
                    case FieldType.CreatedBy: return "COBie.All.CreatedBy";
                    case FieldType.CreatedOn: return "COBie.All.CreatedOn";
                    case FieldType.Email: return "COBie.Contact.Email";
                    case FieldType.FirstName: return "COBie.Contact.GivenName";
                    case FieldType.LastName: return "COBie.Contact.FamilyName";
                    case FieldType.Company: return "COBie.Contact.Company";
                    case FieldType.Department: return "COBie.Contact.Department";
                    case FieldType.OrganizationCode: return "COBie.Contact.OrganizationCode";
                    case FieldType.Phone: return "COBie.Contact.Phone";
                    case FieldType.Street: return "COBie.Contact.Street";
                    case FieldType.POBox: return "COBie.Contact.PostalBox";
                    case FieldType.Town: return "COBie.Contact.Town";
                    case FieldType.State: return "COBie.Contact.StateRegion";
                    case FieldType.Zip: return "COBie.Contact.Zip";
                    case FieldType.Country: return "COBie.Contact.Country";
                    // we don't export classification from Revit at this time
                    default: return string.Empty;
                }
            }
        }

        /// <summary>
        /// Recomputed on every read from DataType, so changing DataType changes the requirement
        /// too.
        /// </summary>
        public bool? Required
        {
            get { return GetRequirement(DataType); }
        }

        public string Value
        {
            get { return _val; }
            // Assigning an equal string does nothing: the field is not marked dirty and no event
            // fires. The dirty flag is set before the event is raised, so handlers already see
            // Dirty as true.
            set
            {
                if (_val != value)
                {
                    string oldVal = _val;
                    _val = value;
                    this._dirty = true;
                    if(this.ValueChanged != null) this.ValueChanged(this, oldVal, _val);
                }
            }
        }

        /// <summary>
        /// Reparses on every read with DateTime.Parse in the current culture. Any failure,
        /// including a null or empty value, returns null instead of throwing.
        /// </summary>
        public DateTime? ValueAsDate
        {
            get
            {
                try
                {
                    return DateTime.Parse(_val);
                }
                catch
                {
                    return null;
                }
            }
        }

        public PopupData PopUpInfo
        {
            get
            {
                // Returns the first popup entry whose DataField matches this field's type, or null
                // when none matches.
                return SharedData.puReader.ContactPopups.Where(x => x.DataField == DataType).FirstOrDefault();
            }
        }

        //yes, it's just a duplicate get for binding purposese.
        public string RequiredText
        {
            get
            {
                // Maps null to "If Specified", true to "Yes" and false to "No".
                var required = Required;
                if (!required.HasValue) return "If Specified";
                if (Required.Value) return "Yes";
                return "No";
            }
        }

        /// <summary>
        /// Set only by a real change of Value. Otherwise it changes only through the constructor or
        /// an explicit assignment.
        /// </summary>
        public bool Dirty 
        {
            get { return _dirty; }
            set { _dirty = value; }
        }
            #endregion

        #region Private Data

        /// <summary>
        /// Starts empty, so a field created with no value compares equal to "" and stays clean.
        /// </summary>
        private string _val = string.Empty;
        private bool _dirty = false;

        #endregion

        #region Public Constructor

        /// <summary>
        /// The only constructor for this data class.
        /// </summary>
        /// <param name="typ"></param>
        /// <param name="val"></param>
        public ContactField( FieldType typ, string val = "" )
        {
            DataType = typ;
            // Assigning a non-empty val passes through the setter, which marks the field dirty.
            // For example, new ContactField(FieldType.Email, "x") would start dirty without the
            // reset below. No handler can be attached yet, so the event here reaches nobody.
            Value = val;
            Dirty = false;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Tests whether a field is required in the template
        /// yes = required
        /// no = N/A
        /// null = If Supplied
        /// </summary>
        /// <param name="typ"></param>
        /// <returns></returns>
        public static bool? GetRequirement( FieldType typ )
        {
            // Classification counts as required even though it has no Revit parameter.
            switch (typ)
            {
                case FieldType.CreatedBy: return true;
                case FieldType.CreatedOn: return null;
                case FieldType.Email: return true;
                case FieldType.FirstName: return null;
                case FieldType.LastName: return null;
                case FieldType.Company: return true;
                case FieldType.Department: return null;
                case FieldType.OrganizationCode: return null;
                case FieldType.Phone: return true;
                case FieldType.Street: return null;
                case FieldType.POBox: return null;
                case FieldType.Town: return null;
                case FieldType.State: return null;
                case FieldType.Zip: return null;
                case FieldType.Country: return null;
                case FieldType.Classification: return true;
                default: return null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Links a Revit user ID to the email of that user's contact.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{RevitID} : {ContactEmail}")]
    public class ContactReference
    {
        public string RevitID { get; set; }
        public string ContactEmail { get; set; }

        public ContactReference(string revID, string email)
        {
            RevitID = revID;
            ContactEmail = email;
        }
    }

    /// <summary>
    /// ValidatingField must be assigned before WPF runs this rule, because Validate dereferences it
    /// without a check.
    /// </summary>
    public class ContactValidator : ValidationRule
    {
        public ContactField ValidatingField { get; set; }

        /// <summary>
        /// Performs validation on the supplied value based on the validating field's required property
        /// ValidatingField must be non-null
        /// </summary>
        /// <param name="value"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The "as" cast turns a non-string value into null, so such a value fails a required
            // field.
            string str = value as string;
            var required = this.ValidatingField.Required;
            
            // Only fields whose requirement is true can fail. Fields with a null requirement
            // accept anything, including empty text.
            if (required == true && required.HasValue)
            {
                // IsNullOrEmpty is used, so text made only of spaces passes a required field.
                if (!string.IsNullOrEmpty(str))
                {
                    return new ValidationResult(true, null);
                }
                return new ValidationResult(false, ValidatingField.FieldName + " is a required field, you must fill in data to save this contact.");
            }
            return new ValidationResult(true, null);
        }
    }

    /// <summary>
    /// Manages user reference through all sessions.
    /// (aka: deals with that user reference string stored in the project.)
    /// </summary>
    public class ReferenceManager
    {
        /// <summary>
        /// An ObservableCollection, so UI bound to it sees references as they are added or removed.
        /// </summary>
        public ObservableCollection<ContactReference> AllReferences { get; set; }
        public string RevitUserName { get; private set; }
        /// <summary>
        /// Holds a parse failure from the constructor instead of throwing it. It stays null when
        /// loading succeeds or there is no input.
        /// </summary>
        public Exception LoadException { get; set; }

        public ReferenceManager(string xmlRefs, string revID )
        {
            RevitUserName = revID;
            AllReferences = new ObservableCollection<ContactReference>();

            // A null or empty string leaves the list empty and LoadException null.
            if (!string.IsNullOrEmpty(xmlRefs))
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver stops LoadXml from fetching external DTDs or entities named in
                // the stored string.
                doc.XmlResolver = null;
                try
                {
                    doc.LoadXml(xmlRefs);
                    // Matches ContactReference elements at any depth, not only direct children of
                    // the root.
                    var nl = doc.GetElementsByTagName("ContactReference");
                    foreach (XmlNode node in nl)
                    {
                        // If a node lacks the RevitID or Email attribute, the indexer returns null
                        // and reading .Value throws. The catch below handles it, and any
                        // references added before that node stay in the list. For example, with
                        // three nodes where the second has no Email, only the first is kept.
                        AllReferences.Add(new ContactReference(node.Attributes["RevitID"].Value, node.Attributes["Email"].Value));
                    }
                }
                catch (Exception ex)
                {
                    // The list may be partly filled at this point, so callers should check
                    // LoadException before trusting that it is complete.
                    LoadException = ex;
                }
            }
        }

        public ContactReference GetReference(string revId)
        {
            // Uses exact, case-sensitive string equality. With duplicate IDs the earliest entry
            // wins, and null is returned when nothing matches.
            return AllReferences.Where(x => x.RevitID == revId).FirstOrDefault();
        }

        /// <summary>
        /// Builds a new document each time with one ContactReference per list entry, in list order.
        /// The result has the same element and attribute names the constructor reads, so it can be
        /// fed back to the constructor.
        /// </summary>
        public XmlDocument GetXml()
        {
            XmlDocument doc = new XmlDocument();
            //create: <?xml version="1.0" encoding="UTF-8" standalone="yes"?>
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            // The declaration is appended first so it precedes the root element. XmlDocument
            // allows only one root element.
            doc.AppendChild(xmldecl);
            XmlElement contactReferences = doc.CreateElement("ContactReferences");
            foreach (ContactReference c in AllReferences)
            {
                //create: <ContactReference RevitID="..." Email="..." />
                XmlElement r = doc.CreateElement("ContactReference");
                XmlAttribute a = doc.CreateAttribute("RevitID");
                a.Value = c.RevitID;
                r.Attributes.Append(a);
                XmlAttribute e = doc.CreateAttribute("Email");
                e.Value = c.ContactEmail;
                r.Attributes.Append(e);
                contactReferences.AppendChild(r);
            }
            // The root is attached after its children are built. An empty list yields an empty
            // ContactReferences element.
            doc.AppendChild(contactReferences);

            return doc;
        }

    }
}
