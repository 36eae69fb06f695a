// Part of the Plugin.BLE replacement: the simulated Bluetooth radio and adapter. It lists the
// simulated tools in range; a test can add tools, switch the radio off or drop a connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Simulation
{
    public class SimulatedRadio : IBluetoothLE, IAdapter
    {
        public static SimulatedRadio Load()
        {
            var path = Environment.GetEnvironmentVariable("IPRESS_SIM_TOOLS");
            string json;
            if (!string.IsNullOrEmpty(path))
                json = File.ReadAllText(path);
            else
                using (var reader = new StreamReader(typeof(SimulatedRadio).Assembly.GetManifestResourceStream("tools.json")))
                    json = reader.ReadToEnd();
            var radio = new SimulatedRadio();
            foreach (var tool in JsonConvert.DeserializeObject<List<SimulatedTool>>(json))
                radio.Add(tool);
            return radio;
        }

        public List<SimulatedTool> Devices { get; } = new List<SimulatedTool>();

        public void Add(SimulatedTool tool)
        {
            tool.Radio = this;
            tool.FillHistory();
            Devices.Add(tool);
        }

        bool isOn = true;
        public bool IsOn
        {
            get => isOn;
            set
            {
                if (isOn == value)
                    return;
                var old = State;
                isOn = value;
                if (!value)
                    foreach (var tool in Devices.Where(d => d.State == DeviceState.Connected))
                        Drop(tool);
                StateChanged?.Invoke(this, new BluetoothStateChangedArgs(old, State));
            }
        }

        public BluetoothState State => isOn ? BluetoothState.On : BluetoothState.Off;
        public IAdapter Adapter => this;

        public event EventHandler<BluetoothStateChangedArgs> StateChanged;
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        public bool IsScanning { get; private set; }
        public ScanMode ScanMode { get; set; }
        /// <summary>
        /// Milliseconds a scan lasts.
        /// </summary>
        public int ScanTimeout { get; set; } = 300;

        public IReadOnlyList<IDevice> ConnectedDevices => Devices.Where(d => d.State == DeviceState.Connected).ToList();

        /// <summary>
        /// Every device that is not connected is reported at once, and then the call waits
        /// ScanTimeout milliseconds before raising ScanTimeoutElapsed. That wait is 300 here,
        /// against Plugin.BLE's default of 10000, and a real adapter reports devices over time as
        /// their advertisements are heard.
        /// </summary>
        public async Task StartScanningForDevicesAsync()
        {
            if (!isOn)
                throw new InvalidOperationException("Bluetooth is off");
            IsScanning = true;
            try
            {
                foreach (var device in Devices.Where(d => d.State != DeviceState.Connected).ToList())
                    DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
                await Task.Delay(ScanTimeout);
            }
            finally
            {
                IsScanning = false;
            }
            ScanTimeoutElapsed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A successful connect only sets the tool's state and raises no event, unlike Plugin.BLE's
        /// adapter, which has a DeviceConnected event and raises it.
        /// </summary>
        public async Task ConnectToDeviceAsync(IDevice device)
        {
            // A radio answers a connect later, from its own thread, never within the call.
            await Task.Delay(50);
            if (!isOn || !Devices.Contains(device))
                throw new InvalidOperationException($"Cannot connect to {device.Name}");
            ((SimulatedTool)device).State = DeviceState.Connected;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            var tool = (SimulatedTool)device;
            if (tool.State == DeviceState.Connected)
            {
                tool.State = DeviceState.Disconnected;
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The tool drops the connection, as when it goes out of range or is switched off.
        /// </summary>
        public void Drop(SimulatedTool tool)
        {
            tool.State = DeviceState.Disconnected;
            DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = tool, ErrorMessage = "Connection lost" });
        }
    }
}
