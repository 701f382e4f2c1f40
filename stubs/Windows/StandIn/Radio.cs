// Stand-in radio behind the Bluetooth stand-in: the devices it hosts are the "ota" and "dfu"
// lines of the file named by STANDIN_DEVICE_FILE (see stubs/devices.txt), read at every scan.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace StandIn
{
    internal static class Radio
    {
        public const string DeviceFileVariable = "STANDIN_DEVICE_FILE";

        private static readonly Dictionary<string, Peripheral> known = new Dictionary<string, Peripheral>();

        /// <summary>
        /// The devices the file lists now. A device keeps its state for the life of the process,
        /// so one read again after a rescan is the same device.
        /// </summary>
        public static IList<Peripheral> Scan()
        {
            string path = Environment.GetEnvironmentVariable(DeviceFileVariable);
            var listed = new List<Peripheral>();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return listed;
            }
            string[] lines = File.ReadAllLines(path);
            string output = lines.Select(Words).Where(w => w.Length == 2 && w[0] == "output").Select(w => w[1]).LastOrDefault() ?? ".";
            lock (known)
            {
                foreach (string[] words in lines.Select(Words))
                {
                    if (words.Length < 2 || (words[0] != "ota" && words[0] != "dfu"))
                    {
                        continue;
                    }
                    if (!known.TryGetValue(words[1], out Peripheral peripheral))
                    {
                        ulong address = 0xC0DE00000001UL + (ulong)known.Count;
                        var options = new Options(words.Skip(2));
                        peripheral = words[0] == "ota"
                            ? (Peripheral)new OtaDevice(address, words[1], options, output)
                            : new DfuPod(address, words[1], options, output);
                        known.Add(words[1], peripheral);
                    }
                    listed.Add(peripheral);
                }
            }
            return listed;
        }

        public static Peripheral Find(ulong address)
        {
            lock (known)
            {
                return known.Values.FirstOrDefault(p => p.Address == address);
            }
        }

        private static string[] Words(string line)
        {
            int comment = line.IndexOf('#');
            return (comment >= 0 ? line.Substring(0, comment) : line).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    /// <summary>
    /// The words after a device's name: UUIDs in order, then key=value options.
    /// </summary>
    internal sealed class Options
    {
        private readonly List<Guid> uuids = new List<Guid>();
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public Options(IEnumerable<string> words)
        {
            foreach (string word in words)
            {
                int equals = word.IndexOf('=');
                if (equals > 0)
                {
                    values[word.Substring(0, equals)] = word.Substring(equals + 1);
                }
                else
                {
                    uuids.Add(Guid.Parse(word));
                }
            }
        }

        public Guid Uuid(int index) => uuids[index];

        public long Number(string key, long fallback) => values.TryGetValue(key, out string value) ? long.Parse(value) : fallback;
    }
}
