/*
 * Lists tool records kept in the local database and lets the page delete them or open one's
 * offline force records. Loading replaces the whole list, and selection goes through SelectedTool,
 * which navigates and then resets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

using iPress.Models;
using iPress.Views;
using iPress.Services;

namespace iPress.ViewModels
{
    public class ToolInfoListViewModel : BaseViewModel
    {
        public ObservableCollection<ToolInfoViewModel> Items { get; } = new ObservableCollection<ToolInfoViewModel>();
        public Command LoadItemsCommand { get; }
        public Command DeleteCommand { get; }

        public ToolInfoListViewModel()
        {
            LoadItemsCommand = new Command(async () => await GetToolInfosAsync());
            DeleteCommand = new Command<ToolInfoViewModel>(OnDeleteAsync);
        }
        private async void OnDeleteAsync(ToolInfoViewModel item)
        {
            if (item == null)
                return;
            // The item leaves the list before the database delete is awaited, so the view updates
            // at once.
            Items.Remove(item);
            await (await ZendelorDatabase.Instance).DeleteToolInfoAsync(item.Tool.Id);
        }
        private async void OnItemSelectedAsync(ToolInfoViewModel item)
        {
            if (item == null)
                return;
            await Shell.Current.Navigation.PushAsync(new OffLineForceRecordPage(item));
        }

        public async Task GetToolInfosAsync()
        {
            try
            {
                IsBusy = true;

                Items.Clear();
                var tools = await (await ZendelorDatabase.Instance).GetToolInfoListAsync();
                foreach (var item in tools)
                    Items.Add(new ToolInfoViewModel(item));
            }
            catch (Exception ex)
            {
                // Load failures are only written to debug output; the list keeps whatever was
                // added before the failure.
                Debug.WriteLine(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        public ToolInfoViewModel SelectedTool
        {
            // Always reads null, and the setter raises a change, so the bound list clears its
            // highlight and the same tool can be picked again.
            get => null;
            set
            {
                OnPropertyChanged("SelectedTool");
                OnItemSelectedAsync(value);
            }
        }
    }
}
