/*
 * Reads and writes the fields of the device event body with BitConverter, so they are in the
 * machine's byte order. The event type is a 16-bit value at offset 0 and the alarm port a 32-bit
 * value at offset 2. Build leaves bytes 6 and 7 zero.
 */
using System;

namespace TalkButton
{
    /// <summary>
    /// The 8-byte body of a CMD_DEVICE_EVENT: event type (0) and alarm port, or IV rule (2).
    /// </summary>
    public static class VNPDeviceEvent
    {
        public static int GetSize()
        {
            return 8;
        }

        public static ushort GetEventType(byte[] abytDeviceEvent)
        {
            return BitConverter.ToUInt16(abytDeviceEvent, 0);
        }

        public static int GetAlarmPort(byte[] abytDeviceEvent)
        {
            return BitConverter.ToInt32(abytDeviceEvent, 2);
        }

        public static byte[] Build(ushort eventType, int alarmPort)
        {
            byte[] abytDeviceEvent = new byte[GetSize()];
            BitConverter.GetBytes(eventType).CopyTo(abytDeviceEvent, 0);
            BitConverter.GetBytes(alarmPort).CopyTo(abytDeviceEvent, 2);
            return abytDeviceEvent;
        }
    }
}
