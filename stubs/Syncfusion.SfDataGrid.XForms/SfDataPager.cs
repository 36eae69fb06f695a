// Replacement for Syncfusion's SfDataPager (not served): it pages its source for real; PagedSource
// holds the records of the current page. No renderer draws its buttons.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms.DataPager
{
    public enum ButtonShape
    {
        Circle,
        Rectangle
    }

    public class SfDataPager : View
    {
        static readonly BindablePropertyKey PagedSourcePropertyKey = BindableProperty.CreateReadOnly(nameof(PagedSource), typeof(IEnumerable), typeof(SfDataPager), null);
        public static readonly BindableProperty PagedSourceProperty = PagedSourcePropertyKey.BindableProperty;

        IEnumerable source;
        int pageSize = 10;

        public IEnumerable Source
        {
            get => source;
            set
            {
                source = value;
                PageIndex = 0;
                Refresh();
            }
        }

        public int PageSize
        {
            get => pageSize;
            set
            {
                pageSize = value;
                Refresh();
            }
        }

        /// <summary>
        /// The number of pages the buttons offer.
        /// </summary>
        public int PageCount { get; set; }
        public int NumericButtonCount { get; set; }
        public ButtonShape ButtonShape { get; set; }
        public int PageIndex { get; private set; }

        public IEnumerable PagedSource => (IEnumerable)GetValue(PagedSourceProperty);

        /// <summary>
        /// What tapping a page's button does; a page the buttons do not offer is ignored.
        /// </summary>
        public bool MoveToPage(int pageIndex)
        {
            if (pageIndex < 0 || pageIndex >= PageCount)
                return false;
            PageIndex = pageIndex;
            Refresh();
            return true;
        }

        void Refresh()
        {
            SetValue(PagedSourcePropertyKey, source?.Cast<object>().Skip(PageIndex * pageSize).Take(pageSize).ToList());
        }
    }
}
