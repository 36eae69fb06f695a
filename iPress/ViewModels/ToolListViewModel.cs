/*
 * Scans for Bluetooth LE tools and keeps the list the page shows in step with
 * ToolRepository.Tools. Refresh checks permission, adapter state and scanning state, disconnects
 * and clears the current tools, re-adds devices already connected and starts a scan. Each
 * discovered device then flows through AddOrUpdateDevice. IsBusy stays set from the refresh until
 * the scan timeout handler or a failure clears it, which also blocks a second refresh. Selecting a
 * tool opens a detail page chosen by its Bluetooth module type.
 */
using iPress.Resx;
using iPress.Views;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace iPress.ViewModels
{
    public class ToolListViewModel : BaseViewModel
    {
        private readonly IBluetoothLE _ble;
        private readonly IAdapter _adapter;

        private readonly Services.ILogger _log;

        public ObservableCollection<ToolViewModel> Tools { get; }
        public Command RefreshToolsCommand { get; }

        public ToolListViewModel()
        {
            _ble = CrossBluetoothLE.Current;
            _adapter = _ble.Adapter;
            _log = DependencyService.Get<Services.ILogger>();

            Tools = new ObservableCollection<ToolViewModel>();
            RefreshToolsCommand = new Command(RefreshToolsAsync);

            // The adapter events are subscribed once for the life of this view model; the state
            // change handler only logs.
            _ble.StateChanged += (s, e) =>
            {
                _log.Debug($"BLE状态发生变化:{e.OldState}=>{e.NewState}");
            };
            _adapter.DeviceDiscovered += OnDeviceDiscovered;
            _adapter.ScanTimeoutElapsed += Adapter_ScanTimeoutElapsed;
            _adapter.DeviceDisconnected += OnDeviceDisconnected;
            _adapter.DeviceConnectionLost += OnDeviceConnectionLost;
        }

        /// <summary>
        /// Marks the end of a refresh: the scan started there leaves IsBusy set until this fires.
        /// </summary>
        private void Adapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            IsBusy = false;
        }

        private async void OnDeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            Logger.Debug($"蓝牙[{e.Device.Name}/{e.Device.Id}]连接丢失");
        }

        private void OnDeviceDisconnected(object sender, DeviceEventArgs e)
        {
            Logger.Debug($"蓝牙[{e.Device.Name}/{e.Device.Id}]连接断开");
        }

        private void OnDeviceDiscovered(object sender, DeviceEventArgs e)
        {
            AddOrUpdateDevice(e.Device);
        }
        private void AddOrUpdateDevice(IDevice device)
        {
            string name = device?.Name;
            _log?.Debug("AddOrUpdateDevice " + name);
            // Devices are matched by Id, so a device reported again only refreshes its name
            // instead of adding a duplicate.
            var tool = Tools.FirstOrDefault(d => d.Id == device.Id);
            if (tool != null)
                tool.UpdateName();
            else
            {
                // Tool.Create can return null, in which case the device is not listed; otherwise
                // the same tool goes into the shared repository and the view list.
                var newTool = Models.Tool.Create(_adapter, device);
                if (newTool != null)
                {
                    Services.ToolRepository.Tools.Add(newTool);
                    Tools.Add(new ToolViewModel(newTool));
                }
            }
        }

        async void RefreshToolsAsync()
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // On Android a location permission is checked before scanning. A rationale alert
                // is shown first when the platform asks for one, and a refusal ends the refresh.
                if (Device.RuntimePlatform == Device.Android)
                {
                    var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                    if (status != PermissionStatus.Granted)
                    {
                        if (Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>())
                        {
                            await PageHelper.AlartAsync(Shell.Current, AppResources.NeedPremission, null);
                        }
                        status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    }
                    if (status != PermissionStatus.Granted)
                    {
                        await PageHelper.AlartAsync(Shell.Current, AppResources.PermissionDenied + ": " + AppResources.NoScanning);
                        IsBusy = false;
                        return;
                    }
                }
                if (!_ble.IsOn)
                {
                    await PageHelper.AlartAsync(Shell.Current, AppResources.PleaseOpenBLE);
                    IsBusy = false;
                    return;
                }
                if (_adapter.IsScanning)
                {
                    await PageHelper.AlartAsync(Shell.Current, AppResources.BleIsBusy);
                    IsBusy = false;
                    return;
                }

                _log.Debug("开始扫描蓝牙设备...");

                // Existing tools are disconnected before both lists are cleared, so no connection
                // is left without a list entry.
                foreach (var tool in Tools)
                    await tool.DisconnectAsync();
                Tools.Clear();
                Services.ToolRepository.Tools.Clear();
                // Devices already connected are re-added straight away, so they stay listed even
                // if the scan does not report them.
                foreach (var device in _adapter.ConnectedDevices)
                    AddOrUpdateDevice(device);

                _adapter.ScanMode = ScanMode.LowLatency;
                // 扫描所有设备
                await _adapter.StartScanningForDevicesAsync();
                Logger.Debug("开始蓝牙扫描");
            }
            catch (Exception e)
            {
                IsBusy = false;
            }
        }

        public void OnAppearing()
        {
            // Resetting selection on appearing only logs and raises the change; a null item opens
            // no page.
            SelectedTool = null;
        }

        public ToolViewModel SelectedTool
        {
            get => null;
            set
            {
                Logger.Debug($"工具[{(value?.Name ?? "null")}]被选中");
                OnPropertyChanged("SelectedTool");
                OnItemSelected(value);
            }
        }
        private async void OnItemSelected(ToolViewModel item)
        {
            if (item == null)
                return;
            // HC08 modules get ToolDetailV0Page, and every other module type gets ToolDetailPage.
            if (item.Tool.BleModelType == Models.Tool.BleType.HC08)
            {
                await Shell.Current.Navigation.PushAsync(new ToolDetailV0Page(item));
            }
            else
            {
                await Shell.Current.Navigation.PushAsync(new ToolDetailPage(item));
            }
        }
    }
}
