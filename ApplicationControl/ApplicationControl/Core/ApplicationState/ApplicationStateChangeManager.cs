/*
 * Keeps one shared TargetApplicationState and raises TargetApplicationStateUpdated when part of it
 * changes. Updates come from RemoteAppManager events, in JSON or object form, or from the public
 * setters. JSON is first turned into a state by ApplicationStateJsonParser, and that state is then
 * merged into the shared one group by group. Every change is made under one lock. Subscribers
 * receive a clone plus a flag set naming the changed groups, and the event is raised only after
 * the lock is released, so a handler can call back into this manager without blocking.
 */
using System;
using System.Linq;
using System.Reflection;
using ApplicationControl.Core.Remote;
using DesktopDictation.EmrApplicationMonitoring;
using FDScriptingContract.ApplicationState;
using log4net;

namespace ApplicationControl.Core.ApplicationState
{
    public class ApplicationStateChangeManager
    {
        /// <summary>
        /// May be null; the constructor then subscribes to nothing, and updates arrive only through
        /// the public setters.
        /// </summary>
        private readonly RemoteAppManager _remoteApps;

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Guards every read and write of _applicationState; no event is raised while it is held.
        /// </summary>
        private readonly object _lock = new object();

        public delegate void TargetApplicationStateUpdatedHandler(TargetApplicationState applicationState, ApplicationStateComponents componentsChanged);
        /// <summary>
        /// Handlers receive a clone rather than the shared instance, so changing it does not alter
        /// this manager's state.
        /// </summary>
        public virtual event TargetApplicationStateUpdatedHandler TargetApplicationStateUpdated;

        /// <summary>
        /// Replaced as a whole only by Reset; the merge and setter methods change it in place.
        /// </summary>
        private TargetApplicationState _applicationState = new TargetApplicationState();

        public ApplicationStateChangeManager(RemoteAppManager remoteApps)
        {
            _remoteApps = remoteApps;
            if (_remoteApps != null)
            {
                _remoteApps.TargetApplicationStateUpdated += RemoteApps_TargetApplicationStateUpdated;
                _remoteApps.TargetApplicationStateUpdated2 += RemoteApps_TargetApplicationStateUpdated2;
            }
        }

        /// <summary>
        /// The clone is taken under the lock, so a caller never holds the live instance while
        /// another thread updates it.
        /// </summary>
        public TargetApplicationState GetCurrentState()
        {
            lock(_lock)
            {
                return _applicationState.Clone();
            }
        }

        /// <summary>
        /// Notifies only if at least one group actually changed; a null newState changes nothing
        /// and returns without raising the event.
        /// </summary>
        public void SetApplicationState(TargetApplicationState newState)
        {
            TargetApplicationState clonedState;
            ApplicationStateComponents componentsChanged;
            lock (_lock)
            {
                componentsChanged = UpdateTargetStateComponents(_applicationState, newState);
                _log.Info($"componentsChanged: {componentsChanged}");
                if (componentsChanged == ApplicationStateComponents.None)
                {
                    return;
                }
                clonedState = _applicationState.Clone();
            }

            NotifyAppStateChanged(clonedState, componentsChanged);
        }

        /// <summary>
        /// Parsing runs before the merge, so a parse exception reaches the caller and leaves the
        /// current state untouched.
        /// </summary>
        public void SetApplicationStateJson(string appStateStringJson)
        {
            _log.Info(appStateStringJson);
            TargetApplicationState clonedState;
            ApplicationStateComponents componentsChanged;
            lock (_lock)
            {
                TargetApplicationState appState = new ApplicationStateJsonParser().Parse(appStateStringJson);
                componentsChanged = UpdateTargetStateComponents(_applicationState, appState);
                _log.Info($"componentsChanged: {componentsChanged}");
                if (componentsChanged == ApplicationStateComponents.None)
                {
                    return;
                }
                clonedState = _applicationState.Clone();
            }

            NotifyAppStateChanged(clonedState, componentsChanged);
        }

        /// <summary>
        /// Always notifies with ApplicationStateComponents.All, even when the state was already
        /// empty.
        /// </summary>
        public void Reset()
        {
            _log.Info("");
            TargetApplicationState clonedState;
            lock (_lock)
            {
                _applicationState = new TargetApplicationState();
                clonedState = _applicationState.Clone();
            }

            NotifyAppStateChanged(clonedState, ApplicationStateComponents.All);
        }

        /// <summary>
        /// Exceptions from parsing, merging or subscribers are logged here and do not propagate
        /// back to RemoteAppManager.
        /// </summary>
        private void RemoteApps_TargetApplicationStateUpdated(string json)
        {
            try
            {
                SetApplicationStateJson(json);
            }
            catch (Exception e)
            {
                _log.Error("Couldn't parse ApplicationStateJson '" + json + "'", e);
            }
        }

        private void RemoteApps_TargetApplicationStateUpdated2(FDScriptingContract.ApplicationState.TargetApplicationState newState)
        {
            try
            {
                SetApplicationState(newState);
            }
            catch (Exception e)
            {
                _log.Error("failed to set state", e);
            }
        }

        /// <summary>
        /// Copies each group from updated into master when updated has meaningful data for it that
        /// differs from master, and ORs in the matching flag. A group without meaningful data is
        /// left as it is, so an update can never clear a group. For example, an update carrying
        /// only a different Patient returns PatientState and keeps the existing User. Objects are
        /// assigned by reference from updated. Callers hold _lock because this method changes the
        /// shared state.
        /// </summary>
        private ApplicationStateComponents UpdateTargetStateComponents(TargetApplicationState master, TargetApplicationState updated)
        {
            if (updated == null) { return ApplicationStateComponents.None; }

            ApplicationStateComponents componentsChanged = ApplicationStateComponents.None;

            if (Patient.ContainsMeaningfulData(updated.Patient) && !updated.Patient.Equals(master.Patient))
            {
                componentsChanged |= ApplicationStateComponents.PatientState;
                master.Patient = updated.Patient;
            }

            if (User.ContainsMeaningfulData(updated.User) && !updated.User.Equals(master.User))
            {
                componentsChanged |= ApplicationStateComponents.UserState;
                master.User = updated.User;
            }

            if (Physician.ContainsMeaningfulData(updated.Physician) && !updated.Physician.Equals(master.Physician))
            {
                componentsChanged |= ApplicationStateComponents.PhysicianState;
                master.Physician = updated.Physician;
            }

            if (TargetApplication.ContainsMeaningfulData(updated.TargetApplication) && !updated.TargetApplication.Equals(master.TargetApplication))
            {
                componentsChanged |= ApplicationStateComponents.TargetApplication;
                master.TargetApplication = updated.TargetApplication;
            }

            if (DocumentSections.ContainsMeaningfulData(updated.Document) && !updated.Document.Equals(master.Document))
            {
                componentsChanged |= ApplicationStateComponents.Document;
                master.Document = updated.Document;
            }

            // A null or empty schema is ignored and does not clear the stored one.
            if (updated.AppSchema != master.AppSchema && !string.IsNullOrEmpty(updated.AppSchema))
            {
                componentsChanged |= ApplicationStateComponents.AppStructure;
                master.AppSchema = updated.AppSchema;
            }

            // The whole dictionary is replaced, not merged key by key.
            if (TargetApplicationState.DoAdditionalPropertiesContainsMeaningfulData(updated.AdditionalProperties) && !TargetApplicationState.AreAdditionalPropertiesEqual(updated.AdditionalProperties, master.AdditionalProperties))
            {
                componentsChanged |= ApplicationStateComponents.AdditionalProperties;
                master.AdditionalProperties = updated.AdditionalProperties;
            }
            return componentsChanged;
        }

        private void NotifyAppStateChanged(TargetApplicationState clonedState, ApplicationStateComponents componentsChanged)
        {
            TargetApplicationStateUpdated?.Invoke(clonedState, componentsChanged);
        }

        /// <summary>
        /// Unlike SetApplicationState, this always notifies UserState without checking for a
        /// change. A null user resets User to an empty one; otherwise only the ID is kept.
        /// </summary>
        public void SetUser(EmrUser user)
        {
            _log.Info("");
            TargetApplicationState clonedState;
            lock (_lock)
            {
                if (user == null)
                {
                    _applicationState.User = new User();
                }
                else
                {
                    _applicationState.User = new User { ID = user.Id };
                }
                clonedState = _applicationState.Clone();
            }
            NotifyAppStateChanged(clonedState, ApplicationStateComponents.UserState);
        }

        /// <summary>
        /// Changes only Encounter on the existing Patient, keeping MRN and names; a null visit sets
        /// it to an empty string.
        /// </summary>
        public void SetVisit(EmrVisit visit)
        {
            _log.Info("");
            TargetApplicationState clonedState;
            lock (_lock)
            {
                if (visit == null)
                {
                    _applicationState.Patient.Encounter = string.Empty;
                }
                else
                {
                    _applicationState.Patient.Encounter = visit.Id;
                }
                clonedState = _applicationState.Clone(); 
            }
            NotifyAppStateChanged(clonedState, ApplicationStateComponents.PatientState);
        }

        /// <summary>
        /// Replaces the whole Patient, so fields not copied here, such as Encounter, DOB and
        /// Gender, return to what a new Patient holds.
        /// </summary>
        public void SetPatient(EmrPatient patient)
        {
            TargetApplicationState clonedState;
            lock (_lock)
            {
                if (patient == null)
                {
                    _applicationState.Patient = new Patient();
                }
                else
                {
                    _applicationState.Patient = new Patient { MRN = patient.MRN, FirstName = patient.FirstName, LastName = patient.LastName };
                }
                clonedState = _applicationState.Clone(); 
            }
            NotifyAppStateChanged(clonedState, ApplicationStateComponents.PatientState);
        }
    }
}
