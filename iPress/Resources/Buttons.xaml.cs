/*
 * Code-behind that loads the Buttons resource dictionary's XAML when constructed.
 */
using Xamarin.Forms;

namespace iPress.Resources
{
    public partial class Buttons : ResourceDictionary
    {
        public Buttons()
        {
            InitializeComponent();
        }
    }
}
