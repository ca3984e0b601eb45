/*
 * Probes a USB serial port for the motion device by sending a short move command and waiting for
 * its completion reply. UsbSerialDevice describes a candidate port, and SerialProbePort opens it
 * with fixed serial settings. MotionDeviceProbe.Identify leases the port, lets it settle and
 * writes the frame built by Command. It then feeds replies to a TriggerFrameParser that looks for
 * the Completion byte, checking the cancellation callback throughout.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;

namespace JallaRex
{
    sealed class UsbSerialDevice
    {
        internal readonly string PortName;
        internal readonly string Identity;
        internal bool InUse;

        internal UsbSerialDevice(string portName, string identity) {
            PortName = portName;
            Identity = identity;
        }

        /// <summary>
        /// Joins identity and port name, so the same identity on another port gives a different
        /// key.
        /// </summary>
        internal string Key => Identity + "|" + PortName;
    }

    sealed class SerialProbePort : IProbePort
    {
        readonly SerialPort port;

        internal SerialProbePort(string name) {
            // Opens at 9600 baud with 8 data bits, no parity and one stop bit, with no handshake
            // and DTR/RTS kept low.
            port = new SerialPort(name, 9600, Parity.None, 8, StopBits.One);
            port.Handshake = Handshake.None;
            port.DtrEnable = port.RtsEnable = false;
            // The 50 ms read timeout lets Identify's read loop poll; it catches the resulting
            // TimeoutException and keeps waiting until its own deadline.
            port.ReadTimeout = 50;
            port.WriteTimeout = 300;
            // If Open throws, the SerialPort is disposed before the exception is rethrown, so a
            // failed constructor leaves no open port behind.
            try { port.Open(); }
            catch { port.Dispose(); throw; }
        }
        public void DiscardInput() { port.DiscardInBuffer(); }
        public void Write(byte[] bytes) { port.Write(bytes, 0, bytes.Length); }
        public int Read(byte[] bytes) { return port.Read(bytes, 0, bytes.Length); }
        public void Dispose() { port.Dispose(); }
    }

    static class MotionDeviceProbe
    {
        internal static readonly decimal ActualDistanceMicrometers = 0.3125M;
        internal const int PulseCount = 2;

        internal static byte Completion(bool backwards) {
            return (byte)(backwards ? 0xF6 : 0xF5);
        }

        internal static byte[] Command(bool backwards = false) {
            // Frame layout: two start bytes, the command at index 2, and PulseCount as the low
            // byte of the 24-bit value at 7 to 9. A CRC16 over the first ten bytes follows, stored
            // low byte first at 10 and 11. 0x40 is sent forward and 0x41 backward, paired with
            // Completion's 0xF5 and 0xF6.
            byte[] frame = { 0xA5, 0x5A, 0, 0, 0, 0, 0, 0, 0, (byte)PulseCount, 0, 0 };
            frame[2] = backwards ? (byte)0x41 : (byte)0x40;
            int crc = ProtocolChecksum.Crc16(frame, 10);
            frame[10] = (byte)crc;
            frame[11] = (byte)(crc >> 8);
            return frame;
        }

        internal static bool Identify(IDevicePlatform platform, UsbSerialDevice device, Func<bool> cancelled, int timeout, int settle, bool backwards = false) {
            bool attempted;
            return Identify(platform, device, cancelled, timeout, settle, out attempted, backwards);
        }

        internal static bool Identify(IDevicePlatform platform, UsbSerialDevice device, Func<bool> cancelled, int timeout, int settle, out bool commandAttempted, bool backwards = false) {
            bool receivedBytes;
            return Identify(platform, device, cancelled, timeout, settle, out commandAttempted, out receivedBytes, backwards);
        }

        internal static bool Identify(IDevicePlatform platform, UsbSerialDevice device, Func<bool> cancelled, int timeout, int settle, out bool commandAttempted, out bool receivedBytes, bool backwards = false, Action<byte[], int> observeReply = null) {
            commandAttempted = false;
            receivedBytes = false;
            if (cancelled()) {
                return false;
            }
            using (ResourceLease port = ResourceLease.TryPort(device.PortName)) {
                // No lease means the port is not probed; false is returned without opening it.
                if (port == null) {
                    return false;
                }
                using (IProbePort open = platform.Open(device.PortName)) {
                    Stopwatch settleWatch = Stopwatch.StartNew();
                    // Waits settle milliseconds after opening, checking cancellation every 10 ms.
                    while (settleWatch.ElapsedMilliseconds < settle) {
                        if (cancelled()) {
                            return false;
                        }
                        System.Threading.Thread.Sleep(10);
                    }
                    // Input received before the command is discarded so it cannot be mistaken for
                    // a reply.
                    open.DiscardInput();
                    if (cancelled()) {
                        return false;
                    }
                    // Set before Write so a caller knows the device may have received a move even
                    // if the write then throws; exceptions from opening or writing are not caught
                    // here.
                    commandAttempted = true;
                    open.Write(Command(backwards));
                    TriggerFrameParser parser = new TriggerFrameParser(Completion(backwards));
                    byte[] buffer = new byte[256];
                    Stopwatch watch = Stopwatch.StartNew();
                    while (!cancelled() && watch.ElapsedMilliseconds < timeout) {
                        try {
                            int count = open.Read(buffer);
                            if (count > 0) {
                                // receivedBytes reports any reply at all, even one without a
                                // completion frame.
                                receivedBytes = true;
                                if (observeReply != null) {
                                    observeReply(buffer, count);
                                }
                                if (parser.Feed(buffer, 0, count) > 0) {
                                    // Success needs the parser to report a completion frame and no
                                    // cancellation at that moment.
                                    return !cancelled();
                                }
                            }
                        }
                        catch (TimeoutException) {}
                        System.Threading.Thread.Sleep(1);
                    }
                    // Timeout and cancellation both end in false.
                    return false;
                }
            }
        }
    }
}
