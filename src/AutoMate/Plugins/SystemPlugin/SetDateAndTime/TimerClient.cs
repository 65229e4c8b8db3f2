using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace AutoMate.Plugins.SystemPlugin.SetDateAndTime
{
    /// <summary>Sets the system clock, to a given time or to a time server's answer (SNTP).</summary>
    public static class TimerClient
    {
        private const ulong TicksPerSecond = TimeSpan.TicksPerSecond;

        [StructLayout(LayoutKind.Sequential)]
        private struct SystemTime
        {
            public ushort Year, Month, DayOfWeek, Day, Hour, Minute, Second, Milliseconds;
        }

        // "kernel32", not "kernel32.dll": Mono's own config maps kernel32.dll to the runtime itself.
        [DllImport("kernel32", EntryPoint = "SetSystemTime", SetLastError = true)]
        private static extern bool SetSystemTimeNative(ref SystemTime time);

        /// <summary>Sets the clock from the server's standard NTP port.</summary>
        public static void TimeserverSet(string server)
        {
            SetTimeServer(server, 123);
        }

        /// <summary>Asks the server for the time with one SNTP request over UDP and sets the clock to its answer.</summary>
        public static void SetTimeServer(string server, int port)
        {
            var request = new byte[48];
            request[0] = 0x1B; // no leap warning, version 3, client mode
            byte[] answer;
            using (var udp = new UdpClient())
            {
                udp.Client.ReceiveTimeout = 5000;
                udp.Connect(server, port);
                udp.Send(request, request.Length);
                var from = new IPEndPoint(IPAddress.Any, 0);
                answer = udp.Receive(ref from);
            }
            // Stratum 0 is a refusal ("kiss of death") and carries no time.
            if (answer.Length < 48 || answer[1] == 0)
                throw new InvalidDataException("The time server " + server + " gave no time.");
            // The server's transmit time: seconds and a 32-bit fraction since 1900-01-01 UTC, big-endian.
            ulong seconds = ReadUInt32(answer, 40), fraction = ReadUInt32(answer, 44);
            SetSystemTime(new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                .AddTicks((long)(seconds * TicksPerSecond + (fraction * TicksPerSecond >> 32))));
        }

        /// <summary>Sets the clock; a time not marked UTC is taken as local time.</summary>
        public static void SetSystemTime(DateTime time)
        {
            var utc = time.ToUniversalTime();
            var systemTime = new SystemTime
            {
                Year = (ushort)utc.Year, Month = (ushort)utc.Month, DayOfWeek = (ushort)utc.DayOfWeek, Day = (ushort)utc.Day,
                Hour = (ushort)utc.Hour, Minute = (ushort)utc.Minute, Second = (ushort)utc.Second, Milliseconds = (ushort)utc.Millisecond
            };
            if (!SetSystemTimeNative(ref systemTime))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        private static ulong ReadUInt32(byte[] data, int offset)
        {
            return (ulong)data[offset] << 24 | (ulong)data[offset + 1] << 16 | (ulong)data[offset + 2] << 8 | data[offset + 3];
        }
    }
}
