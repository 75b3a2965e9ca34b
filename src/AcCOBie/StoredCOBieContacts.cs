/*
 * Wraps a sorted, string-keyed collection of contacts as one serializable object, together with
 * constants that name and describe a parameter.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

using AcCOBie;
using DORRENO.Revit.Common.XSMgr;        // Custom Class including XS and Parameters

namespace AcCOBie
{
    [Serializable]
    public class StoredCOBieContacts
    {
        public const string kParamName = "AcCOBie_StoredCOBieContacts";
        public const string kParamGroup = "AcCOBie";
        public const bool kParamVisible = false;
        public const bool kParamInstanceBinding = true;

        /// <summary>
        /// Static, so every instance shares one value, and it is the int default 0 unless something
        /// assigns it.
        /// </summary>
        private static int mVersion;

        public SortedDictionary<string, COBieContact> DictContacts { get; set; }

        static StoredCOBieContacts()
        {
        }

        public StoredCOBieContacts()
        {
            // Creating the dictionary here means a new container starts empty rather than null,
            // and its keys stay ordered by the default string comparer.
            this.DictContacts = new SortedDictionary<string, COBieContact>();
        }
        
        public int GetVersion()
        {
            return mVersion;
        }
    }
}
