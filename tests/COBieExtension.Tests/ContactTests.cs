/*
 * Checks how project contacts move between forms. The tests cover XML round trips of the contact
 * list and of the per-user contact references, the three import modes, and loading both lists from
 * extensible storage when a project is opened. They also cover upgrading toolkit contacts, which
 * are stored as a length-prefixed BinaryFormatter payload in a base64 project parameter, and the
 * serialization binder's refusal of other types. Every test that opens a project goes through
 * OpenProject, which replaces the static SharedData.ParamMap and SharedData.myXS. Opening the same
 * Document twice therefore stands in for a later session reading what the first one stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DORRENO.Revit.COBie.COBieExtension.Contacts;
using Xunit;

namespace DORRENO.Revit.COBie.COBieExtension.Tests
{
    public class ContactTests
    {
        /// <summary>A stand-in project opened by user "jdoe", with its COBieXS as the shared one.</summary>
        private static COBieXS OpenProject(Document doc)
        {
            // The user name is set before the map and COBieXS are built. The new parameter map is
            // assigned before the COBieXS that is constructed next.
            doc.Application.Username = "jdoe";
            SharedData.ParamMap = new ParameterMap(doc);
            SharedData.myXS = new COBieXS(new UIDocument(doc));
            return SharedData.myXS;
        }

        /// <summary>
        /// The contacts differ only in email and company, so the import test can tell them apart,
        /// and match them, by those two values alone.
        /// </summary>
        private static Contact NewContact(string email, string company)
        {
            return new Contact("", email, company, "555-0100", null, "Jane", "Doe", classification: "C19 : Other");
        }

        [Fact]
        public void ContactsXmlLoadsBackWithSameFieldsIdsAndReference()
        {
            COBieXS xs = OpenProject(new Document("C:\\Projects\\ContactsRoundTrip.rvt"));
            ContactDialogVM vm = new ContactDialogVM();
            vm.Contacts.Add(NewContact("a@x.com", "A Co"));
            vm.Contacts.Add(NewContact("b@x.com", "B Co"));
            // Only the shared project's RefMgr gets this reference, and refs below starts empty.
            // The check after loading therefore expects the user's reference to travel inside the
            // contacts XML and to be restored into refs.
            xs.RefMgr.AllReferences.Add(new ContactReference("jdoe", "b@x.com"));

            ReferenceManager refs = new ReferenceManager(null, "jdoe");
            ContactDialogVM loaded = new ContactDialogVM(vm.GetXml().OuterXml, refs);

            Assert.Null(loaded.LoadError);
            // Loading keeps each contact's ID and order. All fields are compared pairwise as
            // "DataType=Value" strings in list order.
            Assert.Equal(vm.Contacts.Select(c => c.ID), loaded.Contacts.Select(c => c.ID));
            for (int i = 0; i < vm.Contacts.Count; i++)
                Assert.Equal(vm.Contacts[i].AllFields.Select(f => f.DataType + "=" + f.Value),
                    loaded.Contacts[i].AllFields.Select(f => f.DataType + "=" + f.Value));
            Assert.Equal("b@x.com", refs.GetReference("jdoe").ContactEmail);

            // A contact written without a creator loads without one, and clean.
            Contact noCreator = new ContactDialogVM("<ContactList><Contact><Email>c@x.com</Email></Contact></ContactList>", refs).Contacts.Single();
            Assert.Null(noCreator.Creator);
            Assert.False(noCreator.Dirty);
        }

        /// <summary>
        /// The expected lists follow from the data: the list holds an old contact with the shared
        /// email and company Old, plus a second contact, and the source holds a new version of the
        /// shared email plus a third contact. Replace keeps only the source's two contacts.
        /// AddIgnore keeps Old and appends only the unseen email. AddOverwrite updates the matching
        /// contact's fields in place and appends the third contact.
        /// </summary>
        [Theory]
        [InlineData(ContactDialogVM.ImportMode.Replace, "a@x.com:New,c@x.com:C Co", false)]
        [InlineData(ContactDialogVM.ImportMode.AddIgnore, "a@x.com:Old,b@x.com:B Co,c@x.com:C Co", true)]
        [InlineData(ContactDialogVM.ImportMode.AddOverwrite, "a@x.com:New,b@x.com:B Co,c@x.com:C Co", true)]
        public void ImportGivesTheContactsTheModeNames(ContactDialogVM.ImportMode mode, string expected, bool keepsId)
        {
            OpenProject(new Document("C:\\Projects\\ContactsImport.rvt"));
            ContactDialogVM source = new ContactDialogVM();
            source.Contacts.Add(NewContact("a@x.com", "New"));
            source.Contacts.Add(NewContact("c@x.com", "C Co"));
            ContactDialogVM vm = new ContactDialogVM();
            Contact a = NewContact("a@x.com", "Old");
            vm.Contacts.Add(a);
            vm.Contacts.Add(NewContact("b@x.com", "B Co"));

            // ImportContacts returns null when the import succeeds, and its result is asserted to
            // be null for every mode.
            Assert.Null(vm.ImportContacts(source.GetXml().OuterXml, mode));

            Assert.Equal(expected, string.Join(",", vm.Contacts.Select(c => c.EmailText + ":" + c.Company.Value)));
            // The original object's ID survives only when the existing contact itself is kept: in
            // AddIgnore it is left unchanged, and in AddOverwrite it is updated in place. Replace
            // drops it.
            Assert.Equal(keepsId, vm.Contacts.Any(c => c.ID == a.ID));
        }

        [Fact]
        public void ReferencesXmlRoundTripsAndFindsUser()
        {
            ReferenceManager mgr = new ReferenceManager(null, "jdoe");
            mgr.AllReferences.Add(new ContactReference("asmith", "a@x.com"));
            mgr.AllReferences.Add(new ContactReference("jdoe", "b@x.com"));

            ReferenceManager loaded = new ReferenceManager(mgr.GetXml().OuterXml, "jdoe");

            Assert.Null(loaded.LoadException);
            Assert.Equal(2, loaded.AllReferences.Count);
            Assert.Equal("b@x.com", loaded.GetReference(loaded.RevitUserName).ContactEmail);
            // GetReference gives null for a user name with no reference, not an exception.
            Assert.Null(loaded.GetReference("nobody"));
        }

        [Fact]
        public void ProjectLoadsStoredContactsAndDefaultCreator()
        {
            Document doc = new Document("C:\\Projects\\ContactsStored.rvt");
            COBieXS xs = OpenProject(doc);
            ContactDialogVM vm = new ContactDialogVM();
            vm.Contacts.Add(NewContact("a@x.com", "A Co"));
            vm.Contacts.Add(NewContact("b@x.com", "B Co"));
            ReferenceManager refs = new ReferenceManager(null, "jdoe");
            refs.AllReferences.Add(new ContactReference("jdoe", "b@x.com"));
            // Both lists go into the document's extensible storage under their field names, and
            // setFieldData reports success with true. OpenProject then reads them back through a
            // fresh COBieXS.
            Assert.True(xs.XSMgr.setFieldData(SharedData.XSContactsName, vm.GetXml().OuterXml, "Store"));
            Assert.True(xs.XSMgr.setFieldData(SharedData.XSContactIDsName, refs.GetXml().OuterXml, "Store"));

            COBieXS reopened = OpenProject(doc);

            Assert.Equal(new[] { "a@x.com", "b@x.com" }, reopened.ContactVM.Contacts.Select(c => c.EmailText));
            Assert.Equal("b@x.com", reopened.RefMgr.GetReference("jdoe").ContactEmail);
            // DefaultCreator is the email that the opening user's reference points to.
            Assert.Equal("b@x.com", reopened.ContactVM.DefaultCreator);
        }

        [Fact]
        public void ToolkitContactsAreUpgradedStoredAndCleared()
        {
            AcCOBie.StoredCOBieContacts stored = new AcCOBie.StoredCOBieContacts();
            AcCOBie.COBieContact tk = new AcCOBie.COBieContact("tk@x.com") { Company = "TK Co", Phone = "555-0199", GivenName = "Tom" };
            stored.DictContacts.Add(tk.Email, tk);
            byte[] data;
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, stored);
                // The toolkit layout is a four-byte length, written by BitConverter in the
                // machine's byte order, followed by the serialized StoredCOBieContacts. The whole
                // buffer is base64-encoded into a string parameter on the project information.
                data = BitConverter.GetBytes((int)ms.Length).Concat(ms.ToArray()).ToArray();
            }
            Document doc = new Document("C:\\Projects\\ContactsToolkit.rvt");
            Parameter p = doc.ProjectInformation.AddParameter(AcCOBie.StoredCOBieContacts.kParamName, StorageType.String, Convert.ToBase64String(data));

            COBieXS xs = OpenProject(doc);
            // The test expects the map to report the Toolkit system for a project that carries
            // this parameter.
            Assert.Equal(ParameterMap.ParameterSystems.Toolkit, SharedData.ParamMap.System);
            ContactDialogVM vm = xs.ContactVM;

            Contact up = vm.Contacts.Single(c => c.EmailText == "tk@x.com");
            // The upgraded contact keeps the toolkit's company, phone and first name, and gains a
            // fixed creator and the classification that the toolkit object never carried.
            Assert.Equal(new[] { "toolkit@upgrade", "TK Co", "555-0199", "Tom", "C19 : Other" },
                new[] { up.Creator.Value, up.Company.Value, up.Phone.Value, up.FirstName.Value, up.Classification.Value });
            Assert.Contains("tk@x.com", xs.XSMgr.getFieldData(SharedData.XSContactsName));
            // After the upgrade the contacts live in extensible storage, and the toolkit parameter
            // is left as an empty string rather than removed.
            Assert.Equal(string.Empty, p.AsString());
        }

        [Fact]
        public void BinderRefusesTypeOutsideItsList()
        {
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, new List<string> { "x" });
            ms.Position = 0;
            // The binder is attached only after serializing, so writing the List<string> succeeds.
            // Reading it back is refused. ThrowsAny also accepts subclasses of
            // SerializationException.
            bf.Binder = new RalsaTra.SimpleSerializationBinder();

            Assert.ThrowsAny<SerializationException>(() => bf.Deserialize(ms));
        }
    }
}
