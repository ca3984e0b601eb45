/*
 * Computes a recommended step size from optical inputs and stores those inputs between runs.
 * Calculate reads CalculatorInputs, whose index fields pick entries from the StepCalculator
 * tables, and returns depth of field, effective aperture and step, truncating at each stage rather
 * than rounding. TryGetStepSetting and ActualStepMicrometers map that step onto a Settings unit
 * and length and report the length really moved after pulse rounding. CalculatorStore saves the
 * inputs as one XML element with attributes and validates them on both read and write.
 */
using System;
using System.Globalization;
using System.Xml;

namespace JallaRex
{
    /// <summary>
    /// The index fields pick table entries, and DirectMagnification chooses the magnification table
    /// over the sensor-to-target ratio.
    /// </summary>
    internal sealed class CalculatorInputs
    {
        public decimal SensorWidth = 22.3m;
        public decimal TargetWidth = 4m;
        public decimal NumericalAperture = 0.10m;
        public decimal ObjectiveMagnification = 4m;
        public int FormatIndex;
        public int MagnificationIndex;
        public int ApertureIndex;
        public int OverlapIndex;
        public int MicroOverlapIndex;
        public bool DirectMagnification;
        /// <summary>
        /// The member-wise copy is independent because every field is a value type.
        /// </summary>
        public CalculatorInputs Clone() { return (CalculatorInputs)MemberwiseClone(); }
        /// <summary>
        /// Throws "calculator-selection" for an index out of range and "calculator-input" for a
        /// width, aperture or magnification outside its limits.
        /// </summary>
        public void Validate()
        {
            StepCalculator.CheckIndex(FormatIndex, StepCalculator.CirclesOfConfusion.Length);
            StepCalculator.CheckIndex(MagnificationIndex, StepCalculator.Magnifications.Length);
            StepCalculator.CheckIndex(ApertureIndex, StepCalculator.Apertures.Length);
            StepCalculator.CheckIndex(OverlapIndex, StepCalculator.Overlaps.Length);
            StepCalculator.CheckIndex(MicroOverlapIndex, StepCalculator.Overlaps.Length);
            if (SensorWidth < 0.1m || SensorWidth > 100m || TargetWidth < 0.1m || TargetWidth > 100m
                || NumericalAperture < 0.01m || NumericalAperture > 1.49m
                || ObjectiveMagnification < 0.01m || ObjectiveMagnification > 1000m)
                throw new ArgumentOutOfRangeException("calculator-input");
        }
    }

    internal sealed class CalculatorResult
    {
        public decimal Magnification;
        public decimal DepthOfFieldMicrometers;
        public decimal EffectiveAperture;
        public decimal StepMicrometers;
    }

    internal static class StepCalculator
    {
        /// <summary>
        /// Indexed by FormatIndex in Calculate.
        /// </summary>
        internal static readonly decimal[] CirclesOfConfusion = { 0.018m, 0.015m, 0.029m, 0.033m };
        internal static readonly decimal[] SensorWidths = { 23.5m, 17.3m, 36m, 44m };
        internal static readonly decimal[] Magnifications =
        {
            0.1m,0.5m,1m,1.5m,2m,2.5m,3m,3.5m,4m,4.5m,5m,
            5.5m,6m,6.5m,7m,7.5m,8m,8.5m,9m,9.5m,10m
        };
        internal static readonly decimal[] Apertures =
        {
            2.8m,1.2m,1.4m,1.7m,2m,2.4m,3.3m,4m,4.8m,5.6m,6.7m,8m,
            9.5m,11m,13m,16m,19m,22m
        };
        /// <summary>
        /// Shared by OverlapIndex and MicroOverlapIndex; the chosen fraction is taken off the depth
        /// to get the step.
        /// </summary>
        internal static readonly decimal[] Overlaps = { 0.2m,0.1m,0.3m,0.4m,0.5m,0.6m,0.7m };

        internal static void CheckIndex(int index, int count)
        {
            if (index < 0 || index >= count) throw new ArgumentOutOfRangeException("calculator-selection");
        }

        /// <summary>
        /// Truncates toward zero to 1, 2 or 3 decimals, and any digits value other than 1 or 2
        /// means 3. Example: Truncate(5.575m, 2) is 5.57.
        /// </summary>
        internal static decimal Truncate(decimal value, int digits)
        {
            decimal scale = digits == 1 ? 10m : digits == 2 ? 100m : 1000m;
            return decimal.Truncate(value * scale) / scale;
        }

        internal static CalculatorResult Calculate(CalculatorMode mode, CalculatorInputs input)
        {
            if (input == null) throw new ArgumentNullException("input");
            input.Validate();
            CalculatorResult result = new CalculatorResult();
            if (mode == CalculatorMode.Macro)
            {
                // The default inputs give 22.3 / 4 = 5.575, truncated to 5.57.
                decimal m = input.DirectMagnification ? Magnifications[input.MagnificationIndex]
                    : Truncate(input.SensorWidth / input.TargetWidth, 2);
                if (m <= 0) throw new ArgumentOutOfRangeException("magnification");
                decimal coc = CirclesOfConfusion[input.FormatIndex];
                decimal aperture = Apertures[input.ApertureIndex];
                // Depth in mm. Example with coc 0.018, aperture 2.8 and m 5.57: 2 × 0.018 × 2.8 ×
                // 6.57 / 31.0249 ≈ 0.02134, truncated to 0.021, or 21 µm.
                decimal depth = Truncate(2m * coc * aperture * (1m + m) / (m * m), 3);
                result.Magnification = m;
                result.DepthOfFieldMicrometers = depth * 1000m;
                result.EffectiveAperture = Truncate(aperture * (1m + m), 1);
                // With overlap 0.2 the example gives 0.8 × 0.021 = 0.0168, truncated to 0.016 mm,
                // or 16 µm; the effective aperture is 2.8 × 6.57 = 18.396, truncated to 18.3.
                result.StepMicrometers = Truncate((1m - Overlaps[input.OverlapIndex]) * depth, 3) * 1000m;
            }
            else if (mode == CalculatorMode.Micro)
            {
                decimal na = Truncate(input.NumericalAperture, 2);
                decimal m = Truncate(input.ObjectiveMagnification, 2);
                // Validate allows NA up to 1.49, but this mode rejects anything from 0.15 upward.
                if (na <= 0 || na >= 0.15m || m <= 0) throw new ArgumentOutOfRangeException("numerical-aperture");
                // Already in micrometers. The default NA of 0.10 gives 0.55 / 0.01 = 55.0; with
                // overlap 0.2 the step is 44, and the effective aperture is 4 / 0.2 = 20.
                decimal depth = Truncate(0.55m / (na * na), 1);
                result.Magnification = m;
                result.DepthOfFieldMicrometers = depth;
                result.EffectiveAperture = Truncate(m / (2m * na), 1);
                result.StepMicrometers = Truncate((1m - Overlaps[input.MicroOverlapIndex]) * depth, 2);
            }
            else throw new ArgumentOutOfRangeException("mode");
            return result;
        }

        internal static bool TryGetStepSetting(decimal micrometers, out int unit, out decimal length,
            Settings device = null)
        {
            // Steps of 100 µm or more are expressed in mm (unit 0) and smaller ones in µm (unit
            // 1): 250 µm becomes 0.25 and 16 µm stays 16. Without a device the checks use a
            // default Settings with no pitch.
            unit = micrometers >= 100m ? 0 : 1;
            length = unit == 0 ? micrometers / 1000m : micrometers;
            return (device ?? new Settings()).CanEncodeStep(unit, (double)length);
        }

        internal static decimal? ActualStepMicrometers(decimal micrometers, Settings device = null)
        {
            int unit; decimal length;
            if (!TryGetStepSetting(micrometers, out unit, out length, device)) return null;
            // Works on a clone so the caller's settings keep their own unit and length.
            Settings step=device==null ? new Settings() : device.Clone();
            step.step_unit=unit;
            step.step_length=(double)length;
            // Example with no pitch: 16 µm is ceil(102.4) = 103 pulses, and 103 / 6400 mm is
            // 16.09375 µm.
            return step.Millimeters(step.GetStepPulses()) * 1000m;
        }

    }

    internal sealed class CalculatorStore
    {
        private readonly string path;
        internal CalculatorStore(string directory)
        {
            path = System.IO.Path.Combine(directory, "calculator.xml");
        }

        internal CalculatorInputs Read()
        {
            CalculatorInputs input = new CalculatorInputs();
            // A missing file yields the default inputs; a file over 8192 bytes throws
            // "calculator-size".
            if (!System.IO.File.Exists(path)) return input;
            if (new System.IO.FileInfo(path).Length > 8192) throw new System.IO.InvalidDataException("calculator-size");
            // DTDs are refused and no resolver is set, so the file cannot pull in external
            // content.
            XmlReaderSettings settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null
            };
            using (XmlReader reader = XmlReader.Create(path, settings))
            {
                reader.MoveToContent();
                // Only a root named calculator with version 1 is accepted; if an attribute is
                // missing, the matching Parse call throws.
                if (reader.Name!="calculator" || reader.GetAttribute("version")!="1")
                    throw new System.IO.InvalidDataException("calculator-format");
                input.FormatIndex=int.Parse(reader.GetAttribute("format"), CultureInfo.InvariantCulture);
                input.MagnificationIndex=int.Parse(reader.GetAttribute("magnification"), CultureInfo.InvariantCulture);
                input.ApertureIndex=int.Parse(reader.GetAttribute("aperture"), CultureInfo.InvariantCulture);
                input.OverlapIndex=int.Parse(reader.GetAttribute("overlap"), CultureInfo.InvariantCulture);
                input.MicroOverlapIndex=int.Parse(reader.GetAttribute("microOverlap"), CultureInfo.InvariantCulture);
                input.DirectMagnification=bool.Parse(reader.GetAttribute("direct"));
                input.SensorWidth = Number(reader.GetAttribute("sensor"));
                input.TargetWidth = Number(reader.GetAttribute("target"));
                input.NumericalAperture = Number(reader.GetAttribute("na"));
                input.ObjectiveMagnification = Number(reader.GetAttribute("objective"));
                // Validation runs after parsing, so out-of-range values from the file fail the
                // same way as user input.
                input.Validate();
                // Reading to the end makes malformed XML after the root's attributes throw instead
                // of being ignored.
                while (reader.Read()) { }
            }
            return input;
        }

        private static decimal Number(string value)
        {
            // AllowDecimalPoint alone rejects signs and exponents, so a negative width fails to
            // parse.
            return decimal.Parse(value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
        }

        internal void Save(CalculatorInputs input)
        {
            // Validating first keeps an invalid state off disk, where Read would then reject it.
            input.Validate();
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            XmlWriterSettings writer = new XmlWriterSettings { OmitXmlDeclaration = true };
            using (XmlWriter output = XmlWriter.Create(text, writer))
            {
                output.WriteStartElement("calculator");
                output.WriteAttributeString("version", "1");
                string[] names = { "format", "magnification", "aperture", "overlap", "microOverlap",
                    "direct", "sensor", "target", "na", "objective" };
                object[] values = { input.FormatIndex, input.MagnificationIndex, input.ApertureIndex,
                    input.OverlapIndex, input.MicroOverlapIndex, input.DirectMagnification,
                    input.SensorWidth, input.TargetWidth, input.NumericalAperture,
                    input.ObjectiveMagnification };
                // Attribute names match those Read looks up; invariant culture writes decimals
                // with a point and booleans as True or False, which Read's parsers accept.
                for (int index = 0; index < names.Length; index++)
                    output.WriteAttributeString(names[index], Convert.ToString(values[index],
                        CultureInfo.InvariantCulture));
                output.WriteEndElement();
            }
            // AtomicWrite leaves the previous file intact if the save fails.
            SettingsStore.AtomicWrite(path, text.ToString());
        }
    }
}
