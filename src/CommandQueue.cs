using System;
using System.Collections.Generic;
using System.Threading;

namespace JallaRex
{
    /// <summary>
    /// Serializes native motor commands away from the UI thread.
    /// Each enqueued generation prevents completion callbacks after disposal.
    /// </summary>
    public sealed class CommandQueue : IDisposable
    {
        /// <summary>
        /// Generation is stamped at enqueue time. A later increment makes the item stale.
        /// </summary>
        sealed class Item
        {
            public int Generation;
            public Func<int> Command;
            public Action<int> Completed;
        }

        readonly Queue<Item> pending = new Queue<Item>();
        readonly AutoResetEvent ready = new AutoResetEvent(false);
        readonly object gate = new object();
        int generation;
        bool disposed;

        /// <summary>
        /// Starts the dedicated command-delivery thread.
        /// </summary>
        public CommandQueue() {
            new Thread(Work) { Name = "JallaRex command sender", IsBackground = true }.Start();
        }

        /// <summary>
        /// Queues a command and delivers its result unless disposed or canceled.
        /// </summary>
        public void Enqueue(Func<int> command, Action<int> completed) {
            lock(gate) {
                if(disposed) {
                    return;
                }
                // Enqueue after Dispose is silently dropped; completed is never called.
                pending.Enqueue(new Item { Generation = generation, Command = command, Completed = completed });
                ready.Set();
            }
        }

        /// <summary>
        /// Discards queued work and invalidates an item currently executing.
        /// UI code uses this before sending a replacement manual stop.
        /// </summary>
        public void CancelPending() {
            lock(gate) {
                // The increment also invalidates an item already executing. Its command still runs
                // to the end, but its callback is dropped.
                generation++;
                pending.Clear();
            }
        }

        void Work() {
            try {
                while(true) {
                    // Several Set calls may collapse into one wake-up, so the inner loop drains
                    // the queue until it is empty.
                    ready.WaitOne();
                    for(;;) {
                        Item item;
                        lock(gate) {
                            if(disposed) {
                                return;
                            }
                            if(pending.Count == 0) {
                                break;
                            }
                            item = pending.Dequeue();
                            // Stale items are dropped without running their command.
                            if(item.Generation != generation) {
                                continue;
                            }
                        }
                        int result;
                        try {
                            result = item.Command();
                        }
                        catch(Exception) {
                            // A throwing command reports -1 to its callback.
                            result = -1;
                        }
                        bool current;
                        lock(gate) {
                            // Rechecked after the command because a cancel or dispose may have
                            // happened while it ran.
                            current = !disposed && item.Generation == generation;
                        }
                        if(current && item.Completed != null) {
                            try {
                                // Exceptions from the callback are swallowed so the worker thread
                                // keeps running.
                                item.Completed(result);
                            }
                            catch(Exception) {}
                        }
                    }
                }
            }
            finally {
                // Only the worker closes the event, after seeing disposed under the lock. Enqueue
                // refuses once disposed, so no Set reaches a closed event.
                ready.Close();
            }
        }

        /// <summary>
        /// Stops the worker and suppresses any later completion callback.
        /// </summary>
        public void Dispose() {
            lock(gate) {
                if(disposed) {
                    return;
                }
                disposed = true;
                generation++;
                pending.Clear();
                // Wakes the worker so it can observe disposed and exit.
                ready.Set();
            }
        }
    }
}
