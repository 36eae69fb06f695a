/*
 * Wraps one Tool for its page. It forwards the tool's connection and name changes, adds HC08
 * readings to Records on the main thread, and turns each edit command into a prompt or
 * confirmation followed by a write to the tool. OnAppearingAsync connects with IsBusy set and only
 * logs failures, while a failed write is shown to the user as an alert rather than thrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using iPress.Models;
using iPress.Resx;
using iPress.Services;
using Xamarin.Forms;

namespace iPress.ViewModels
{
    public class ToolViewModel : BaseViewModel
    {
        public Tool Tool { get; }
        /// <summary>
        /// These fall back to empty values when no tool is set.
        /// </summary>
        public Guid Id => Tool?.Id ?? Guid.Empty;
        public string Name => Tool?.Name;
        public bool IsConnected => Tool?.IsConnected ?? false;

        /// <summary>
        /// The HC08 tool's readings, as they arrive.
        /// </summary>
        public ObservableCollection<RecordItemViewModel> Records { get; } = new ObservableCollection<RecordItemViewModel>();

        public Command ChangeNameCommand { get; }
        public Command DisconnectCommand { get; }
        public Command ChangeModelCommand { get; }
        public Command ChangeSnCommand { get; }
        public Command MaintainCommand { get; }
        public Command SetTimeCommand { get; }
        public Command ChangeServiceCountCommand { get; }
        public Command ChangeCountAllCommand { get; }
        public Command ChangeExpectForceCommand { get; }
        public Command ChangeRatedPresureCommand { get; }

        /// <summary>
        /// Every prompt and alert is shown on the current Shell.
        /// </summary>
        static Page Page => Shell.Current;

        /// <summary>
        /// Builds the commands only; they read Tool when run, so they need the constructor that
        /// takes a tool.
        /// </summary>
        public ToolViewModel()
        {
            ChangeNameCommand = new Command(async () =>
            {
                var name = await Page.PromptAsync(AppResources.Rename, initialValue: Name);
                // A cancelled or blank answer sends nothing; otherwise the name is trimmed before
                // it goes to the tool.
                if (!string.IsNullOrWhiteSpace(name))
                    await WriteAsync(() => Tool.SetNameAsync(name.Trim()));
            });
            DisconnectCommand = new Command(async () => await DisconnectAsync());
            ChangeModelCommand = new Command(async () =>
            {
                var model = await Page.PromptAsync(AppResources.Model, initialValue: Tool.Model);
                if (!string.IsNullOrWhiteSpace(model))
                    await WriteAsync(() => Tool.SetModelAsync(model.Trim()));
            });
            ChangeSnCommand = new Command(async () =>
            {
                var sn = await Page.PromptAsync(AppResources.SN, initialValue: Tool.Sn);
                if (!string.IsNullOrWhiteSpace(sn))
                    await WriteAsync(() => Tool.SetSnAsync(sn.Trim()));
            });
            MaintainCommand = new Command(async () =>
            {
                // The tool's maintenance is run only after the user confirms.
                if (await Page.AlartYesNoAsync(AppResources.Maintain))
                    await WriteAsync(() => Tool.MaintainAsync());
            });
            SetTimeCommand = new Command(async () =>
            {
                if (await Page.AlartYesNoAsync(AppResources.SetTime))
                    await WriteAsync(() => Tool.SetTimeAsync(DateTime.Now));
            });
            ChangeServiceCountCommand = new Command(async () =>
            {
                // OK is false on cancel or an invalid entry; the count must lie between 1 and
                // 1000000.
                var count = await Page.PromptIntAsync(AppResources.ServiceCount, initialValue: Tool.ServiceCount, min: 1, max: 1000000);
                if (count.OK)
                    await WriteAsync(() => Tool.SetServiceCountAsync(count.Result));
            });
            // Tool.Count is read when the prompt opens: a subtotal of 120 makes 120 the lowest
            // total accepted.
            ChangeCountAllCommand = new Command(async () =>
            {
                // The total cannot fall below the subtotal it includes.
                var count = await Page.PromptIntAsync(AppResources.Total, initialValue: Tool.AllCount, min: Tool.Count, max: 99999999);
                if (count.OK)
                    await WriteAsync(() => Tool.SetAllCountAsync(count.Result));
            });
            ChangeExpectForceCommand = new Command(async () =>
            {
                // The answer is in MPa between 0 and 100; SetExpectForceAsync rounds it to tenths,
                // so 12.34 is sent as 123.
                var force = await Page.PromptDoubleAsync(AppResources.ExpectedForce + " (MPa)", initialValue: Tool.ExpectForce, min: 0, max: 100);
                if (force.OK)
                    await WriteAsync(() => Tool.SetExpectForceAsync(force.Result));
            });
            ChangeRatedPresureCommand = new Command(async () =>
            {
                // The answer is in Bar, between 0 and 1000, sent as is.
                var presure = await Page.PromptIntAsync(AppResources.RatedPressure + " (Bar)", initialValue: Tool.RatedPresure, min: 0, max: 1000);
                if (presure.OK)
                    await WriteAsync(() => Tool.SetRatedPresureAsync(presure.Result));
            });
        }

        public ToolViewModel(Tool tool) : this()
        {
            Tool = tool;
            Tool.PropertyChanged += (s, e) =>
            {
                // An empty name, as raised after INFO, means that everything changed, so both are
                // raised again.
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(Tool.IsConnected) || e.PropertyName == nameof(Tool.Name))
                {
                    OnPropertyChanged(nameof(IsConnected));
                    OnPropertyChanged(nameof(Name));
                }
            };
            // Readings come from the Bluetooth callback, so the bound collection is changed on the
            // main thread.
            Tool.ReadingReceived += (s, r) => Device.BeginInvokeOnMainThread(() =>
                Records.Add(new RecordItemViewModel { Id = r.Id, Value = r.Value, Percent = r.Percent }));
        }

        /// <summary>
        /// Tool.UpdateName raises the change on the tool; Name here is raised as well for bindings
        /// on the view model.
        /// </summary>
        public void UpdateName()
        {
            Tool.UpdateName();
            OnPropertyChanged(nameof(Name));
        }

        /// <summary>
        /// Connects and reads the tool; busy meanwhile.
        /// </summary>
        public async Task OnAppearingAsync()
        {
            // With no tool there is nothing to connect.
            if (Tool == null)
                return;
            IsBusy = true;
            try
            {
                await Tool.ConnectAsync();
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogger>()?.Error($"{Name}: {ex.Message}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task DisconnectAsync()
        {
            if (Tool != null)
                await Tool.DisconnectAsync();
        }

        /// <summary>
        /// Any exception from a write becomes an alert with its message, such as the tool's ERR
        /// text.
        /// </summary>
        async Task WriteAsync(Func<Task> write)
        {
            try
            {
                await write();
            }
            catch (Exception ex)
            {
                await Page.AlartAsync(ex.Message);
            }
        }
    }
}
