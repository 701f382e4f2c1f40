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

        protected Peripheral(ulong address, string name, Guid service, params Guid[] characteristics)
        {
            Address = address;
            Name = name;
            Service = service;
            Characteristics = characteristics;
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

        public void Open() => inbox.Add(OnConnect);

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

        public void Write(Guid characteristic, byte[] data) => inbox.Add(() => OnWrite(characteristic, data));

        protected abstract void OnConnect();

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

        protected void Report(string message) => Console.Error.WriteLine("stand-in " + Name + ": " + message);

        protected static void PutUInt32(byte[] target, int index, uint value)
        {
            Array.Copy(BitConverter.GetBytes(value), 0, target, index, 4);
        }
    }
}
