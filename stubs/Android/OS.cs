// Stand-in for Android.OS: Bundle, and the main thread's Looper that runs the UI's work one item
// at a time.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutString(string key, string value) => _values[key] = value;

        public string GetString(string key) => Get(key) as string;

        public void Put(string key, object value) => _values[key] = value;

        public object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>
    /// The device's one UI loop. It is also the main thread's SynchronizationContext, so awaits on
    /// the UI thread come back to it, and it counts the async void methods still running.
    /// </summary>
    public sealed class Looper : SynchronizationContext
    {
        public static Looper MainLooper { get; } = new Looper();

        readonly Queue<Action> _queue = new Queue<Action>();
        int _operations;
        Thread _thread;

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        /// <summary>Makes the calling thread the UI thread.</summary>
        public void Prepare()
        {
            lock (_queue)
                _queue.Clear();
            _operations = 0;
            _thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
        }

        public void Post(Action action)
        {
            lock (_queue)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_queue);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _operations);
            lock (_queue)
                Monitor.PulseAll(_queue);
        }

        /// <summary>
        /// Runs the queued work until none is left and no async void method is still running, or
        /// until the timeout passes.
        /// </summary>
        public void RunUntilIdle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                Action next = null;
                lock (_queue)
                {
                    while (_queue.Count == 0)
                    {
                        var left = end - DateTime.UtcNow;
                        if (Volatile.Read(ref _operations) <= 0 || left <= TimeSpan.Zero)
                            return;
                        Monitor.Wait(_queue, left);
                    }
                    next = _queue.Dequeue();
                }
                next();
            }
        }
    }
}
