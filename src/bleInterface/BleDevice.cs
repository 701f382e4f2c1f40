using System;
using System.Threading.Tasks;
using BLE_Common;
using bleModel;
using bleUtils;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using Windows.Security.Cryptography;

namespace bleInterface
{
    /// <summary>
    /// One Bluetooth LE device found by the scan. Connect opens its update service: the DFU service
    /// of the control pod (control point written with response and notifying, packet written
    /// without response), else the OTA service of the subwoofer and speakers (one characteristic,
    /// written and notifying).
    /// </summary>
    public class BleDevice : ObservableObject
    {
        public static readonly Guid OtaService = new Guid("0000ff00-0000-1000-8000-00805f9b34fb");
        public static readonly Guid OtaCharacteristic = new Guid("0000ff01-0000-1000-8000-00805f9b34fb");
        public static readonly Guid DfuService = new Guid("0000fe59-0000-1000-8000-00805f9b34fb");
        public static readonly Guid DfuControlPoint = new Guid("8ec90001-f315-4f60-9fb8-838830daea50");
        public static readonly Guid DfuPacket = new Guid("8ec90002-f315-4f60-9fb8-838830daea50");

        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(10);

        private readonly ulong address;
        private BluetoothLEDevice device;
        private GattDeviceService service;
        private GattCharacteristic command;
        private GattCharacteristic transfer;
        private bool isConnected;

        public BleDevice(ulong address, string name)
        {
            this.address = address;
            Name = name;
        }

        public string Name { get; }

        public bool IsConnected
        {
            get { return isConnected; }
            private set { Set(ref isConnected, value); }
        }

        public event TypedEventHandler<BleDevice, bool> ConnectionStateChanged;

        public event TypedEventHandler<GattCharacteristic, byte[]> CharacteristicValueChanged;

        /// <summary>
        /// Reports the outcome through ConnectionStateChanged: true once notifications are on.
        /// </summary>
        public async void Connect()
        {
            try
            {
                device = await BluetoothLEDevice.FromBluetoothAddressAsync(address).GetResultAsync().TimeoutAfter(ConnectTimeout);
                IsConnected = device != null &&
                    (await OpenService(DfuService, DfuControlPoint, DfuPacket) || await OpenService(OtaService, OtaCharacteristic, null));
            }
            catch (Exception e)
            {
                Log.Info("Connect " + Name + " failed: " + e.Message);
                IsConnected = false;
            }
            Log.Info(Name + (IsConnected ? " connected" : " not connected"));
            ConnectionStateChanged?.Invoke(this, IsConnected);
        }

        public void Disconnect()
        {
            if (command != null)
            {
                command.ValueChanged -= Command_ValueChanged;
            }
            command = null;
            transfer = null;
            service?.Dispose();
            service = null;
            device?.Dispose();
            device = null;
            IsConnected = false;
        }

        public Task<bool> SendCommand(byte[] data)
        {
            return Write(command, data, GattWriteOption.WriteWithoutResponse);
        }

        public Task<bool> SendCommandWithReponse(byte[] data)
        {
            return Write(command, data, GattWriteOption.WriteWithResponse);
        }

        public Task<bool> SendTransferCommand(byte[] data)
        {
            return Write(transfer, data, GattWriteOption.WriteWithoutResponse);
        }

        private async Task<bool> OpenService(Guid serviceUuid, Guid commandUuid, Guid? transferUuid)
        {
            GattDeviceServicesResult services = await device.GetGattServicesForUuidAsync(serviceUuid).GetResultAsync().TimeoutAfter(ConnectTimeout);
            if (services.Status != GattCommunicationStatus.Success || services.Services.Count == 0)
            {
                return false;
            }
            service = services.Services[0];
            command = await FindCharacteristic(commandUuid);
            transfer = transferUuid.HasValue ? await FindCharacteristic(transferUuid.Value) : null;
            if (command == null || (transferUuid.HasValue && transfer == null))
            {
                return false;
            }
            GattCommunicationStatus status = await command.WriteClientCharacteristicConfigurationDescriptorAsync(
                GattClientCharacteristicConfigurationDescriptorValue.Notify).GetResultAsync().TimeoutAfter(ConnectTimeout);
            if (status != GattCommunicationStatus.Success)
            {
                return false;
            }
            command.ValueChanged += Command_ValueChanged;
            return true;
        }

        private async Task<GattCharacteristic> FindCharacteristic(Guid uuid)
        {
            GattCharacteristicsResult result = await service.GetCharacteristicsForUuidAsync(uuid).GetResultAsync().TimeoutAfter(ConnectTimeout);
            return result.Status == GattCommunicationStatus.Success && result.Characteristics.Count > 0 ? result.Characteristics[0] : null;
        }

        private async Task<bool> Write(GattCharacteristic characteristic, byte[] data, GattWriteOption option)
        {
            if (characteristic == null)
            {
                return false;
            }
            GattCommunicationStatus status = await characteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(data), option).GetResultAsync();
            return status == GattCommunicationStatus.Success;
        }

        private void Command_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            CharacteristicValueChanged?.Invoke(sender, args.CharacteristicValue.ToBytes());
        }
    }
}
