// Stand-in subwoofer or speaker for the vendor OTA protocol (server 9) that Form_Update speaks.
// Device-file line: ota NAME SERVICE-UUID CHARACTERISTIC-UUID [crc=0|1] [stop=N]
//   crc=1   the device reports feature bit 0 and takes frames with a CRC (command 11), else command 4
//   stop=N  once, after N image bytes, it stops answering until it is connected again (0: at once)
using System;
using System.IO;
using Force.Crc32;

namespace StandIn
{
    internal sealed class OtaDevice : Peripheral
    {
        private const int UnitSize = 128;
        private const int WindowUnits = 8;
        private const byte Server = 9;

        private readonly Guid characteristic;
        private readonly bool crcFrames;

        private byte[] image = new byte[0];
        private long imageLength;
        private bool intact;
        private int windowOffset;
        private int windowLength;
        private int framesExpected;
        private int framesReceived;

        public OtaDevice(ulong address, string name, Options options, string output)
            : base(address, name, options, output, options.Uuid(1))
        {
            characteristic = options.Uuid(1);
            crcFrames = options.Number("crc", 0) == 1;
        }

        protected override void OnWrite(Guid target, byte[] data)
        {
            if (data.Length < 5 || data[0] != Server)
            {
                return;
            }
            switch (data[1])
            {
                case 1:
                    // Status check: a new transfer starts. Error code 0, then the feature flags.
                    image = new byte[0];
                    imageLength = -1;
                    intact = true;
                    Send(1, Tlv(127, BitConverter.GetBytes(0)), Tlv(9, new[] { (byte)(crcFrames ? 1 : 0) }));
                    break;
                case 2:
                    // Wait timeout, restart timeout, unit size, interval (16 bits each), ack flag.
                    Send(2, Tlv(1, BitConverter.GetBytes((ushort)2000)), Tlv(2, BitConverter.GetBytes((ushort)5000)),
                        Tlv(3, BitConverter.GetBytes((ushort)UnitSize)), Tlv(4, BitConverter.GetBytes((ushort)0)), Tlv(5, new byte[] { 0 }));
                    break;
                case 9:
                    // The app is ready: the header unit first, for the image length.
                    Request(0, UnitSize);
                    break;
                case 4:
                case 11:
                    Receive(data, data[1] == 11);
                    break;
                case 6:
                    Flash();
                    break;
            }
        }

        /// <summary>
        /// Places one frame by its sequence number: the n-th unit of the window asked for.
        /// </summary>
        private void Receive(byte[] data, bool withCrc)
        {
            // The length field counts the sequence byte, the CRC if there is one, and the chunk.
            int start = withCrc ? 10 : 6;
            int length = data[3] + (data[4] << 8) - (start - 5);
            int sequence = data[5];
            int position = windowOffset + sequence * UnitSize;
            if (length < 0 || start + length != data.Length || length != Math.Min(UnitSize, windowLength - sequence * UnitSize))
            {
                intact = false;
                return;
            }
            var chunk = new byte[length];
            Array.Copy(data, start, chunk, 0, length);
            if (withCrc && Crc32Algorithm.Compute(chunk) != BitConverter.ToUInt32(data, 6))
            {
                intact = false;
            }
            if (image.Length < position + length)
            {
                Array.Resize(ref image, position + length);
            }
            Array.Copy(chunk, 0, image, position, length);
            ++framesReceived;
            if (!Count(length) || framesReceived < framesExpected)
            {
                return;
            }
            if (imageLength < 0)
            {
                imageLength = BitConverter.ToUInt32(image, 8);
            }
            int next = windowOffset + windowLength;
            if (next < imageLength)
            {
                Request(next, (int)Math.Min(WindowUnits * UnitSize, imageLength - next));
            }
            else
            {
                Send(6, Tlv(1, new[] { (byte)(intact ? 1 : 0) }));
            }
        }

        /// <summary>
        /// Asks for a window: its offset, its length and a bitmap whose zero bits are the units wanted.
        /// </summary>
        private void Request(int offset, int length)
        {
            windowOffset = offset;
            windowLength = length;
            framesExpected = (length + UnitSize - 1) / UnitSize;
            framesReceived = 0;
            var bitmap = new byte[(framesExpected + 7) / 8];
            for (int unit = framesExpected; unit < bitmap.Length * 8; unit++)
            {
                bitmap[unit / 8] |= (byte)(1 << (unit % 8));
            }
            Send(3, Tlv(1, BitConverter.GetBytes(offset)), Tlv(2, BitConverter.GetBytes(length)), Tlv(3, bitmap));
        }

        private void Flash()
        {
            if (!intact || imageLength <= 0 || image.Length < imageLength)
            {
                return;
            }
            Directory.CreateDirectory(Output);
            string path = Path.Combine(Output, Name + ".bin");
            var flashed = new byte[imageLength];
            Array.Copy(image, flashed, imageLength);
            File.WriteAllBytes(path, flashed);
            Report(string.Format("flashed {0} bytes, version {1}.{2}.{3}.{4}, to {5}", imageLength, image[12], image[13], image[14], image[15], path));
        }

        private static byte[] Tlv(byte type, byte[] value)
        {
            var tlv = new byte[3 + value.Length];
            tlv[0] = type;
            tlv[1] = (byte)value.Length;
            tlv[2] = (byte)(value.Length >> 8);
            Array.Copy(value, 0, tlv, 3, value.Length);
            return tlv;
        }

        private void Send(byte command, params byte[][] tlvs)
        {
            int length = 0;
            foreach (byte[] tlv in tlvs)
            {
                length += tlv.Length;
            }
            var message = new byte[5 + length];
            message[0] = Server;
            message[1] = command;
            message[2] = 128;
            message[3] = (byte)length;
            message[4] = (byte)(length >> 8);
            int index = 5;
            foreach (byte[] tlv in tlvs)
            {
                Array.Copy(tlv, 0, message, index, tlv.Length);
                index += tlv.Length;
            }
            Notify(characteristic, message);
        }
    }
}
