/*
 * Holds the parameters of a stepped move (step size and unit, step count, shutter timing, backlash
 * and return travel) and converts them into motor pulses, step counts and durations. Text profiles
 * round-trip through TryParse and ToString as 10 to 12 comma-separated invariant-culture fields,
 * and Validate enforces the range of every value. Lengths convert at 6400 pulses per millimeter
 * unless KnobPitch is set, in which case one pulse is KnobPitch/12800 mm. In mode 0 an optional
 * RequestedDistanceMm fixes the total travel: steps is derived from it by DistanceSteps, and the
 * final move is shortened so the plan ends at that distance.
 */
using System;
using System.Globalization;

namespace JallaRex
{
    public class Settings
    {
        public const int PulsesPerMillimeter = 6400;
        internal const int MicromatePulsesPerTurn = 12800;
        /// <summary>
        /// Upper bound on the pulses in one step; getPulses and CanEncodeStep reject anything
        /// larger.
        /// </summary>
        public const int MaxPulseCount = 16777215;
        /// <summary>
        /// Caps the step count, and CanEncodeStep also uses it as the largest step length in either
        /// unit.
        /// </summary>
        public const int MaxSteps = 2000;
        public const double MinFastStep = 0.0100d;
        public double shutter_waiting_time = 1.000d;
        public int shutters_per_step = 1;
        public double shutter_interval = 1.000d;
        public double backlash = 180d;
        public bool beep = true;
        public bool back = true;
        /// <summary>
        /// Only 0 or 1 pass Validate; a RequestedDistanceMm is honoured only in mode 0.
        /// </summary>
        public int mode;
        /// <summary>
        /// 0 means step_length is in millimeters and 1 means micrometers, as GetStepPulses divides
        /// by 1000 for unit 1.
        /// </summary>
        public int step_unit;
        public double step_length = 1.000d;
        public int steps = 1;
        internal decimal KnobPitch { get; set; }
        /// <summary>
        /// Example: with KnobPitch 0.5, 12800 pulses give 0.5 mm; with no pitch, 6400 pulses give 1
        /// mm.
        /// </summary>
        internal decimal Millimeters(long pulses) => KnobPitch == 0 ? pulses / (decimal)PulsesPerMillimeter : pulses * KnobPitch / MicromatePulsesPerTurn;
        internal double PulseRate => PulsesPerMillimeter * (step_unit == 0 ? 3.546d : 0.211d);
        internal static bool ValidPitch(decimal pitch) => pitch >= 0.001m && pitch <= 100m;
        /// <summary>
        /// Without a pitch the minimum is a fixed 0.01 mm or 0.3 µm; with one it is a single pulse
        /// expressed in the requested unit.
        /// </summary>
        internal decimal MinimumStep(int unit) => KnobPitch == 0
            ? unit == 0 ? 0.01m : 0.3m
            : Millimeters(1) * (unit == 0 ? 1m : 1000m);
        internal decimal MinimumBacklashMicrometers => KnobPitch == 0 ? 1m : MinimumStep(1);
        /// <summary>
        /// With a pitch set, the step must also fit within MaxPulseCount pulses once converted to
        /// the same unit.
        /// </summary>
        internal bool CanEncodeStep(int unit, double value) => Finite(value)
            && value >= (double)MinimumStep(unit)
            && value <= MaxSteps
            && (KnobPitch == 0 || (decimal)value <= Millimeters(MaxPulseCount) * (unit == 0 ? 1m : 1000m));
        internal decimal? RequestedDistanceMm { get; set; }
        public Settings Clone()
        {
            Settings copy = new Settings();
            copy.set(this);
            return copy;
        }
        /// <summary>
        /// Copies every field, including KnobPitch and RequestedDistanceMm, which is what lets
        /// Clone produce a full copy.
        /// </summary>
        public void set(Settings value)
        {
            if (value == null) throw new ArgumentNullException("value");
            KnobPitch=value.KnobPitch;
            shutter_waiting_time=value.shutter_waiting_time;
            shutters_per_step=value.shutters_per_step;
            shutter_interval=value.shutter_interval;
            backlash=value.backlash;
            beep=value.beep;
            back=value.back;
            mode=value.mode;
            step_unit=value.step_unit;
            step_length=value.step_length;
            steps=value.steps;
            RequestedDistanceMm=value.RequestedDistanceMm;
        }
        /// <summary>
        /// Leaves this instance unchanged when parsing or validation fails.
        /// </summary>
        public bool set(string text)
        {
            Settings parsed; string error;
            if (!TryParse(text, out parsed, out error)) return false;
            set(parsed);
            return true;
        }
        /// <summary>
        /// Field order matches ToString: ten base fields, then an optional KnobPitch and an
        /// optional distance. error stays "format" for any shape or parse failure and takes
        /// Validate's key otherwise.
        /// </summary>
        public static bool TryParse(string text, out Settings result, out string error)
        {
            result = null; error = "format";
            if (string.IsNullOrEmpty(text) || text.Length > 4096) return false;
            string[] fields = text.Trim().Split(',');
            if (fields.Length < 10 || fields.Length > 12) return false;
            Settings parsed = new Settings();
            CultureInfo c = CultureInfo.InvariantCulture;
            // Pitch 0 is accepted only when a distance field follows, because ToString writes a 0
            // pitch just to keep the distance in the twelfth position.
            if (fields.Length >= 11)
            {
                decimal pitch;
                // AllowDecimalPoint rejects signs and exponents, so a negative pitch or distance
                // fails to parse.
                if (!decimal.TryParse(fields[10].Trim(), NumberStyles.AllowDecimalPoint, c, out pitch)
                    || (!ValidPitch(pitch) && (fields.Length != 12 || pitch != 0))) return false;
                parsed.KnobPitch=pitch;
            }
            if (fields.Length == 12)
            {
                decimal distance;
                if (!decimal.TryParse(fields[11].Trim(), NumberStyles.AllowDecimalPoint, c, out distance)) return false;
                parsed.RequestedDistanceMm=distance;
            }
            if (!double.TryParse(fields[0].Trim(), NumberStyles.Float, c, out parsed.shutter_waiting_time)
                || !int.TryParse(fields[1].Trim(), NumberStyles.Integer, c, out parsed.shutters_per_step)
                || !double.TryParse(fields[2].Trim(), NumberStyles.Float, c, out parsed.shutter_interval)
                || !double.TryParse(fields[3].Trim(), NumberStyles.Float, c, out parsed.backlash)
                || !bool.TryParse(fields[4].Trim(), out parsed.beep)
                || !bool.TryParse(fields[5].Trim(), out parsed.back)
                || !int.TryParse(fields[6].Trim(), NumberStyles.Integer, c, out parsed.mode)
                || !int.TryParse(fields[7].Trim(), NumberStyles.Integer, c, out parsed.step_unit)
                || !double.TryParse(fields[8].Trim(), NumberStyles.Float, c, out parsed.step_length)
                || !int.TryParse(fields[9].Trim(), NumberStyles.Integer, c, out parsed.steps)) return false;
            // A distance only counts in mode 0, so twelve fields with any other mode are rejected
            // with "format".
            if ((fields.Length == 12 && parsed.mode != 0) || !parsed.Validate(false, out error)) return false;
            result = parsed;
            return true;
        }
        /// <summary>
        /// Checks run in a fixed order and only the first failure is reported, as a short key;
        /// backlash and step keys get a "device." prefix when a pitch is set. A range exception
        /// from DistanceSteps becomes the key through its ParamName, for example "distance-pulse"
        /// when the distance is under one pulse.
        /// </summary>
        public bool Validate(bool forDevice, out string error)
        {
            error = "";
            if (!Finite(shutter_waiting_time) || shutter_waiting_time < 0.3 || shutter_waiting_time > 99) error = "waiting";
            else if (shutters_per_step < 1 || shutters_per_step > 99) error = "shutters";
            else if (!Finite(shutter_interval) || shutter_interval < 0.3 || shutter_interval > 200) error = "interval";
            else if (!Finite(backlash) || backlash < (double)MinimumBacklashMicrometers || backlash > 220) error = KnobPitch == 0 ? "backlash" : "device.backlash";
            else if (mode < 0 || mode > 1) error = "mode";
            else if (step_unit < 0 || step_unit > 1) error = "unit";
            else if (!CanEncodeStep(step_unit, step_length)) error = KnobPitch == 0 ? "step" : "device.step";
            else if (steps < 1 || steps > MaxSteps) error = "steps";
            else if (RequestedDistanceMm.HasValue && mode == 0) try { if (DistanceSteps(RequestedDistanceMm.Value) != steps) error = "steps"; }
                catch (ArgumentOutOfRangeException range) { error = range.ParamName; }
            return error.Length == 0;
        }
        public static bool Finite(double value) { return !double.IsNaN(value) && !double.IsInfinity(value); }
        public override string ToString()
        {
            // The R format keeps the doubles exact, so TryParse reads back the same values.
            string result = string.Format(CultureInfo.InvariantCulture, "{0:R}, {1}, {2:R}, {3:R}, {4}, {5}, {6}, {7}, {8:R}, {9}",
                shutter_waiting_time,shutters_per_step,shutter_interval,backlash,beep,back,mode,step_unit,step_length,steps);
            // The pitch is written even when it is 0 if a distance follows, so the distance always
            // lands in field 12; in mode 1 the distance is not written.
            if (KnobPitch != 0 || (mode == 0 && RequestedDistanceMm.HasValue))
                result +=", "+KnobPitch.ToString(CultureInfo.InvariantCulture);
            if (mode == 0 && RequestedDistanceMm.HasValue)
                result +=", "+RequestedDistanceMm.Value.ToString("0.############################",CultureInfo.InvariantCulture);
            return result;
        }
        public int GetStepPulses()
        {
            if (step_unit != 0 && step_unit != 1) throw new ArgumentOutOfRangeException("step_unit");
            if (!CanEncodeStep(step_unit,step_length)) throw new ArgumentOutOfRangeException("step_length");
            // Without a pitch, 1 µm gives 6 pulses rather than the 7 that getPulses would produce
            // by rounding 0.001 × 6400 = 6.4 up.
            if (KnobPitch==0 && step_unit==1 && step_length==1) return 6;
            return getPulses(step_unit == 0 ? step_length : step_length / 1000d);
        }
        /// <summary>
        /// The step length actually moved, in mm, after rounding to whole pulses.
        /// </summary>
        public double getStepLength() { return (double)Millimeters(GetStepPulses()); }
        public int getSteps() { return steps; }
        internal decimal MaximumDistanceMm { get { return 4000000m + (KnobPitch == 0 ? 0 : Millimeters(2000)); } }
        /// <summary>
        /// Rounds the distance down to whole pulses; without a pitch 1 mm is 6400 pulses. A
        /// non-positive distance throws "length", one under a pulse "distance-pulse" and one above
        /// MaximumDistanceMm "steps".
        /// </summary>
        private long DistancePulseLimit(decimal distanceMm)
        {
            if (distanceMm <= 0) throw new ArgumentOutOfRangeException("length");
            decimal pulse = Millimeters(1);
            if (distanceMm < pulse) throw new ArgumentOutOfRangeException("distance-pulse");
            if (distanceMm > MaximumDistanceMm) throw new ArgumentOutOfRangeException("steps");
            return (long)((distanceMm - distanceMm % pulse) / pulse);
        }
        internal int DistanceSteps(decimal distanceMm)
        {
            // Ceiling division, so that steps × step pulses reach the distance. Example: 6400
            // pulses with 1920-pulse steps (0.3 mm) gives 1 + 6399/1920 = 4.
            long count=1+(DistancePulseLimit(distanceMm)-1)/GetStepPulses();
            if (count>MaxSteps) throw new ArgumentOutOfRangeException("steps");
            return (int)count;
        }
        internal void SetDistance(decimal distanceMm)
        {
            // steps is computed first, so a throw leaves both fields as they were.
            steps=DistanceSteps(distanceMm);
            RequestedDistanceMm=distanceMm;
        }
        internal long PlannedPulses
        {
            get
            {
                // Without a distance every step is full length; with one the plan ends exactly at
                // the distance.
                if (mode != 0 || !RequestedDistanceMm.HasValue) return checked((long)steps * GetStepPulses());
                return DistancePulseLimit(RequestedDistanceMm.Value);
            }
        }
        /// <summary>
        /// The remainder left for the final move; continuing the example, 6400 − 3 × 1920 = 640
        /// pulses.
        /// </summary>
        internal int LastMovePulses { get { return checked((int)(PlannedPulses - (long)(steps - 1) * GetStepPulses())); } }
        public int getSteps(double length)
        {
            if (!Finite(length) || length <= 0) throw new ArgumentOutOfRangeException("length");
            // The limit check before the decimal cast stops a huge double from overflowing the
            // conversion.
            if (mode == 0) { if (length > (double)MaximumDistanceMm) throw new ArgumentOutOfRangeException("steps"); return DistanceSteps((decimal)length); }
            // The small epsilon stops a quotient that floating point lands a hair above a whole
            // number from adding an extra step.
            double count = Math.Ceiling(length / getStepLength() - 1e-10);
            if (count < 1 || count > MaxSteps) throw new ArgumentOutOfRangeException("steps");
            return (int)count;
        }

        /// <summary>
        /// Length is in mm; the result is rounded up and is never below 1. Example with pitch 0.5:
        /// 0.01 × 12800 / 0.5 = 256 pulses.
        /// </summary>
        public int getPulses(double length)
        {
            if (!Finite(length) || length <= 0 || length > (double)Millimeters(MaxPulseCount)) throw new ArgumentOutOfRangeException("length");
            decimal pulses = Math.Max(1m, decimal.Ceiling(KnobPitch == 0 ? (decimal)length * PulsesPerMillimeter
                : (decimal)length * MicromatePulsesPerTurn / KnobPitch));
            if (pulses < 1m || pulses > MaxPulseCount) throw new ArgumentOutOfRangeException("length");
            return (int)pulses;
        }

        /// <summary>
        /// Millimeter moves scale by 0.282 and are rounded up from 0.2 mm. Micrometer moves divide
        /// by 211 and are rounded up above 14 µm, but count as 0 at or below it. Example: 1920
        /// pulses in unit 1 is 300 µm, and 300/211 ≈ 1.42 gives 2.
        /// </summary>
        private double MoveDuration(int pulses)
        {
            double raw = pulses / (double)PulsesPerMillimeter, result;
            if (step_unit == 0) result = raw * 0.282d; else result = raw * 1000d / 211d;
            if ((step_unit == 0 && raw >= 0.2d) || (step_unit == 1 && raw * 1000d > 14d)) result = Math.Ceiling(result);
            else if (step_unit == 1) result = 0;
            return result;
        }

        public double getDuration()
        {
            double shutter = shutter_waiting_time + shutters_per_step * shutter_interval;
            // Example: waiting 1, one shutter and interval 1 give 2 per block, so 4 steps take 5
            // blocks, or 10, plus the moves; the last move uses the possibly shorter
            // LastMovePulses.
            return (steps + 1) * shutter + (steps - 1) * MoveDuration(GetStepPulses()) + MoveDuration(LastMovePulses);
        }

        /// <summary>
        /// Adds the return travel, PlannedPulses divided by PulseRate, only when back is set.
        /// </summary>
        public double GetCycleDuration() { return getDuration() + (back ? PlannedPulses / PulseRate : 0); }
        public double getDistance() { return (double)Millimeters(PlannedPulses); }
        public double getDistance(double time, int count)
        {
            if (!Finite(time)) throw new ArgumentOutOfRangeException("time");
            // Multiplying as long keeps count × step pulses from overflowing int; in mode 1 the
            // time-based travel at PulseRate is added.
            return (double)Millimeters(count * (long)GetStepPulses()) + (mode == 1 ? time * PulseRate * (double)Millimeters(1) : 0);
        }
    }
}
