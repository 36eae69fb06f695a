/*
 * Exposes app settings to the setup page, reading and writing the shared Settings instance. Each
 * setter acts only when the value really changes: it stores the value, persists the settings at
 * once and raises its own change notification. The language setter also switches the UI culture.
 */
using iPress.Resx;
using iPress.Services;
using Xamarin.Forms;

namespace iPress.ViewModels
{
    public class SetupViewModel : BaseViewModel
    {
        Settings _setting;

        public SetupViewModel()
        {
            _setting = Settings.Instance;
        }

        public string Language
        {
            get { return _setting.Language; }
            set
            {
                if (value != _setting.Language)
                {
                    _setting.Language = value;
                    Settings.Save();
                    OnPropertyChanged(nameof(Language));
                    // The language is stored by its display name, which maps to a culture for both
                    // the thread's UI culture and the resource lookup. An unknown name clears
                    // AppResources.Culture so resources follow the current UI culture, which stays
                    // unchanged.
                    switch (value)
                    {
                        case "English":
                            var lang1 = new System.Globalization.CultureInfo("en-US");
                            System.Globalization.CultureInfo.CurrentUICulture = lang1;
                            AppResources.Culture = lang1;
                            break;
                        case "简体中文":
                            var lang2 = new System.Globalization.CultureInfo("zh-CN");
                            System.Globalization.CultureInfo.CurrentUICulture = lang2;
                            AppResources.Culture = lang2;
                            break;
                        case "한국어":
                            var lang3 = new System.Globalization.CultureInfo("ko-KR");
                            System.Globalization.CultureInfo.CurrentUICulture = lang3;
                            AppResources.Culture = lang3;
                            break;
                        default:
                            AppResources.Culture = null;
                            break;
                    }
                    // Raised last, after the culture change above, so listeners read text in the
                    // new language.
                    Translation.Instance.RaiseLanguageChanged();
                }
            }
        }
        public string PresureUnit
        {
            get { return _setting.PresureUnit; }
            set
            {
                if (value != _setting.PresureUnit)
                {
                    // Other view models compare this value with "Bar" on each read; any other
                    // value shows MPa.
                    _setting.PresureUnit = value;
                    Settings.Save();
                    OnPropertyChanged(nameof(PresureUnit));
                }
            }
        }

        public bool SyncAllForce
        {
            get { return _setting.SyncAllForce; }
            set
            {
                if (value != _setting.SyncAllForce)
                {
                    _setting.SyncAllForce = value;
                    Settings.Save();
                    OnPropertyChanged(nameof(SyncAllForce));
                }
            }
        }
    }
}
