/*
 * Enums for server, application and camera state, plus a struct that holds one received message.
 */
namespace Elrevan
{
    #region "ENUM"
    /// <summary>
    /// Off through WaitForReOpen take the values 0 to 4. Error is set to 6, so the value 5 has no
    /// name.
    /// </summary>
    public enum ServerMode
    {
        Off,
        Start,
        Waiting,
        Closing,
        WaitForReOpen,
        Error = 6
    }

    public enum MainMode
    {
        Default,
        Online,
        Simulation_Auto,
        Simulation_Man,
        Stand_Alone,
    }
    public enum CameraMode
    {
        None,
        Online,
        offline,
    }

    public enum RespondMessage
    {
        DeviceReady,
        Pass,
        Fail,
        QCR_Error,
        Error,
        DeviceOff,
    }
    public enum CameraConnectionMode
    {
        NotConnected,
        Connected,
        ConnectionFailed,
        TelNetFailed,
        TelNetConnected
    }

    #endregion

    #region "STRUCT"
    /// <summary>
    /// Fields keep their default values (null or 0) until they are assigned.
    /// </summary>
    public struct RecivedMessage
    {
        public string FullString;
        public int SenderPortNum;
        public string SenderIpAdd;
        public string SenderName;
        public int SenderIndex;
        public int TaskId;
        public string Message;

    }
    #endregion
}
