using bleUtils;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Foundation;

namespace bleInterface
{
    /// <summary>
    /// Scans for Bluetooth LE devices and reports each named advertisement as a BleDevice.
    /// </summary>
    public class BleManager
    {
        private readonly BluetoothLEAdvertisementWatcher watcher;

        private BleManager()
        {
            // Active scanning asks for the scan response, which carries the device name.
            watcher = new BluetoothLEAdvertisementWatcher { ScanningMode = BluetoothLEScanningMode.Active };
            watcher.Received += Watcher_Received;
        }

        public static BleManager Instance { get; } = new BleManager();

        public event TypedEventHandler<BleManager, BleDevice> FoundDevice;

        public void StartScan()
        {
            Log.Info("Start scan");
            watcher.Start();
        }

        public void StopScan()
        {
            watcher.Stop();
        }

        private void Watcher_Received(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
        {
            string name = args.Advertisement.LocalName;
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            FoundDevice?.Invoke(this, new BleDevice(args.BluetoothAddress, name));
        }
    }
}
