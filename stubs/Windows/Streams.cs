// Stand-in for the Windows Runtime's Windows.Storage.Streams and
// Windows.Security.Cryptography: byte buffers as the updater creates and reads them.
using System;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal sealed class ByteBuffer : IBuffer
    {
        public ByteBuffer(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }

        public uint Length => (uint)Data.Length;
    }

    public sealed class DataReader
    {
        private readonly byte[] data;
        private int position;

        private DataReader(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// This accepts only the stub's ByteBuffer and throws InvalidCastException on any other
        /// IBuffer, unlike the Windows Runtime.
        /// </summary>
        public static DataReader FromBuffer(IBuffer buffer) => new DataReader(((ByteBuffer)buffer).Data);

        public void ReadBytes(byte[] value)
        {
            Array.Copy(data, position, value, 0, value.Length);
            position += value.Length;
        }
    }
}

namespace Windows.Security.Cryptography
{
    using Windows.Storage.Streams;

    public static class CryptographicBuffer
    {
        public static IBuffer CreateFromByteArray(byte[] value) => new ByteBuffer((byte[])value.Clone());
    }
}
