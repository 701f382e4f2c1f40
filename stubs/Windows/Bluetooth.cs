// Stand-in for the Windows Runtime's Bluetooth LE API (Windows.Devices.Bluetooth and its
// Advertisement and GenericAttributeProfile namespaces): the members the updater calls, backed by
// the simulated radio in StandIn/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using StandIn;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth
{
    public sealed class BluetoothLEDevice : IDisposable
    {
        private BluetoothLEDevice(Peripheral peripheral)
        {
            Peripheral = peripheral;
        }

        internal Peripheral Peripheral { get; }

        internal bool IsOpen { get; private set; }

        public static IAsyncOperation<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress)
        {
            Peripheral peripheral = Radio.Find(bluetoothAddress);
            return new CompletedOperation<BluetoothLEDevice>(peripheral == null ? null : new BluetoothLEDevice(peripheral));
        }

        /// <summary>
        /// As on Windows, asking for services opens the link.
        /// </summary>
        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid)
        {
            if (!IsOpen)
            {
                IsOpen = true;
                Peripheral.Open();
            }
            var services = new List<GattDeviceService>();
            if (Peripheral.Service == serviceUuid)
            {
                services.Add(new GattDeviceService(this, serviceUuid));
            }
            return new CompletedOperation<GattDeviceServicesResult>(new GattDeviceServicesResult(GattCommunicationStatus.Success, services));
        }

        public void Dispose()
        {
            if (IsOpen)
            {
                IsOpen = false;
                Peripheral.Close();
            }
        }
    }
}

namespace Windows.Devices.Bluetooth.Advertisement
{
    public enum BluetoothLEScanningMode
    {
        Passive = 0,
        Active = 1,
    }

    public sealed class BluetoothLEAdvertisement
    {
        internal BluetoothLEAdvertisement(string localName)
        {
            LocalName = localName;
        }

        public string LocalName { get; }
    }

    public sealed class BluetoothLEAdvertisementReceivedEventArgs
    {
        internal BluetoothLEAdvertisementReceivedEventArgs(ulong address, string localName)
        {
            BluetoothAddress = address;
            Advertisement = new BluetoothLEAdvertisement(localName);
        }

        public ulong BluetoothAddress { get; }

        public BluetoothLEAdvertisement Advertisement { get; }
    }

    /// <summary>
    /// While started, reports every stand-in device of the device file every 100 ms on a thread of
    /// its own, as advertisements arrive on Windows.
    /// </summary>
    public sealed class BluetoothLEAdvertisementWatcher
    {
        private readonly object gate = new object();
        private int generation;
        private bool started;

        public BluetoothLEScanningMode ScanningMode { get; set; }

        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received;

        public void Start()
        {
            lock (gate)
            {
                if (started)
                {
                    return;
                }
                started = true;
                int current = ++generation;
                new Thread(() => Advertise(current)) { IsBackground = true, Name = "stand-in radio" }.Start();
            }
        }

        public void Stop()
        {
            lock (gate)
            {
                started = false;
                ++generation;
            }
        }

        private bool IsRunning(int current)
        {
            lock (gate)
            {
                return started && generation == current;
            }
        }

        private void Advertise(int current)
        {
            while (IsRunning(current))
            {
                foreach (Peripheral peripheral in Radio.Scan())
                {
                    if (!IsRunning(current))
                    {
                        return;
                    }
                    Received?.Invoke(this, new BluetoothLEAdvertisementReceivedEventArgs(peripheral.Address, peripheral.Name));
                }
                Thread.Sleep(100);
            }
        }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success = 0,
        Unreachable = 1,
        ProtocolError = 2,
        AccessDenied = 3,
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        None = 0,
        Notify = 1,
        Indicate = 2,
    }

    public enum GattWriteOption
    {
        WriteWithResponse = 0,
        WriteWithoutResponse = 1,
    }

    public sealed class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
        {
            Status = status;
            Services = services;
        }

        public GattCommunicationStatus Status { get; }

        public IReadOnlyList<GattDeviceService> Services { get; }
    }

    public sealed class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
        {
            Status = status;
            Characteristics = characteristics;
        }

        public GattCommunicationStatus Status { get; }

        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
    }

    public sealed class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer value)
        {
            CharacteristicValue = value;
        }

        public IBuffer CharacteristicValue { get; }
    }

    public sealed class GattDeviceService : IDisposable
    {
        private readonly BluetoothLEDevice device;

        internal GattDeviceService(BluetoothLEDevice device, Guid uuid)
        {
            this.device = device;
            Uuid = uuid;
        }

        public Guid Uuid { get; }

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid)
        {
            if (!device.IsOpen)
            {
                return new CompletedOperation<GattCharacteristicsResult>(
                    new GattCharacteristicsResult(GattCommunicationStatus.Unreachable, new GattCharacteristic[0]));
            }
            GattCharacteristic[] found = device.Peripheral.Characteristics.Where(c => c == characteristicUuid)
                .Select(c => new GattCharacteristic(device, c)).ToArray();
            return new CompletedOperation<GattCharacteristicsResult>(new GattCharacteristicsResult(GattCommunicationStatus.Success, found));
        }

        public void Dispose()
        {
        }
    }

    public sealed class GattCharacteristic
    {
        private readonly BluetoothLEDevice device;

        internal GattCharacteristic(BluetoothLEDevice device, Guid uuid)
        {
            this.device = device;
            Uuid = uuid;
        }

        public Guid Uuid { get; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(
            GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            if (!device.IsOpen)
            {
                return new CompletedOperation<GattCommunicationStatus>(GattCommunicationStatus.Unreachable);
            }
            Action<byte[]> handler = null;
            if (clientCharacteristicConfigurationDescriptorValue != GattClientCharacteristicConfigurationDescriptorValue.None)
            {
                handler = data => ValueChanged?.Invoke(this, new GattValueChangedEventArgs(new ByteBuffer(data)));
            }
            device.Peripheral.Subscribe(Uuid, handler);
            return new CompletedOperation<GattCommunicationStatus>(GattCommunicationStatus.Success);
        }

        /// <summary>
        /// Queues the value for the device and returns; the device handles it on its own thread.
        /// </summary>
        public IAsyncOperation<GattCommunicationStatus> WriteValueAsync(IBuffer value, GattWriteOption writeOption)
        {
            if (!device.IsOpen)
            {
                return new CompletedOperation<GattCommunicationStatus>(GattCommunicationStatus.Unreachable);
            }
            var data = new byte[value.Length];
            DataReader.FromBuffer(value).ReadBytes(data);
            device.Peripheral.Write(Uuid, data);
            return new CompletedOperation<GattCommunicationStatus>(GattCommunicationStatus.Success);
        }
    }
}
