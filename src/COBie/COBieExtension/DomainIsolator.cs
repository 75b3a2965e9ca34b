/*
 * Creates a separate AppDomain, builds an instance of T inside it and keeps the cross-domain proxy
 * that CreateInstanceAndUnwrap returns for a MarshalByRefObject. Assemblies that the object loads
 * are therefore loaded into the isolated domain and released when it is unloaded. The constructor
 * sets up the domain, logs its loaded assemblies before and after creating the instance, and
 * stores the proxy for Value. Disposing unloads the domain, which ends the remote object, so Value
 * is only usable before Dispose.
 */
using System;
using System.IO;
using Logger;

namespace DORRENO.Revit.COBie.COBieExtension
{
    public sealed class DomainIsolator<T>
        : IDisposable
        where T : MarshalByRefObject
    {
        private AppDomain _domain;
        private T _value;
        private const string modCode="DI";
        public DomainIsolator()
        {
            SharedData.Log.AddLine("Constructing Domain Isolator", modCode, true);
            AppDomainSetup domainSetup
                        = new AppDomainSetup();

            // The new domain resolves assemblies from the folder of the assembly that defines
            // DomainExporter.
            domainSetup.ApplicationBase
                = Path.GetDirectoryName(
                    typeof(DomainExporter).Assembly.Location);
            SharedData.Log.AddLine("Application Base: " + domainSetup.ApplicationBase, modCode, true);
            var evidence = new System.Security.Policy.Evidence();
            evidence.AddHostEvidence(new System.Security.Policy.Zone(System.Security.SecurityZone.MyComputer));
            SharedData.Log.AddLine("Creating Domain", modCode, true);
            this._domain
                = AppDomain.CreateDomain(
                    "Isolated:" + Guid.NewGuid(),
                    evidence,
                    domainSetup);
            SharedData.Log.AddLine("Constructed: "+ _domain.FriendlyName, modCode, true);
            Type type = typeof(T);
            try
            {
                SharedData.Log.AddLine("Isolator Domain:\r\n" + SharedData.GetDomainLoadedData(this._domain), modCode, true);

                SharedData.Log.AddLine("Create and Unwrap", modCode, true);
                this._value
                  = (T)this._domain.CreateInstanceAndUnwrap(
                      type.Assembly.FullName,
                      type.FullName);
                SharedData.Log.AddLine("Success", modCode, true);
                SharedData.Log.AddLine("Isolator Domain after Unwrap:\r\n" + SharedData.GetDomainLoadedData(this._domain), modCode, true);

            }
            catch (Exception e)
            {
                SharedData.Log.AddLine("Exception during create and unwrap:\n" + e.ToString(), modCode, true);
            }
        }

        public T Value
        {
            get
            {
                return this._value;
            }
        }

        public void Dispose()
        {
            if (this._domain != null)
            {
                SharedData.Log.AddLine("Disposing domain: "+ _domain.FriendlyName, modCode, true);
                AppDomain.Unload(this._domain);
                // Clearing the field makes a second Dispose do nothing.
                this._domain = null;
            }
        }
    }
}
