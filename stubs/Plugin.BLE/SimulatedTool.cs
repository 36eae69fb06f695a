// Part of the Plugin.BLE replacement: a simulated crimping tool, the device stand-in. Its state
// (model, SN, counts, settings, clock, battery, force records) answers the app's protocol:
//
// A tool advertises its service: 0xFFE0 (HC08 serial module, characteristic 0xFFE1) or 0xFFF0
// (the newer kind, characteristic 0xFFF1). The app writes one UTF-8 command to the
// characteristic and the tool answers with one notification on it:
//   INFO                 -> INFO k=v;k=v;...  keys: name model sn hw sw pcb all count svc
//                           svct now (unix seconds, UTC) sensor (-1 none, 0, 1) rated (0/1)
//                           expect rp (Bar) power (%); text values are URI-escaped
//   SET k=v              -> sets name model sn svc all expect rp rated sensor now; answers INFO
//   MAINT                -> subtotal to 0, service time to the tool's clock; answers INFO
//   REC start count      -> a line "REC all;sub;force;expect;rated;time;top" for each stored
//                           record with all in [start, start+count), then "END"
//   anything else        -> ERR <reason>
// An HC08 tool also notifies each crimp as "VAL id;MPa;percent".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Extensions;

namespace Plugin.BLE.Simulation
{
    public class SimulatedRecord
    {
        public int All { get; set; }
        public int Sub { get; set; }
        public double Force { get; set; }
        public double Expect { get; set; }
        public double Rated { get; set; }
        public DateTime Time { get; set; }
        public bool Top { get; set; }
    }

    public class SimulatedTool : IDevice, IService, ICharacteristic
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal SimulatedRadio Radio { get; set; }

        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        /// <summary>
        /// HC08, V1, or None for a device that is not a tool.
        /// </summary>
        public string Kind { get; set; } = "V1";
        public string Model { get; set; }
        public string Sn { get; set; }
        public string HardVersion { get; set; }
        public string SoftVersion { get; set; }
        public int PcbCount { get; set; }
        public int AllCount { get; set; }
        public int Count { get; set; }
        public int ServiceCount { get; set; }
        public DateTime ServiceTime { get; set; } = DateTime.UtcNow.AddDays(-30);
        /// <summary>
        /// How far the tool's clock is off the real time.
        /// </summary>
        public TimeSpan ClockOffset { get; set; }
        public bool HasSensor { get; set; }
        public bool UseSensor { get; set; }
        public bool UseRatedPresure { get; set; }
        public int ExpectForce { get; set; }
        public int RatedPresure { get; set; }
        public int Power { get; set; } = 100;
        public List<SimulatedRecord> Records { get; set; } = new List<SimulatedRecord>();
        /// <summary>
        /// How many records the tool has sent.
        /// </summary>
        public int RecordsSent { get; private set; }
        int readingId;

        public DeviceState State { get; internal set; }

        int ServiceUuid => Kind == "HC08" ? 0xFFE0 : Kind == "V1" ? 0xFFF0 : 0x180F;

        public IReadOnlyList<AdvertisementRecord> AdvertisementRecords => new[]
        {
            new AdvertisementRecord(AdvertisementRecordType.UuidsComplete16Bit, BitConverter.GetBytes((ushort)ServiceUuid))
        };

        DateTime Clock => DateTime.UtcNow + ClockOffset;

        /// <summary>
        /// A tool loaded with counts but no records remembers one record for each count, a
        /// minute apart, ending now.
        /// </summary>
        internal void FillHistory()
        {
            if (Records.Count > 0 || Kind != "V1")
                return;
            var random = new Random(AllCount);
            for (int all = 1; all <= AllCount; all++)
            {
                int sub = all - (AllCount - Count);
                Records.Add(new SimulatedRecord
                {
                    All = all,
                    Sub = sub > 0 ? sub : all,
                    Force = ExpectForce + random.Next(-30, 60),
                    Expect = ExpectForce,
                    Rated = RatedPresure,
                    Time = Clock.AddMinutes(all - AllCount),
                    Top = random.Next(20) > 0
                });
            }
        }

        /// <summary>
        /// One crimp with the given force in Bar.
        /// </summary>
        public void Crimp(double force, bool top = true)
        {
            PcbCount++;
            AllCount++;
            Count++;
            Records.Add(new SimulatedRecord { All = AllCount, Sub = Count, Force = force, Expect = ExpectForce, Rated = RatedPresure, Time = Clock, Top = top });
            if (Kind == "HC08" && State == DeviceState.Connected)
            {
                double percent = ExpectForce > 0 ? Math.Min(1, force / ExpectForce) : 1;
                Notify(string.Format(Inv, "VAL {0};{1:0.#};{2:0.###}", ++readingId, force / 10, percent));
            }
        }

        public Task<IService> GetServiceAsync(Guid id)
        {
            return Task.FromResult<IService>(id == ServiceUuid.UuidFromPartial() ? this : null);
        }

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            return Task.FromResult<ICharacteristic>(id == (ServiceUuid + 1).UuidFromPartial() ? this : null);
        }

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        public byte[] Value { get; private set; }

        public Task StartUpdatesAsync() => Task.CompletedTask;

        public Task<bool> WriteAsync(byte[] data)
        {
            if (State != DeviceState.Connected)
                throw new InvalidOperationException("Device is not connected");
            var command = Encoding.UTF8.GetString(data);
            // The answer comes as a notification after the write completes.
            Task.Run(() => Notify(Answer(command)));
            return Task.FromResult(true);
        }

        void Notify(string text)
        {
            if (State != DeviceState.Connected)
                return;
            Value = Encoding.UTF8.GetBytes(text);
            ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
        }

        static long Unix(DateTime utc) => new DateTimeOffset(utc, TimeSpan.Zero).ToUnixTimeSeconds();

        static DateTime FromUnix(string value) => DateTimeOffset.FromUnixTimeSeconds(long.Parse(value, Inv)).UtcDateTime;

        string Info()
        {
            var values = new Dictionary<string, object>
            {
                ["name"] = Uri.EscapeDataString(Name ?? ""),
                ["model"] = Uri.EscapeDataString(Model ?? ""),
                ["sn"] = Uri.EscapeDataString(Sn ?? ""),
                ["hw"] = Uri.EscapeDataString(HardVersion ?? ""),
                ["sw"] = Uri.EscapeDataString(SoftVersion ?? ""),
                ["pcb"] = PcbCount,
                ["all"] = AllCount,
                ["count"] = Count,
                ["svc"] = ServiceCount,
                ["svct"] = Unix(ServiceTime),
                ["now"] = Unix(Clock),
                ["sensor"] = HasSensor ? (UseSensor ? 1 : 0) : -1,
                ["rated"] = UseRatedPresure ? 1 : 0,
                ["expect"] = ExpectForce,
                ["rp"] = RatedPresure,
                ["power"] = Power
            };
            return "INFO " + string.Join(";", values.Select(x => string.Format(Inv, "{0}={1}", x.Key, x.Value)));
        }

        string Answer(string command)
        {
            var parts = command.Trim().Split(new[] { ' ' }, 2);
            try
            {
                switch (parts[0])
                {
                    case "INFO":
                        return Info();
                    case "MAINT":
                        Count = 0;
                        ServiceTime = Clock;
                        return Info();
                    case "SET":
                        var pair = parts[1].Split(new[] { '=' }, 2);
                        Set(pair[0], Uri.UnescapeDataString(pair[1]));
                        return Info();
                    case "REC":
                        var range = parts[1].Split(' ');
                        int start = int.Parse(range[0], Inv), end = start + int.Parse(range[1], Inv);
                        var lines = Records.Where(r => r.All >= start && r.All < end).OrderBy(r => r.All)
                            .Select(r => string.Format(Inv, "REC {0};{1};{2};{3};{4};{5};{6}", r.All, r.Sub, r.Force, r.Expect, r.Rated, Unix(r.Time), r.Top ? 1 : 0))
                            .ToList();
                        RecordsSent += lines.Count;
                        lines.Add("END");
                        return string.Join("\n", lines);
                    default:
                        return "ERR unknown command";
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                return "ERR " + e.Message;
            }
        }

        void Set(string key, string value)
        {
            switch (key)
            {
                case "name": Name = value; break;
                case "model": Model = value; break;
                case "sn": Sn = value; break;
                case "svc": ServiceCount = int.Parse(value, Inv); break;
                case "expect": ExpectForce = int.Parse(value, Inv); break;
                case "rp": RatedPresure = int.Parse(value, Inv); break;
                case "rated": UseRatedPresure = value == "1"; break;
                case "sensor": UseSensor = value == "1"; break;
                case "now": ClockOffset = FromUnix(value) - DateTime.UtcNow; break;
                case "all":
                    // The records are numbered by the total count, so they move with it.
                    int delta = int.Parse(value, Inv) - AllCount;
                    AllCount += delta;
                    foreach (var record in Records)
                        record.All += delta;
                    break;
                default: throw new ArgumentException("unknown key " + key);
            }
        }
    }
}
