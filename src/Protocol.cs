using System;

namespace JallaRex
{
    /// <summary>
    /// The checksum the controller checks on every 12-byte frame: CRC-16/MODBUS, stored low byte
    /// first after the data it covers.
    /// </summary>
    internal static class ProtocolChecksum
    {
        internal static int Crc16(byte[] data, int count) {
            int crc = 0xFFFF;
            for(int index = 0; index < count; index++) {
                crc ^= data[index];
                for(int bit = 0; bit < 8; bit++) {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }
            return crc;
        }
    }

    /// <summary>
    /// Counts the controller replies 5A A5 code in a byte stream. A reply split across two reads
    /// is completed by the second Feed.
    /// </summary>
    internal sealed class TriggerFrameParser
    {
        readonly byte code;
        // How many bytes of the reply have been matched so far: 0, 1 (5A) or 2 (5A A5).
        int matched;

        internal TriggerFrameParser(byte code) {
            this.code = code;
        }

        internal int Feed(byte[] buffer, int offset, int count) {
            int replies = 0;
            for(int index = offset; index < offset + count; index++) {
                byte value = buffer[index];
                if(matched == 2 && value == code) {
                    replies++;
                    matched = 0;
                }
                else if(matched == 1 && value == 0xA5) {
                    matched = 2;
                }
                else {
                    // A 5A that breaks a partial reply may start the next one.
                    matched = value == 0x5A ? 1 : 0;
                }
            }
            return replies;
        }

        internal void Reset() {
            matched = 0;
        }
    }

    /// <summary>
    /// The loop gap runs from one run's start to the next run's start.
    /// </summary>
    internal sealed class CycleSchedule
    {
        internal double NextStartSeconds { get; private set; }
        internal double IntervalSeconds { get; private set; }

        internal void Start(double startSeconds, double gapSeconds) {
            IntervalSeconds = gapSeconds;
            NextStartSeconds = startSeconds + gapSeconds;
        }

        internal double Remaining(double nowSeconds) {
            return Math.Max(0.0, NextStartSeconds - nowSeconds);
        }
    }
}
