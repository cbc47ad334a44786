using System.Collections.Generic;
using ApplicationControl.Core.ApplicationState;
using DesktopDictation.EmrApplicationMonitoring;
using FDScriptingContract.ApplicationState;
using Xunit;

namespace SelsaLia.Tests.Engine
{
    public class ApplicationStateChangeTests
    {
        [Fact]
        public void JsonStateReportsOnlyTheComponentsThatChanged()
        {
            var manager = new ApplicationStateChangeManager(null);
            var reports = new List<(TargetApplicationState state, ApplicationStateComponents changed)>();
            manager.TargetApplicationStateUpdated += (state, changed) => reports.Add((state, changed));

            // The first state reports both patient and user as new.
            manager.SetApplicationStateJson("{\"Patient\":{\"FirstName\":\"Ann\",\"MRN\":\"123\"},\"User\":{\"UserName\":\"drb\"}}");
            // Property names match in any case, so the camelCase patient counts as unchanged. A
            // missing User is not a change either, so only the schema is reported.
            manager.SetApplicationStateJson("{\"patient\":{\"firstName\":\"Ann\",\"mrn\":\"123\"},\"appSchema\":\"Radiology\"}");
            // An identical state raises no event.
            manager.SetApplicationStateJson("{\"patient\":{\"firstName\":\"Ann\",\"mrn\":\"123\"},\"appSchema\":\"Radiology\"}");

            Assert.Equal(2, reports.Count);
            Assert.Equal(ApplicationStateComponents.PatientState | ApplicationStateComponents.UserState, reports[0].changed);
            Assert.Equal("123", reports[0].state.Patient.MRN);
            Assert.Equal(ApplicationStateComponents.AppStructure, reports[1].changed);
            Assert.Equal("Radiology", manager.GetCurrentState().AppSchema);

            // SetPatient replaces only the patient. The user from the JSON stays, with UserName
            // read into User.ID.
            manager.SetPatient(new EmrPatient { FirstName = "Bob", MRN = "9" });
            Assert.Equal(ApplicationStateComponents.PatientState, reports[2].changed);
            Assert.Equal("drb", manager.GetCurrentState().User.ID);
        }
    }
}
