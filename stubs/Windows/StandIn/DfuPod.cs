// Stand-in control pod for the Secure DFU control-point protocol that Form_RC_Update speaks.
// Device-file line: dfu NAME SERVICE-UUID CONTROL-POINT-UUID PACKET-UUID [badcrc=1] [stop=N] [lose=N] [stale=N] [refuse=1]
//   badcrc=1  the first CRC it reports is wrong
//   stop=N    once, after N packet bytes, it stops answering until it is connected again (0: at once)
//   lose=N    once, after N packet bytes, the next command goes unanswered
//   stale=N   it starts out holding N bytes of an older init packet
//   refuse=1  it refuses to execute the last firmware object, as for an image it does not accept
using System;
using System.Collections.Generic;
using System.IO;
using Force.Crc32;

namespace StandIn
{
    internal sealed class DfuPod : Peripheral
    {
        private const byte Create = 0x01;
        private const byte CrcGet = 0x03;
        private const byte Execute = 0x04;
        private const byte Select = 0x06;
        private const byte Response = 0x60;
        private const byte Success = 0x01;
        private const byte OperationFailed = 0x0A;

        // Object sizes for the init packet (type 1, one object) and the firmware (type 2).
        private static readonly int[] MaximumSize = { 0, 512, 512 };

        private readonly Guid controlPoint;
        private readonly Guid packet;
        private readonly List<byte>[] kept = { null, new List<byte>(), new List<byte>() };
        private readonly List<byte> current = new List<byte>();
        private int currentType = 1;
        private bool badCrc;
        private bool refuse;
        private long loseAfter;

        public DfuPod(ulong address, string name, Options options, string output)
            : base(address, name, options, output, options.Uuid(1), options.Uuid(2))
        {
            controlPoint = options.Uuid(1);
            packet = options.Uuid(2);
            badCrc = options.Number("badcrc", 0) == 1;
            loseAfter = options.Number("lose", -1);
            refuse = options.Number("refuse", 0) == 1;
            for (long n = options.Number("stale", 0); n > 0; n--)
            {
                kept[1].Add(0xA5);
            }
        }

        /// <summary>
        /// A new connection answers again and forgets the object that was not executed.
        /// </summary>
        protected override void OnConnect()
        {
            current.Clear();
        }

        protected override void OnWrite(Guid target, byte[] data)
        {
            if (data.Length == 0)
            {
                return;
            }
            if (target == packet)
            {
                current.AddRange(data);
                Count(data.Length);
                return;
            }
            if (loseAfter >= 0 && Counted >= loseAfter)
            {
                loseAfter = -1;
                Report("loses a command");
                return;
            }
            switch (data[0])
            {
                case Select:
                    currentType = data[1];
                    current.Clear();
                    Answer(Select, BitConverter.GetBytes((uint)MaximumSize[currentType]), Held());
                    break;
                case Create:
                    currentType = data[1];
                    current.Clear();
                    if (currentType == 1)
                    {
                        // The init packet is one object: a new one replaces all of it.
                        kept[1].Clear();
                    }
                    Answer(Create);
                    break;
                case CrcGet:
                    byte[] held = Held();
                    if (badCrc)
                    {
                        badCrc = false;
                        held[4] ^= 0xFF;
                        Report("answers a wrong CRC");
                    }
                    Answer(CrcGet, held);
                    break;
                case Execute:
                    bool last = current.Count < MaximumSize[currentType];
                    if (currentType == 2 && last && refuse)
                    {
                        Report("refuses the firmware");
                        Notify(controlPoint, new[] { Response, Execute, OperationFailed });
                        break;
                    }
                    kept[currentType].AddRange(current);
                    current.Clear();
                    if (currentType == 2 && last)
                    {
                        Store();
                    }
                    Answer(Execute);
                    break;
            }
        }

        /// <summary>
        /// Offset and CRC-32 of all it holds of the current type, each four bytes little-endian.
        /// </summary>
        private byte[] Held()
        {
            var all = new List<byte>(kept[currentType]);
            all.AddRange(current);
            var result = new byte[8];
            PutUInt32(result, 0, (uint)all.Count);
            PutUInt32(result, 4, Crc32Algorithm.Compute(all.ToArray()));
            return result;
        }

        private void Answer(byte opcode, params byte[][] fields)
        {
            var message = new List<byte> { Response, opcode, Success };
            foreach (byte[] field in fields)
            {
                message.AddRange(field);
            }
            Notify(controlPoint, message.ToArray());
        }

        private void Store()
        {
            Directory.CreateDirectory(Output);
            string init = Path.Combine(Output, Name + ".dat");
            string firmware = Path.Combine(Output, Name + ".bin");
            File.WriteAllBytes(init, kept[1].ToArray());
            File.WriteAllBytes(firmware, kept[2].ToArray());
            Report(string.Format("stored init packet ({0} bytes) to {1} and firmware ({2} bytes) to {3}", kept[1].Count, init, kept[2].Count, firmware));
        }
    }
}
