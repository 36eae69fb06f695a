using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using iPress.Models;
using iPress.ViewModels;

namespace iPress.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolDetailV0Page : ContentPage
    {
        public ToolDetailV0Page()
        {
            StyleId = "ToolDetailV0Page";
            // lstDatas exists only after InitializeComponent, so the template is assigned
            // afterwards.
            InitializeComponent();
            LoadDataTemplate();
            BindingContext = new ToolDetailV0ViewModel();

            StyleId = "ToolDetailV0Page";
        }

        private void LoadDataTemplate()
        {
            // The factory runs once per cell, so each row gets its own views and its own trigger
            // instance. The resource keys must exist in the application resources, or the indexer
            // throws when a row is built.
            lstDatas.ItemTemplate = new DataTemplate(() =>
            {
                var viewCell = new ViewCell();

                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = (Color)Application.Current.Resources["LightGreenColor"]
                };

                Label label = new Label
                {
                    Style = (Style)Application.Current.Resources["headerLabel"]
                };
                // Id 7 displays as "ID7".
                label.SetBinding(Label.TextProperty, new Binding("Id", stringFormat: "ID{0}"));
                stack.Children.Add(label);

                ProgressBar progress = new ProgressBar
                {
                    BackgroundColor = (Color)Application.Current.Resources["DarkGreenColor"],
                    ProgressColor = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                // ProgressBar takes 0 to 1, so Percent 0.45 fills 45% of the bar. Values outside
                // that range are clamped.
                progress.SetBinding(ProgressBar.ProgressProperty, new Binding("Percent"));
                progress.SetValue(VisualElement.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                // The bar stays white by default and turns red while IsOK matches false. The
                // trigger reverts the colour when IsOK changes back.
                DataTrigger trigger = new DataTrigger(typeof(ProgressBar))
                {
                    Binding = new Binding("IsOK"),
                    Value = "false"
                };
                trigger.Setters.Add(new Setter
                {
                    Property = ProgressBar.ProgressColorProperty,
                    Value = Color.Red
                });
                progress.Triggers.Add(trigger);
                stack.Children.Add(progress);

                label = new Label
                {
                    Style = (Style)Application.Current.Resources["valueLabel"]
                };
                label.SetBinding(Label.TextProperty, new Binding("ValueString"));
                // With End alignment, the value text sits at the right edge while the bar fills
                // the space between the labels.
                label.SetValue(VisualElement.HorizontalOptionsProperty, LayoutOptions.End);
                stack.Children.Add(label);

                viewCell.View = stack;
                return viewCell;
            });
        }
    }
}
