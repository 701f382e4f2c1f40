/*
 * Helpers that convert between bytes, spaced hex strings and WinRT buffers, wait on WinRT async
 * operations as Tasks, and write timestamped console lines.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace bleUtils
{
    public static class Extensions
    {
        public static async Task<T> GetResultAsync<T>(this IAsyncOperation<T> asyncOperation)
        {
            // A thread-pool thread spins until Status leaves Started; GetResults then returns the
            // value, or throws if the operation failed or was cancelled.
            return await Task.Run(() =>
            {
                while (asyncOperation.Status == AsyncStatus.Started) ;
                return asyncOperation.GetResults();
            });
        }

        public static string ToHex(this byte[] data)
        {
            // Bytes {0x0A, 0xFF} become "0A FF".
            return string.Join(" ", data.Select(b => $"{b:X2}"));
        }

        public static byte[] ToData(this String hex)
        {
            hex = hex.Replace(" ", "").Trim();
            // An odd-length string gets a leading zero, so "ABC" becomes "0ABC" and yields 0x0A,
            // 0xBC.
            if (hex.Length % 2 == 1)
                hex = "0" + hex;
            var len = hex.Length / 2;
            var data = new byte[len];
            for (var i = 0; i < len; i++)
            {
                data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return data;
        }

        public static byte[] ToBytes(this IBuffer data)
        {
            var bytes = new byte[data.Length];
            var reader = DataReader.FromBuffer(data);
            reader.ReadBytes(bytes);
            return bytes;
        }

        public static string ToHex(this IBuffer data)
        {
            return ToHex(data.ToBytes());
        }
    }

    public class Log
    {
        /// <summary>
        /// Local time with milliseconds, such as 14:03:07.125.
        /// </summary>
        private static string Timestamp => $"{DateTime.Now:HH:mm:ss.fff}";

        public static void Info(String msg)
        {
            Console.WriteLine(Timestamp + " - " + msg);
        }
    }
}
