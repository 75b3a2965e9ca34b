/*
 * Holds one contact record that can be serialized and must have an email. The public constructor
 * rejects a missing email and sets every other text property to an empty string. Category gets a
 * fixed default label, so a new contact has no null property until a caller assigns one.
 */
using System;

// Datastorage
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using DORRENO.Revit.Common.XSMgr;        // Custom Class including XS and Parameters

// SERIALIZATION
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using RalsaTra;
using System.Resources;

namespace AcCOBie
{
    [Serializable]
    public class COBieContact
    {
        /// <summary>
        /// Being private, this constructor stops outside code from creating a contact without going
        /// through the email check.
        /// </summary>
        private COBieContact() { }      // Always need an email
        
        public COBieContact(string email)
        {
            // Null and "" are both rejected, but a whitespace-only email such as " " passes.
            if (string.IsNullOrEmpty(email))
            {
                throw new System.ArgumentException("Contact Email is Null or Empty!");
            }
            else
            {
                this.Email = email;
                // Presetting each field to empty means callers can read or concatenate any
                // property of a new contact without null checks.
                this.Company = string.Empty;
                this.Phone = string.Empty;
                this.Department = string.Empty;
                this.OrganizationCode = string.Empty;
                this.GivenName = string.Empty;
                this.FamilyName = string.Empty;
                this.Street = string.Empty;
                this.PostalBox = string.Empty;
                this.Town = string.Empty;
                this.StateRegion = string.Empty;
                this.PostalCode = string.Empty;
                this.Country = string.Empty;
                this.Category = "C19 : Other";
            }
        }
        
        public string Category { get; set; }
        public string Company { get; set; }
        public string Country { get; set; }
        public string Department { get; set; }
        /// <summary>
        /// The non-empty rule holds only at construction, because this setter applies no check.
        /// </summary>
        public string Email   { get; set; }
        public string FamilyName { get; set; }
        public string GivenName { get; set; }
        public string OrganizationCode { get; set; }
        public string Phone { get; set; }
        public string PostalBox { get; set; }
        public string PostalCode { get; set; }
        public string StateRegion { get; set; }
        public string Street { get; set; }
        public string Town { get; set; }
    }
}
