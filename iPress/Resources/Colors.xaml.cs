/*
 * Code-behind that loads the Colors resource dictionary's XAML when constructed.
 */
using Xamarin.Forms;

namespace iPress.Resources
{
    public partial class Colors : ResourceDictionary
    {
        public Colors()
        {
            InitializeComponent();
        }
    }
}
