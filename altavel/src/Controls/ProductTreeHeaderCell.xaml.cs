/*
 * A list cell with a bindable Name; setting Name to a non-blank value makes Container visible,
 * restores the height declared in XAML and asks the list to re-measure the cell.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductTreeHeaderCell : ViewCell
    {
        public static readonly BindableProperty NameProperty = BindableProperty.Create(
          propertyName: "Name",
          returnType: typeof(string),
          declaringType: typeof(ProductTreeHeaderCell),
          defaultValue: default(string),
          defaultBindingMode: BindingMode.OneWay,
          propertyChanged: NameChanged);

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public ProductTreeHeaderCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BindableProperty needs a static callback, so this forwards the new value to the instance
        /// handler; a value that is not a string arrives as null.
        /// </summary>
        private static void NameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ProductTreeHeaderCell).OnNameChanged(newValue as string);
        }

        void OnNameChanged(string name)
        {
            // Null, empty or whitespace names return early without hiding Container, so a cell
            // that is already shown stays shown.
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            Container.IsVisible = true;
            Height = -1;  //This will set height to initial height declared in xaml file of the control
            // Makes the containing list re-measure the cell so the new visibility and height take
            // effect.
            ForceUpdateSize();
        }
    }
}
