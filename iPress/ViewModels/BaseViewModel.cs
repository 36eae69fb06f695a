/*
 * Base for view models. Title raises PropertyChanged on every set, IsBusy only when its value
 * actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace iPress.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        string title;
        public string Title
        {
            get { return title; }
            set { title = value; OnPropertyChanged(nameof(Title)); }
        }

        bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value)
                    return;
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the property name when called from a setter; both setters here
        /// pass it explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
