/*
 * Code-behind for a XAML resource dictionary, whose constructor loads the entries defined in the
 * matching XAML.
 */
using Xamarin.Forms;

namespace iPress.Resources
{
    public partial class Labels : ResourceDictionary
    {
        public Labels()
        {
            InitializeComponent();
        }
    }
}
