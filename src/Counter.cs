using System.Diagnostics;

namespace JallaRex
{
    /// <summary>
    /// Counts shots and accumulates manual jog time under one lock.
    /// </summary>
    public class Counter
    {
        readonly Stopwatch watch = new Stopwatch();
        readonly object gate = new object();
        bool enabled;
        bool jogging;
        public int count;
        public double delay;

        public bool Enabled {
            get { lock(gate) { return enabled; } }
        }

        /// <summary>
        /// Indicates whether the timer is attributing elapsed time to jog.
        /// </summary>
        public bool Jogging {
            get { lock(gate) { return jogging; } }
        }

        /// <summary>
        /// Clears count, net jog delay and any running jog.
        /// </summary>
        public void enable() { lock(gate) { enabled = true; count = 0; delay = 0; jogging = false; watch.Reset(); } }
        public void disable() { lock(gate) { enabled = false; jogging = false; watch.Stop(); } }

        /// <summary>
        /// Starts elapsed-time accounting for one manual jog movement.
        /// Ignored while timing is disabled or another jog is already active.
        /// </summary>
        public void start() {
            lock(gate) {
                // A second start during a jog is ignored, so the first start time is kept.
                if(!enabled || jogging) {
                    return;
                }
                jogging = true;
                watch.Restart();
            }
        }
        void Stop(bool backwards) {
            lock(gate) {
                if(!enabled || !jogging) {
                    return;
                }
                watch.Stop();
                // Backward jogs subtract, so delay is net signed seconds: 2.0 s forward then 0.5 s
                // back gives 1.5.
                delay += watch.Elapsed.TotalSeconds * (backwards ? -1 : 1);
                jogging = false;
            }
        }
        public void stop() { Stop(false); }
        public void stopSub() { Stop(true); }
        /// <summary>
        /// Count changes only while timing is enabled.
        /// </summary>
        public void increment() { lock(gate) { if (enabled) count++; } }
        public void sub() { lock(gate) { if (enabled) count--; } }
    }
}
