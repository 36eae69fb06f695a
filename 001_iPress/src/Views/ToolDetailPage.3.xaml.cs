using iPress.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace iPress.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolDetailPage : ContentPage
    {
        /// <summary>
        /// Parameterless constructor; this file never sets BindingContext.
        /// </summary>
        public ToolDetailPage()
        {
            // Builds the compiled XAML tree; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
