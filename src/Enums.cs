namespace TalkButton
{
    /// <summary>
    /// The command at byte 20 of every packet.
    /// </summary>
    public enum CommandID
    {
        CMD_LOGIN = 1,
        CMD_LOGOUT = 2,
        CMD_HEARTBEAT = 3,
        CMD_MEDIA_REQUEST = 4,
        CMD_MOTION_RESET = 5,
        CMD_DEVICE_EVENT = 6,
        CMD_PROPRIETARY_MSG = 7,
        CMD_TALK_DATA = 8
    }

    /// <summary>
    /// The mode of a media request, at byte 1 of its body.
    /// </summary>
    public enum MediaRequestMode
    {
        LIVE,
        PLAYBACK,
        TALK
    }

    /// <summary>
    /// The event type at the start of a device event body.
    /// </summary>
    public enum EventType
    {
        EVT_EMPTY = 0,
        EVT_DI_ON = 1,
        EVT_DI_OFF = 2,
        EVT_ZONE = 3,
        EVT_IV_OCCUR = 4
    }

    // No member of these is used yet.
    public enum IVRule
    {
    }

    public enum CodecType
    {
    }

    public enum UpgradeMessage
    {
    }

    public enum FirmwareType
    {
    }
}
