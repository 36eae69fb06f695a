/*
 * Code-behind that loads the Convertes resource dictionary's XAML when constructed.
 */
using Xamarin.Forms;

namespace iPress.Resources
{
    public partial class Convertes : ResourceDictionary
    {
        public Convertes()
        {
            InitializeComponent();
        }
    }
}
