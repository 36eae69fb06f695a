/*
 * Table cell that shows a label and a picker side by side and keeps the picker's selection and the
 * bindable SelectedValue in step. Setting SelectedValue moves the picker through the
 * property-changed callback; a pick by the user writes the item back to SelectedValue, which the
 * two-way default carries to the bound source, and then raises SelectedIndexChanged. Label and
 * Title reach the label and picker through bindings whose source is the cell itself.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace iPress.Views
{
    /// <summary>
    /// A table cell with a label and a picker. SelectedIndexChanged is raised only when the user
    /// picks another item, not when SelectedValue is set.
    /// </summary>
    public class PickerCell : ViewCell
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(PickerCell));
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(PickerCell));
        /// <summary>
        /// The callback runs only when the value differs from the old one, and it sets the picker's
        /// item directly.
        /// </summary>
        public static readonly BindableProperty SelectedValueProperty = BindableProperty.Create(nameof(SelectedValue), typeof(string), typeof(PickerCell), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((PickerCell)bindable)._picker.SelectedItem = newValue);

        readonly Picker _picker;

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string SelectedValue
        {
            get => (string)GetValue(SelectedValueProperty);
            set => SetValue(SelectedValueProperty, value);
        }

        /// <summary>
        /// The picker's own list is exposed, so items added here appear in the picker at once.
        /// </summary>
        public IList<string> Items => _picker.Items;

        public event EventHandler SelectedIndexChanged;

        public PickerCell()
        {
            var label = new Label { VerticalOptions = LayoutOptions.Center };
            label.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding(nameof(Label), source: this));
            _picker = new Picker { HorizontalOptions = LayoutOptions.EndAndExpand };
            _picker.SetBinding(Picker.TitleProperty, new Binding(nameof(Title), source: this));
            _picker.SelectedIndexChanged += (s, e) =>
            {
                // Setting SelectedValue from code moves the picker and fires this handler, but the
                // two values are already equal, so the event is skipped and no loop starts.
                if (Equals(_picker.SelectedItem, SelectedValue))
                    return;
                // Writing back runs the property callback again with the same item, which leaves
                // the picker's selection unchanged.
                SelectedValue = (string)_picker.SelectedItem;
                SelectedIndexChanged?.Invoke(this, e);
            };
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 0),
                Children = { label, _picker }
            };
        }
    }
}
