// Stand-in device base for the simulated radio: one GATT service, writes handled in order on the
// device's own thread, notifications raised from that thread, never inside the write that caused them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace StandIn
{
    internal abstract class Peripheral
    {
        private readonly BlockingCollection<Action> inbox = new BlockingCollection<Action>();
        private readonly Dictionary<Guid, Action<byte[]>> subscribers = new Dictionary<Guid, Action<byte[]>>();
        private long stopAfter;
        private long counted;
        private bool silent;

        /// <summary>
        /// options: the service UUID first; stop=N makes the device stop answering once, after N
        /// bytes of data, until it is connected again; stop=0 from its first connection on.
        /// </summary>
        protected Peripheral(ulong address, string name, Options options, string output, params Guid[] characteristics)
        {
            Address = address;
            Name = name;
            Service = options.Uuid(0);
            Characteristics = characteristics;
            Output = output;
            stopAfter = options.Number("stop", -1);
            new Thread(() =>
            {
                foreach (Action work in inbox.GetConsumingEnumerable())
                {
                    work();
                }
            }) { IsBackground = true, Name = "stand-in " + name }.Start();
        }

        public ulong Address { get; }

        public string Name { get; }

        public Guid Service { get; }

        public Guid[] Characteristics { get; }

        /// <summary>
        /// The folder where the device writes what it received.
        /// </summary>
        protected string Output { get; }

        public void Open() => inbox.Add(() =>
        {
            silent = false;
            Count(0);
            OnConnect();
        });

        /// <summary>
        /// The link is gone: nothing more reaches the app.
        /// </summary>
        public void Close()
        {
            lock (subscribers)
            {
                subscribers.Clear();
            }
        }

        public void Subscribe(Guid characteristic, Action<byte[]> handler)
        {
            lock (subscribers)
            {
                subscribers[characteristic] = handler;
            }
        }

        public void Write(Guid characteristic, byte[] data) => inbox.Add(() =>
        {
            if (!silent)
            {
                OnWrite(characteristic, data);
            }
        });

        protected virtual void OnConnect()
        {
        }

        protected abstract void OnWrite(Guid characteristic, byte[] data);

        protected void Notify(Guid characteristic, byte[] data)
        {
            Action<byte[]> handler;
            lock (subscribers)
            {
                subscribers.TryGetValue(characteristic, out handler);
            }
            handler?.Invoke(data);
        }

        /// <summary>
        /// The bytes of data received so far.
        /// </summary>
        protected long Counted => counted;

        /// <summary>
        /// Counts data received; false once the device has stopped answering.
        /// </summary>
        protected bool Count(int bytes)
        {
            counted += bytes;
            if (stopAfter >= 0 && counted >= stopAfter)
            {
                stopAfter = -1;
                silent = true;
                Report("stops answering after " + counted + " bytes");
            }
            return !silent;
        }

        protected void Report(string message) => Console.Error.WriteLine("stand-in " + Name + ": " + message);

        protected static void PutUInt32(byte[] target, int index, uint value)
        {
            Array.Copy(BitConverter.GetBytes(value), 0, target, index, 4);
        }
    }
}
