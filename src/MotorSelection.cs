using System;
using System.IO;
using System.Xml.Linq;

namespace JallaRex
{
    /// <summary>
    /// The device type: the rail, or a Micromate on a focus knob with its pitch in mm per turn.
    /// The rail keeps the last pitch so switching back to the Micromate offers it again.
    /// </summary>
    internal sealed class MotorSelection
    {
        internal readonly bool Micromate;
        internal readonly decimal Pitch;

        internal MotorSelection(bool micromate, decimal pitch) {
            Micromate = micromate;
            Pitch = pitch;
        }

        /// <summary>
        /// Zero for the rail, which Settings.KnobPitch reads as the fixed 6400 pulses/mm drive.
        /// </summary>
        internal decimal ActivePitch => Micromate ? Pitch : 0m;

        /// <summary>
        /// Reads the micromate and pitch attributes that SaveMotor writes.
        /// </summary>
        internal static MotorSelection Read(XElement element) {
            bool micromate;
            decimal pitch;
            try {
                micromate = (bool)element.Attribute("micromate");
                pitch = (decimal)element.Attribute("pitch");
            }
            catch(Exception ex) when (ex is FormatException || ex is ArgumentNullException || ex is OverflowException) {
                throw new InvalidDataException("format");
            }
            if(!Settings.ValidPitch(pitch) || decimal.Round(pitch, 6) != pitch) {
                throw new InvalidDataException("format");
            }
            return new MotorSelection(micromate, pitch);
        }
    }
}
