using System;
using System.Threading;
using ApplicationInterfaceLib.Core;
using DesktopDictation.RemoteClient;
using DesktopDictation.RemoteContract;
using FDScriptingContract.ApplicationState;
using RemoteClient;
using RemoteContract;
using SelsaLia.Tests.Leaf;
using WelreVan.VCC.Channels;
using WelreVan.VCC.Service;
using Xunit;

namespace SelsaLia.Tests.Engine
{
    /// <summary>
    /// Uses the same fixed loopback port as ChannelTests, so it runs in their collection, one test
    /// at a time.
    /// </summary>
    [Collection("loopback 13001")]
    public class RemoteClientTests
    {
        /// <summary>The remote helper's side of the application contract.</summary>
        class HelperApplicationControl : IApplicationControl
        {
            /// <summary>
            /// The user id is padded with spaces, and the client is expected to trim it.
            /// </summary>
            public RemoteAppData GetCurrentApp() => new RemoteAppData
            {
                ApplicationType = "ApplicationInterfaceLib.Core.IApplicationTextField",
                UserId = " jdoe ",
                Application = "USER",
                Account = "acct",
                AuthName = "Main",
            };
            public void SaveCorrectionApp() { }
            public void ClearCorrectionApp() { }
            public string GetServerVersion() => "11.2";
            /// <summary>
            /// Accepts any client version that starts with "11".
            /// </summary>
            public bool IsClientCompatible(string clientVersion) => clientVersion.StartsWith("11");
            public void ClientClose() { }
            public void SetScriptedApplicationHandlers(string scriptedAppHandlersJson) { }
            public void ProcessScriptResult(string fieldId, string resultDetailJson) { }
            public bool IsMonitoringEmr() => true;
            public EmrUserData GetEmrUser() => null;
            public EmrPatientData GetEmrPatient() => null;
            public void SetProcessNameToScanForWindowMessageSupport(string processName) { }
            public TargetApplicationState TargetApplicationState => null;
        }

        [Fact]
        public void ClientCallsHelperContractsAndReceivesItsEvents()
        {
            var helper = new ServiceChannel(new TCPServer(), 5000, 5000);
            helper.AddService(new HelperApplicationControl());
            var client = new RemoteApplicationControl(7, new ServiceChannel(new TCPClient(), 5000, 5000));
            var notified = new ManualResetEventSlim();
            ShowNotificationArgs notification = null;
            // The event is raised on another thread, so the handler signals and the test waits on
            // that signal.
            client.Events.ShowNotification += (s, e) => { notification = e; notified.Set(); };
            try
            {
                // The helper must be accepting while the client connects, so Connect retries the
                // client.
                ChannelTests.Connect(helper.OpenChannel, client.Open);

                Assert.Equal("11.2", client.ApplicationControl.GetServerVersion());
                Assert.True(client.ApplicationControl.IsClientCompatible("11.0"));
                var instance = client.GetInstance();
                Assert.NotNull(instance.Application);
                Assert.Equal("jdoe", instance.Sso.UserId);
                Assert.Equal(SSOApplication.USER, instance.Sso.Source);
                // Built as AuthName + Application + "SSO": "Main" + "USER" + "SSO".
                Assert.Equal("MainUSERSSO", instance.Sso.B2BAccount);

                // This event goes the other way, from helper to client, over the same connection.
                helper.CreateProxy<IEvents>().ShowNotification("Title", "Body", NotificationLevel.Error, false);
                Assert.True(notified.Wait(TimeSpan.FromSeconds(5)));
                Assert.Equal("Body", notification.Message);
                Assert.Equal(NotificationLevel.Error, notification.Level);
            }
            finally
            {
                // Both ends close in finally so the fixed port is free for the next test.
                client.Close();
                helper.CloseChannel();
            }
        }
    }
}
