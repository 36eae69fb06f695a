/*
 * Drives one Bluetooth crimping tool through a request-reply exchange: RequestAsync writes a
 * command, OnValueUpdated completes the single pending reply, and Apply copies an INFO answer into
 * the properties and raises one change for all of them. ConnectAsync must set up the
 * characteristic and IsConnected before its first INFO, and RequestAsync connects on demand. A
 * semaphore allows one command at a time because there is only one reply slot, and a lost
 * connection fails the waiting reply. Setting changes go out as SET and come back as INFO, and
 * QForce2Async turns REC lines into records saved in the database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using iPress.Services;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Extensions;

namespace iPress.Models
{
    /// <summary>
    /// A crimping tool over Bluetooth. Each command is written as UTF-8 text to the tool's
    /// characteristic and answered with one notification on it: INFO (the tool's state as
    /// k=v;k=v), SET k=v and MAINT (answered with INFO), REC start count (one REC line a record,
    /// then END). An HC08 tool also notifies each crimp as VAL id;MPa;percent.
    /// </summary>
    public class Tool : INotifyPropertyChanged
    {
        /// <summary>
        /// Chosen in Create from the advertised service; it picks the service and characteristic
        /// used in ConnectAsync.
        /// </summary>
        public enum BleType
        {
            HC08,
            V1
        }

        /// <summary>
        /// Numbers go to and from the tool with '.' as the decimal sign, whatever the phone's
        /// locale.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly TimeSpan ReplyTimeout = TimeSpan.FromSeconds(5);

        readonly IAdapter _adapter;
        readonly IDevice _device;
        /// <summary>
        /// Only one command may be in flight, since the next non-VAL notification completes
        /// whichever _reply is current.
        /// </summary>
        readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        string _name;
        ICharacteristic _characteristic;
        /// <summary>
        /// Set by RequestAsync before writing, completed by OnValueUpdated, failed by
        /// OnDeviceDisconnected, and cleared when the request ends.
        /// </summary>
        TaskCompletionSource<string> _reply;
        /// <summary>
        /// Tool clock minus phone UTC clock at the last INFO; a tool 90 s ahead gives +90 s.
        /// </summary>
        TimeSpan _clockDifference;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<DeviceEventArgs> Disconnected;
        /// <summary>
        /// An HC08 tool's reading: its id, the force in MPa and the tool's percent.
        /// </summary>
        public event EventHandler<(int Id, double Value, double Percent)> ReadingReceived;

        /// <summary>
        /// The adapter reports every device, so OnDeviceDisconnected filters by Id; a fake tool has
        /// no adapter and subscribes to nothing.
        /// </summary>
        Tool(IAdapter adapter, IDevice device, BleType type)
        {
            _adapter = adapter;
            _device = device;
            BleModelType = type;
            if (adapter != null)
            {
                adapter.DeviceDisconnected += OnDeviceDisconnected;
                adapter.DeviceConnectionLost += OnDeviceDisconnected;
            }
        }

        /// <summary>
        /// A tool advertises its service: 0xFFF0 for the newer kind, 0xFFE0 for an HC08 module.
        /// Any other device is not a tool, and gives null.
        /// </summary>
        public static Tool Create(IAdapter adapter, IDevice device)
        {
            if (device == null)
                return null;
            // Each record carries 16-bit UUIDs as little-endian byte pairs: bytes F0 FF E0 FF give
            // 0xFFF0 and 0xFFE0, and an odd trailing byte is dropped by the halving.
            var uuids = device.AdvertisementRecords
                .Where(r => r.Type == AdvertisementRecordType.UuidsComplete16Bit)
                .SelectMany(r => Enumerable.Range(0, r.Data.Length / 2).Select(i => r.Data[2 * i] | (r.Data[2 * i + 1] << 8)))
                .ToList();
            // 0xFFF0 is checked first, so a device advertising both services counts as V1.
            if (uuids.Contains(0xFFF0))
                return new Tool(adapter, device, BleType.V1);
            if (uuids.Contains(0xFFE0))
                return new Tool(adapter, device, BleType.HC08);
            return null;
        }

        /// <summary>
        /// A tool with no device, never connected, whose info is kept in memory only.
        /// </summary>
        public static Tool CreateFake(string name, string sn)
        {
            return new Tool(null, null, BleType.V1)
            {
                _name = name,
                Sn = sn,
                ToolInfo = new ToolInfo { Name = name, Sn = sn }
            };
        }

        /// <summary>
        /// The characteristic is the next UUID: 0xFFF1 for V1, 0xFFE1 for HC08.
        /// </summary>
        int ServiceUuid => BleModelType == BleType.HC08 ? 0xFFE0 : 0xFFF0;

        public BleType BleModelType { get; }
        public Guid Id => _device?.Id ?? Guid.Empty;
        /// <summary>
        /// The device's name wins; _name is used only when there is no device.
        /// </summary>
        public string Name => _device?.Name ?? _name;
        public string Model { get; private set; }
        public string Sn { get; private set; }
        public DateTime ServiceTime { get; private set; }
        /// <summary>
        /// A service count of 0 turns the check off; with svc 500 the flag is set once the subtotal
        /// reaches 500.
        /// </summary>
        public bool NeedService => ServiceCount > 0 && Count >= ServiceCount;
        public string HardVersion { get; private set; }
        public string SoftVersion { get; private set; }
        public bool ShowUseSensorOption { get; private set; }
        /// <summary>
        /// The tool's clock, in local time, as last read.
        /// </summary>
        public DateTime Now { get; private set; }
        /// <summary>
        /// More than 60 s either way counts; exactly 60 s does not.
        /// </summary>
        public bool IsRtcWarning => Math.Abs(_clockDifference.TotalSeconds) > 60;
        /// <summary>
        /// The "+0;-0" sections print a signed whole number, so a clock 75 s behind shows "(-75
        /// s)".
        /// </summary>
        public string RtcWarning => IsRtcWarning ? $"{Now:G} ({_clockDifference.TotalSeconds:+0;-0} s)" : $"{Now:G}";
        public int ServiceCount { get; private set; }
        /// <summary>
        /// The subtotal since the last service.
        /// </summary>
        public int Count { get; private set; }
        public int PCBCount { get; private set; }
        /// <summary>
        /// MPa.
        /// </summary>
        public double ExpectForce { get; private set; }
        /// <summary>
        /// ExpectForce is in MPa, so Bar is ten times it: 2.5 MPa shows as "25 Bar", or as "2.5
        /// MPa".
        /// </summary>
        public string ExpectForceString => Settings.Instance.PresureUnit == "Bar" ? $"{(int)Math.Round(ExpectForce * 10)} Bar" : $"{ExpectForce:0.#} MPa";
        /// <summary>
        /// Bar.
        /// </summary>
        public int RatedPresure { get; private set; }
        /// <summary>
        /// RatedPresure is in Bar, so MPa is a tenth of it: 255 Bar shows as "25.5 MPa".
        /// </summary>
        public string RatedPresureString => Settings.Instance.PresureUnit == "Bar" ? $"{RatedPresure} Bar" : $"{RatedPresure * 0.1:0.#} MPa";
        public string PowerLevel { get; private set; }
        public ToolInfo ToolInfo { get; private set; }

        /// <summary>
        /// Apply writes this field directly, so loading INFO raises no event of its own.
        /// </summary>
        int _allCount;
        public int AllCount
        {
            get => _allCount;
            set => Set(ref _allCount, value);
        }

        bool _isConnected;
        public bool IsConnected
        {
            get => _isConnected;
            private set => Set(ref _isConnected, value);
        }

        bool _useSensor;
        public bool UseSensor
        {
            get => _useSensor;
            set
            {
                // A SET is sent only on a real change; the task is discarded, so the setter
                // returns at once and the INFO answer is applied when it arrives.
                if (Set(ref _useSensor, value))
                    _ = WriteSettingAsync("sensor", value ? "1" : "0");
            }
        }

        bool _useRatedPresure;
        public bool UseRatedPresure
        {
            get => _useRatedPresure;
            set
            {
                if (Set(ref _useRatedPresure, value))
                    _ = WriteSettingAsync("rated", value ? "1" : "0");
            }
        }

        /// <summary>
        /// Returns whether the value changed and raises PropertyChanged under the caller's property
        /// name only then.
        /// </summary>
        bool Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            return true;
        }

        /// <summary>
        /// Name is computed from the device or _name, so callers raise its change themselves after
        /// a rename.
        /// </summary>
        public void UpdateName()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
        }

        /// <summary>
        /// Connects if need be, then reads the tool and its stored info.
        /// </summary>
        public async Task ConnectAsync()
        {
            // A fake tool has no device and never connects.
            if (_device == null)
                return;
            if (!IsConnected)
            {
                await _adapter.ConnectToDeviceAsync(_device);
                var service = await _device.GetServiceAsync(ServiceUuid.UuidFromPartial());
                _characteristic = await service.GetCharacteristicAsync((ServiceUuid + 1).UuidFromPartial());
                // Removing first keeps a single handler when the same characteristic object is
                // returned on reconnect.
                _characteristic.ValueUpdated -= OnValueUpdated;
                _characteristic.ValueUpdated += OnValueUpdated;
                await _characteristic.StartUpdatesAsync();
                // Must be set before the INFO request below: RequestAsync calls ConnectAsync while
                // IsConnected is false, which would recurse otherwise.
                IsConnected = true;
            }
            Apply(await RequestAsync("INFO"));
            // Runs after Apply, so the database sees the serial, model and counts just read.
            ToolInfo = await (await ZendelorDatabase.Instance).GetAndUpdateToolInfoAsync(this);
        }

        public async Task DisconnectAsync()
        {
            // IsConnected is reset by OnDeviceDisconnected when the adapter reports the
            // disconnect, not here.
            if (_device != null && IsConnected)
                await _adapter.DisconnectDeviceAsync(_device);
        }

        void OnDeviceDisconnected(object sender, DeviceEventArgs e)
        {
            if (_device == null || e.Device.Id != _device.Id)
                return;
            IsConnected = false;
            // A waiting RequestAsync then throws at once instead of waiting out the timeout.
            _reply?.TrySetException(new InvalidOperationException("Connection lost"));
            Disconnected?.Invoke(this, e);
        }

        void OnValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            var text = Encoding.UTF8.GetString(e.Characteristic.Value);
            // "VAL 12;3.4;85" gives id 12, 3.4 MPa and 85 percent; anything else answers the
            // pending command, or is dropped when none waits.
            if (text.StartsWith("VAL "))
            {
                var f = text.Substring(4).Split(';');
                ReadingReceived?.Invoke(this, (int.Parse(f[0], Inv), double.Parse(f[1], Inv), double.Parse(f[2], Inv)));
            }
            else
            {
                _reply?.TrySetResult(text);
            }
        }

        /// <summary>
        /// Connects before taking the lock, because ConnectAsync itself sends INFO through here and
        /// would block on a held lock.
        /// </summary>
        async Task<string> RequestAsync(string command)
        {
            if (!IsConnected)
                await ConnectAsync();
            await _lock.WaitAsync();
            try
            {
                // The reply slot exists before the write, so an answer that comes at once is not
                // lost.
                _reply = new TaskCompletionSource<string>();
                await _characteristic.WriteAsync(Encoding.UTF8.GetBytes(command));
                // After 5 s without an answer the command fails; a late answer then finds no reply
                // slot and is dropped.
                if (await Task.WhenAny(_reply.Task, Task.Delay(ReplyTimeout)) != _reply.Task)
                    throw new TimeoutException($"{Name}: no answer to {command}");
                var reply = await _reply.Task;
                if (reply.StartsWith("ERR"))
                    throw new InvalidOperationException(reply);
                return reply;
            }
            finally
            {
                // Runs on success, timeout or error, so the next command starts with a fresh slot
                // and the lock is always released.
                _reply = null;
                _lock.Release();
            }
        }

        void Apply(string info)
        {
            // Skips "INFO ", splits on ';' and at the first '=' only, and unescapes each value, so
            // "name=Press%201" gives "Press 1"; a missing key, a duplicate key or an item without
            // '=' throws.
            var values = info.Substring(5).Split(';').Select(x => x.Split(new[] { '=' }, 2)).ToDictionary(x => x[0], x => Uri.UnescapeDataString(x[1]));
            int Int(string key) => int.Parse(values[key], Inv);
            // The tool sends times as Unix seconds, read as UTC.
            DateTime Time(string key) => DateTimeOffset.FromUnixTimeSeconds(long.Parse(values[key], Inv)).UtcDateTime;

            if (_device == null)
                _name = values["name"];
            Model = values["model"];
            Sn = values["sn"];
            HardVersion = values["hw"];
            SoftVersion = values["sw"];
            PCBCount = Int("pcb");
            _allCount = Int("all");
            Count = Int("count");
            ServiceCount = Int("svc");
            ServiceTime = Time("svct").ToLocalTime();
            var now = Time("now");
            // Tool 1000 s against phone 940 s gives +60 s, which is not yet a warning.
            _clockDifference = now - DateTime.UtcNow;
            Now = now.ToLocalTime();
            // sensor -1 hides the option; 0 and 1 show it, off and on.
            ShowUseSensorOption = Int("sensor") >= 0;
            // Fields are set rather than properties, since the setters would send the value back
            // to the tool as SET.
            _useSensor = Int("sensor") == 1;
            _useRatedPresure = Int("rated") == 1;
            // expect comes in tenths of MPa: 235 gives 23.5 MPa.
            ExpectForce = Int("expect") / 10.0;
            RatedPresure = Int("rp");
            PowerLevel = $"{Int("power")}%";
            // Every property may have changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>
        /// Escaping keeps ';' and '=' in a value, such as a name, from breaking the k=v format; the
        /// tool answers with INFO, which is applied.
        /// </summary>
        async Task WriteSettingAsync(string key, string value)
        {
            Apply(await RequestAsync($"SET {key}={Uri.EscapeDataString(value)}"));
        }

        public async Task SetNameAsync(string name)
        {
            await WriteSettingAsync("name", name);
            UpdateName();
        }

        public Task SetModelAsync(string model) => WriteSettingAsync("model", model);
        public Task SetSnAsync(string sn) => WriteSettingAsync("sn", sn);
        public Task SetServiceCountAsync(int count) => WriteSettingAsync("svc", count.ToString(Inv));
        public Task SetAllCountAsync(int count) => WriteSettingAsync("all", count.ToString(Inv));
        /// <summary>
        /// The tool takes tenths of MPa: 2.34 MPa is sent as 23.
        /// </summary>
        public Task SetExpectForceAsync(double mpa) => WriteSettingAsync("expect", ((int)Math.Round(mpa * 10)).ToString(Inv));
        public Task SetRatedPresureAsync(int bar) => WriteSettingAsync("rp", bar.ToString(Inv));
        /// <summary>
        /// Local time goes out as UTC Unix seconds; fractions of a second are dropped.
        /// </summary>
        public Task SetTimeAsync(DateTime time) => WriteSettingAsync("now", new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeSeconds().ToString(Inv));

        public async Task MaintainAsync()
        {
            Apply(await RequestAsync("MAINT"));
        }

        /// <summary>
        /// Reads the records with total counts startCount .. startCount + count - 1 from the tool,
        /// stores each under the tool's ToolInfo, and returns them in count order.
        /// </summary>
        public async Task<List<ToolForceRecord>> QForce2Async(int startCount, int count)
        {
            // "REC 100 3" asks for totals 100 to 102; the answer's END and any other non-REC line
            // are skipped.
            var reply = await RequestAsync(string.Format(Inv, "REC {0} {1}", startCount, count));
            var db = await ZendelorDatabase.Instance;
            var records = new List<ToolForceRecord>();
            foreach (var line in reply.Split('\n').Where(l => l.StartsWith("REC ")))
            {
                var f = line.Substring(4).Split(';');
                // Fields are total;subtotal;force;expected;rated;Unix time;top flag. ToolInfo, set
                // by ConnectAsync, gives the owning row.
                var record = new ToolForceRecord
                {
                    ToolInfoId = ToolInfo.Id,
                    AllCount = int.Parse(f[0], Inv),
                    SubCount = int.Parse(f[1], Inv),
                    Force = double.Parse(f[2], Inv),
                    ExpectForce = double.Parse(f[3], Inv),
                    RatedPresure = double.Parse(f[4], Inv),
                    Time = DateTimeOffset.FromUnixTimeSeconds(long.Parse(f[5], Inv)).UtcDateTime,
                    IsTop = f[6] == "1"
                };
                await db.SaveForceRecordAsync(record);
                records.Add(record);
            }
            // Each record is saved as it is parsed, and the list is sorted by total afterwards,
            // whatever order the lines came in.
            return records.OrderBy(x => x.AllCount).ToList();
        }
    }
}
