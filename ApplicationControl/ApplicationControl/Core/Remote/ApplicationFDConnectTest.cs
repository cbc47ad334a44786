/*
 * Remote-service application type whose only additions are the "FDConnectTest" type string and
 * passing the given communication channel through to the base constructor.
 */
using System;
using Configuration.Core;
using WelreVan.VCC.Channels;

namespace ApplicationControl.Core.Remote
{
    public class ApplicationFDConnectTest : ApplicationRemoteService
    {
        public ApplicationFDConnectTest(uint procId, IntPtr winHandle, IEnvironmentExt environment, ICommunicationChannel channel)
            : base(procId, winHandle, environment, channel)
        { }

        protected override string GetRemoteType() { return "FDConnectTest"; }
    }
}
