namespace SelsaLia.Core.RecognizerMonitoring
{
    public delegate void RecordingStatusChangedHandler(RecordingStatusType status);

    /// <summary>
    /// The recording status shared by the recording indicator, the spinner and the dictation
    /// control. RecordingStateManager sets the status; the connector flags are set when the
    /// dictation target is a remote application. A connector error shows as Error whatever the
    /// status set, and RecordingStatusChanged is raised whenever the shown status changes.
    /// </summary>
    public class RecordingState
    {
        private readonly object _lock = new object();
        private RecordingStatusType _status = RecordingStatusType.NotRecording;
        private bool _connectorErrorOnServer;
        private bool _connectorErrorOnWorkstation;

        public event RecordingStatusChangedHandler RecordingStatusChanged;

        public RecordingStatusType RecordingStatus
        {
            get
            {
                lock (_lock)
                {
                    return _connectorErrorOnServer || _connectorErrorOnWorkstation ? RecordingStatusType.Error : _status;
                }
            }
            set
            {
                Change(() => _status = value);
            }
        }

        /// <summary>
        /// The remote dictation target runs without the server-side connector.
        /// </summary>
        public bool ConnectorErrorOnServer
        {
            get { return _connectorErrorOnServer; }
            set { Change(() => _connectorErrorOnServer = value); }
        }

        /// <summary>
        /// The workstation's connector driver for the remote session is not loaded.
        /// </summary>
        public bool ConnectorErrorOnWorkstation
        {
            get { return _connectorErrorOnWorkstation; }
            set { Change(() => _connectorErrorOnWorkstation = value); }
        }

        private void Change(System.Action change)
        {
            RecordingStatusType before;
            RecordingStatusType after;
            lock (_lock)
            {
                before = RecordingStatus;
                change();
                after = RecordingStatus;
            }

            if (before != after)
            {
                RecordingStatusChanged?.Invoke(after);
            }
        }
    }
}
