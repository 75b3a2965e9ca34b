/*
 * Round-trips one text field through XSManager on a new project document: an unwritten field reads
 * as empty, a written value reads back, and a write to an undeclared field is refused.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DORRENO.Revit.Common.XSMgr;
using Xunit;

namespace DORRENO.Revit.COBie.COBieExtension.Tests
{
    public class StorageTests
    {
        [Fact]
        public void FieldWrittenToProjectStorageReadsBack()
        {
            UIDocument uidoc = new UIDocument(new Document("C:\\Projects\\Storage.rvt"));
            // A fresh GUID per run keeps this schema apart from any other, and the dictionary
            // declares Settings as the only field.
            XSManager xs = new XSManager(uidoc, Guid.NewGuid().ToString(), "", "StorageTest", "Test schema",
                new Dictionary<string, string> { { "Settings", "Stored settings" } });

            Assert.False(xs.StartupError);
            Assert.Equal(string.Empty, xs.getFieldData("Settings"));
            Assert.True(xs.setFieldData("Settings", "<Settings />", "Save Settings"));
            Assert.Equal("<Settings />", xs.getFieldData("Settings"));
            Assert.False(xs.setFieldData("Unknown", "x", "Save Unknown"));
            // The failed write leaves no transaction open, so the next one goes through.
            Assert.True(xs.setFieldData("Settings", "<Settings Saved=\"2\" />", "Save Settings"));
        }
    }
}
