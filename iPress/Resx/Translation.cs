using System.ComponentModel;

namespace iPress.Resx
{
    /// <summary>
    /// Texts that bindings read from AppResources; RaiseLanguageChanged refreshes them after a
    /// language switch.
    /// </summary>
    public class Translation : INotifyPropertyChanged
    {
        public static Translation Instance { get; } = new Translation();

        public string Tools => AppResources.Tools;
        public string Setup => AppResources.Setup;
        public string About => AppResources.About;
        public string Language => AppResources.Language;
        public string PresureUnit => AppResources.PresureUnit;

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaiseLanguageChanged()
        {
            // An empty name tells every binding that all properties changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
