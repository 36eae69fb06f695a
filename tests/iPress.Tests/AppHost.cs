using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using iPress.Droid;
using iPress.Models;
using SQLite;
using Plugin.BLE;
using Plugin.BLE.Simulation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iPress.Tests
{
    /// <summary>
    /// Starts the app as Android does, through MainActivity, with its data in a temporary folder.
    /// </summary>
    static class AppHost
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseTemporaryDataFolder()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "ipress-tests-" + Guid.NewGuid().ToString("N")));
        }

        public static MainActivity Start()
        {
            // Tools that earlier tests left connected are let go, as when the app is closed.
            foreach (var tool in Radio.Devices)
                Radio.DisconnectDeviceAsync(tool);
            Dialogs.Answers.Clear();
            Dialogs.Shown.Clear();
            var activity = new MainActivity();
            activity.Create();
            return activity;
        }

        /// <summary>
        /// The app's database, opened beside the app, as someone who puts rows there would.
        /// </summary>
        public static async Task<SQLiteAsyncConnection> Database()
        {
            var db = new SQLiteAsyncConnection(Services.Constants.DatabasePath);
            await db.CreateTablesAsync<LoginInfo, ToolInfo, ToolForceRecord>();
            return db;
        }

        public static SimulatedRadio Radio => (SimulatedRadio)CrossBluetoothLE.Current;

        /// <summary>
        /// A new simulated tool in range, with its own name, SN and history of allCount crimps.
        /// </summary>
        public static SimulatedTool AddTool(string kind = "V1", int allCount = 45)
        {
            var sn = Guid.NewGuid().ToString("N").Substring(0, 8);
            var tool = new SimulatedTool
            {
                Name = "T-" + sn,
                Kind = kind,
                Model = "ZP-300",
                Sn = sn,
                HardVersion = "H1",
                SoftVersion = "S1",
                PcbCount = allCount,
                AllCount = allCount,
                Count = allCount,
                ServiceCount = 5000,
                HasSensor = true,
                ExpectForce = 700,
                RatedPresure = 700,
                Power = 77
            };
            Radio.Add(tool);
            return tool;
        }

        /// <summary>
        /// Forgets the loaded settings, as a restarted app does.
        /// </summary>
        public static void ReloadSettings()
        {
            typeof(Services.Settings).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public static async Task Until(Func<bool> condition, int milliseconds = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                await Task.Delay(20);
            }
        }

        public static T Shown<T>(this MainActivity activity) where T : Page => activity.CurrentPage as T;

        public static void Click(this Page page, int toolbarItem) => ((IMenuItemController)page.ToolbarItems[toolbarItem]).Activate();

        public static void Click(this Button button) => ((IButtonController)button).SendClicked();
    }
}
