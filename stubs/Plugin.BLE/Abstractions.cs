// Replacement for Plugin.BLE's abstractions (not served): only what the app calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions
{
    /// <summary>
    /// Only Unknown, On and Off exist here, so On and Off carry other numbers than in Plugin.BLE,
    /// whose BluetoothState also has Unavailable, Unauthorized, TurningOn and TurningOff.
    /// </summary>
    public enum BluetoothState
    {
        Unknown,
        On,
        Off
    }

    public enum ScanMode
    {
        Passive,
        LowPower,
        Balanced,
        LowLatency
    }

    /// <summary>
    /// Plugin.BLE's DeviceState also has Limited, which this stub never reports.
    /// </summary>
    public enum DeviceState
    {
        Disconnected,
        Connecting,
        Connected
    }

    public enum AdvertisementRecordType
    {
        UuidsComplete16Bit = 0x03
    }

    public class AdvertisementRecord
    {
        public AdvertisementRecord(AdvertisementRecordType type, byte[] data)
        {
            Type = type;
            Data = data;
        }

        public AdvertisementRecordType Type { get; }
        public byte[] Data { get; }
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        event EventHandler<BluetoothStateChangedArgs> StateChanged;
        bool IsOn { get; }
        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        event EventHandler ScanTimeoutElapsed;
        bool IsScanning { get; }
        ScanMode ScanMode { get; set; }
        IReadOnlyList<IDevice> ConnectedDevices { get; }
        /// <summary>
        /// Takes no arguments here, while Plugin.BLE's version takes optional service UUIDs, a
        /// device filter, a duplicates flag and a cancellation token.
        /// </summary>
        Task StartScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device);
        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        Guid Id { get; }
        string Name { get; }
        DeviceState State { get; }
        IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; }
        /// <summary>
        /// Null when the device has no such service.
        /// </summary>
        Task<IService> GetServiceAsync(Guid id);
    }

    public interface IService
    {
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        byte[] Value { get; }
        Task<bool> WriteAsync(byte[] data);
        Task StartUpdatesAsync();
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    using Plugin.BLE.Abstractions.Contracts;

    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
        public string ErrorMessage { get; set; }
    }

    public class BluetoothStateChangedArgs : System.EventArgs
    {
        public BluetoothStateChangedArgs(BluetoothState oldState, BluetoothState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public BluetoothState OldState { get; }
        public BluetoothState NewState { get; }
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic)
        {
            Characteristic = characteristic;
        }

        public ICharacteristic Characteristic { get; }
    }
}

namespace Plugin.BLE.Abstractions.Extensions
{
    public static class GuidExtension
    {
        /// <summary>
        /// The full UUID of a 16-bit Bluetooth UUID, e.g. 0xFFE0.
        /// </summary>
        public static Guid UuidFromPartial(this int partialUuid)
        {
            return new Guid($"0000{partialUuid:x4}-0000-1000-8000-00805f9b34fb");
        }
    }
}

namespace Plugin.BLE
{
    using Plugin.BLE.Abstractions.Contracts;
    using Plugin.BLE.Simulation;

    public static class CrossBluetoothLE
    {
        static IBluetoothLE current;

        /// <summary>
        /// The simulated radio, with the tools from tools.json (or the file IPRESS_SIM_TOOLS names).
        /// </summary>
        public static IBluetoothLE Current => current ?? (current = SimulatedRadio.Load());
    }
}
