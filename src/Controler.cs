using System;

namespace JallaRex
{
    public class Controler
    {
        // Holds the current motion settings and the serial connection together so
        // all controller commands are built from one coherent snapshot.
        readonly Settings cfg;
        readonly Connect conn;

        // Creates a controller that uses the current settings and serial connection.
        public Controler(Settings settings, Connect connection) {
            cfg = settings;
            conn = connection;
        }

        // Summarizes settings that change the physical move; unrelated GUI
        // settings do not force a cancel of an already-started move.
        internal string ConfigurationSignature => cfg.step_unit + ":" + cfg.GetStepPulses() + ":" + cfg.beep + ":" + cfg.back;

        // Sends a 12-byte device frame: start bytes, command byte,
        // shutter settings and a 24-bit value, followed by a checksum.
        int Send(byte command, byte a, byte b, byte c, int value) {
            // A closed connection, or a value that does not fit 24 bits, returns -1 without
            // writing.
            if(!conn.isConnected() || value < 0 || value > 0xFFFFFF) {
                return -1;
            }
            byte[] buf = new byte[12];
            buf[0] = 0xA5; buf[1] = 0x5A;
            // buf[6] stays zero. The value is big-endian in bytes 7 to 9, e.g. 0x012345 gives 01
            // 23 45.
            buf[2] = command; buf[3] = a; buf[4] = b; buf[5] = c; buf[7] = (byte)(value >> 16); buf[8] = (byte)(value >> 8); buf[9] = (byte)value;
            int crc = ProtocolChecksum.Crc16(buf, 10);
            // The checksum covers bytes 0 to 9 and is stored low byte first.
            buf[10] = (byte)crc;
            buf[11] = (byte)(crc >> 8);
            return conn.write(buf);
        }

        /// <summary>
        /// Capture also requires whole-number waiting time and interval of at least 1, because each
        /// is sent as a single byte.
        /// </summary>
        bool Valid(bool capture) {
            string message;
            return cfg.Validate(capture, out message)
                && (!capture || (cfg.shutter_waiting_time >= 1 && cfg.shutter_waiting_time == Math.Truncate(cfg.shutter_waiting_time)
                    && cfg.shutter_interval >= 1 && cfg.shutter_interval == Math.Truncate(cfg.shutter_interval)));
        }

        public int set_config() {
            if(!Valid(false)) {
                return -1;
            }
            return Send((byte)(0x80 | (cfg.beep ? 0x02 : 0) | (cfg.back ? 0x08 : 0)), (byte)(cfg.step_unit == 0 ? 0xFF : 0), 0, 0, cfg.GetStepPulses());
        }

        int Move(bool backwards, double length, bool noShutters) {
            if(!Valid(!noShutters)) {
                return -1;
            }
            int pulses;
            try {
                // An out-of-range length is reported as -1 instead of throwing to the caller.
                pulses = cfg.getPulses(length);
            }
            catch(ArgumentOutOfRangeException) {
                return -1;
            }
            // With noShutters, all three shutter bytes are zero.
            return Send((byte)(backwards ? 0x41 : 0x40), noShutters ? (byte)0 : (byte)cfg.shutter_waiting_time, noShutters ? (byte)0 : (byte)cfg.shutters_per_step, noShutters ? (byte)0 : (byte)cfg.shutter_interval, pulses);
        }

        public int go(double length, bool noShutters) {
            return Move(false, length, noShutters);
        }

        // One exact forward/backward pulse used by reversible calibration.
        internal int MovePulses(bool backwards, int pulses) {
            if(!Valid(false) || pulses <= 0) {
                return -1;
            }
            // Pulse count must be positive; the firmware receives it unchanged, with no unit
            // conversion.
            return Send((byte)(backwards ? 0x41 : 0x40), 0, 0, 0, pulses);
        }

        public int back(double length, bool noShutters) {
            return Move(true, length, noShutters);
        }

        // Manual jog uses the firmware's unlimited move mode.
        public int StartJog(bool backwards) {
            // No settings validation here; 0xFFFFFF is the largest 24-bit value Send accepts.
            return Send((byte)(backwards ? 0x41 : 0x40), 0, 0, 0, 0xFFFFFF);
        }

        // Sequential runs use the device controller's native repeat count.
        public int run() {
            // Refused when the last move's pulse count differs from the current step pulse count.
            if(!Valid(true) || cfg.LastMovePulses != cfg.GetStepPulses()) {
                return -1;
            }
            return Send((byte)(0x10 | (cfg.beep ? 0x02 : 0) | (cfg.back ? 0x08 : 0)), (byte)cfg.shutter_waiting_time, (byte)cfg.shutters_per_step, (byte)cfg.shutter_interval, cfg.steps);
        }

        // Stops movement and shutter actions.
        public int stop() {
            return Send(0x20, 0, 0, 0, 0);
        }

        // Releases the shutter when needed.
        public int shutter() {
            return Send(0x04, 0, 0, 0, 0);
        }
    }
}
