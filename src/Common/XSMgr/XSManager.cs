using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;

namespace DORRENO.Revit.Common.XSMgr
{
    /// <summary>
    /// Keeps one extensible storage entity of string fields. In a family document it is stored on
    /// the family itself, and in a project on Project Information.
    /// </summary>
    public class XSManager
    {
        /// <summary>
        /// The schema is looked up or created during construction; if that fails, StartupError is
        /// set and the manager returns empty or false from then on.
        /// </summary>
        public XSManager(UIDocument doc, string myGUID, string VendorID, string schName, string schDesc, Dictionary<string, string> fields)
        {
            RevitDoc = doc;
            _myID = myGUID;
            _vendorID = VendorID;
            _schemaName = schName;
            _schemaDescription = schDesc;
            _fields = fields;

            // Setup the extensible storage entities
            initializeXS();
        }

        #region  Class Properties

        /// <summary>
        /// True only when the transaction for creating the schema could not start. Then
        /// getFieldData returns an empty string and setFieldData returns false.
        /// </summary>
        public bool StartupError
        {
            get { return _startupError; }
        }
           
        public Schema mySchema
        {
            get{ return _schema;}
        }
        
        public UIDocument RevitDoc { get; set; }
        
        #endregion  
        
        #region  Private Variables
        
        private bool _startupError = false;
        private Schema _schema = null;
        private string _myID = string.Empty;
        private string _vendorID = string.Empty;
        private string _schemaName = string.Empty;
        private string _schemaDescription = string.Empty;
        private Dictionary<string, string> _fields = new Dictionary<string, string>();
        
        #endregion
        
        public string getFieldData(string fieldName)
        {
            // Did Something go wrong?!?!?
            if(this.StartupError)
            {
                // then we are getting string nulls send back
                return string.Empty;
            }
            
            // Get the element that we are working on...
            Element e = null;
            
            // Use the active document and see if it is the owner of the Family
            // or if we should use the Project information
            if(RevitDoc.Document.IsFamilyDocument)
            {
                // This choice of element must match attachEntity, or reads would not find the
                // entity written there.
                e = RevitDoc.Document.OwnerFamily;
            }
            else
            {
                e = RevitDoc.Document.ProjectInformation;
            }
            
            // Get the Extensible Storage
            Entity entity = e.GetEntity(_schema);
            // Did it screw up?
            if(entity.IsValid() == false)
            {
                // Recreate the entity...
                Transaction T = new Transaction(RevitDoc.Document, "Set Extensible Storage");
                // Re-attaching resets every field to an empty string, so a missing entity reads
                // back as blanks. SetEntity needs an open transaction, hence the one here.
                T.Start();             
                attachEntity();
                T.Commit();
                
                // Set the entity to the updated Element
                entity = e.GetEntity(_schema);
            }
            
            // Send the field data back
            return entity.Get<string>(_schema.GetField(fieldName));         
        }   
        
        public bool setFieldData(string fieldName, string fieldValue, string TransactionName)
        {
            // Did Something go wrong?!?!?
            if(this.StartupError)
            {
                // then we are getting string nulls send back
                return false;
            }
            
            // Any exception, such as an unknown field name or a transaction that fails, is
            // reported as false rather than thrown, and a transaction it leaves open is rolled back.
            Transaction t = null;
            try
            {
                
                // Get the element that we are working on...
                Element e = null;
                
                // Use the active document and see if it is the owner of the Family
                // or if we should use the Project information
                if(RevitDoc.Document.IsFamilyDocument)
                {
                    e = RevitDoc.Document.OwnerFamily;
                }
                else
                {
                    e = RevitDoc.Document.ProjectInformation;
                }
                
                // Get the Extensible Storage
                Entity entity = e.GetEntity(_schema);
                // Did it screw up?
                if(entity.IsValid() == false)
                {
                    // Recreate the entity...
                    Transaction T = new Transaction(RevitDoc.Document, "Set Extensible Storage");
                    T.Start();               
                    attachEntity();
                    T.Commit();
                    
                    // Set the entity to the updated Element
                    entity = e.GetEntity(_schema);
                }
                
                // Get the Field and set the data
                Field eField = _schema.GetField(fieldName);
                
                // A separate transaction carries the caller's name, so the undo entry describes
                // the edit.
                t = new Transaction(RevitDoc.Document, TransactionName);
                t.Start();                
                entity.Set<string>(eField, fieldValue);
                
                // Write the Entity to the Element
                e.SetEntity(entity);

                t.Commit();
                
                return true;
            }
            catch
            {
                if(t != null)
                {
                    t.Dispose();
                }
                return false;
            }

            
        }
        
        #region Private Methods
        
        /// <summary>
        /// Reuses a schema already registered under this GUID. Otherwise it builds one string field
        /// per dictionary entry and attaches a blank entity, all in one transaction. A found schema
        /// gets no entity here; the get and set methods attach one when needed.
        /// </summary>
        private void initializeXS()
        {
            // Check to see if the extensible store is on this file
            Schema s = Schema.Lookup(new System.Guid(_myID));
            
            // If Null - then we need to create the fields and storage
            if(s == null)
            {
                Transaction t = new Transaction(RevitDoc.Document, "Add Extensible Storage");
                TransactionStatus tStatus = t.Start();
                
                // If the transaction does not start, nothing is built and the startup error flag
                // is raised.
                if(tStatus == TransactionStatus.Started)
                {

                    // Setup the Extensible Storage information - Only needs to be done ONCE per project or family document
                    SchemaBuilder sb = new SchemaBuilder(new System.Guid(_myID));

                    // If there is no Vendor ID - use general read/write AccessLevel
                    if(string.IsNullOrEmpty(_vendorID))
                    {
                        // With no vendor ID, any add-in can read and write this data.
                        sb.SetReadAccessLevel(AccessLevel.Public);
                        sb.SetWriteAccessLevel(AccessLevel.Public);
                    }
                    else
                    {
                        // With a vendor ID, read and write are limited to add-ins registered under
                        // that ID.
                        sb.SetReadAccessLevel(AccessLevel.Vendor);
                        sb.SetWriteAccessLevel(AccessLevel.Vendor);
                        sb.SetVendorId(_vendorID);
                    }  

                    // Set the schema name and documentation for what this is all about...
                    sb.SetSchemaName(_schemaName);
                    sb.SetDocumentation(_schemaDescription);

                    // Add the fields w/ documentation
                    // Handle Each item in the dictionary - the Key is the Field Name and the Value is the Field Documentation
                    foreach(KeyValuePair<string, string> pair in _fields)
                    {
                        // Create the Field and set the documentation
                        FieldBuilder fb = sb.AddSimpleField(pair.Key, typeof(string));
                        // Keys become field names and values their documentation. A schema cannot
                        // be changed after Finish, so adding a key later needs a new GUID.
                        fb.SetDocumentation(pair.Value);
                    }

                    // Commit the Schema to the Revit Document
                    _schema = sb.Finish();
                    
                    // Attach an entity to the document and set the data to empty string
                    this.attachEntity();

                    t.Commit();  
                }
                else
                {
                    _startupError = true;
                }

            }
            else
            {
                // We found the schema and can get to work...
                _schema = s;
            }
        }   
        
        /// <summary>
        /// Callers must have a transaction open. This replaces any entity of this schema on the
        /// element with one whose fields are all empty.
        /// </summary>
        private void attachEntity()
        {
            Entity myEntity = new Entity(_schema);
            
            // Prime the data to blank entries for each Field
            foreach(KeyValuePair<string, string> pair in _fields)
            {
                // Get the Field from the Entity to set
                Field ff = _schema.GetField(pair.Key);
                myEntity.Set<string>(ff, string.Empty);
            }
            
            // Get the element that we are working on...
            Element e = null;
            
            // Use the active document and see if it is the owner of the Family
            // or if we should use the Project information
            if(RevitDoc.Document.IsFamilyDocument)
            {
                e = RevitDoc.Document.OwnerFamily;
            }
            else
            {
                e = RevitDoc.Document.ProjectInformation;
            }
                
            // Write the Entity to the Element
            e.SetEntity(myEntity);
        }
        
        #endregion
    }
}
