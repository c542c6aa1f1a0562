/*
 * Builds a padded card that shows a contact's Type (in bold), Name, Phone and Email, each bound by
 * property path to the current binding context through one shared converter found in the view's or
 * the application's resources.
 */
using Xamarin.Forms;

namespace altavel.Controls.TabbedMenu
{
    public partial class SiteDetailsView : ContentView
    {
        private View LoadDataTemplate()
        {
            // Resolved once and captured by the local function, so all four labels share the same
            // converter instance.
            var converter = (IValueConverter)FindStaticResource("EmptyValueConverter");

            Label CreateValueLabel(string path)
            {
                var label = new Label
                {
                    FontSize = 16,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.EndAndExpand
                };
                label.SetBinding(Label.TextProperty, new Binding(path, converter: converter));
                return label;
            }

            var typeLabel = CreateValueLabel("Type");
            typeLabel.FontAttributes = FontAttributes.Bold;

            var layout = new StackLayout { Padding = new Thickness(18) };
            layout.Children.Add(typeLabel);
            layout.Children.Add(CreateValueLabel("Name"));
            layout.Children.Add(CreateValueLabel("Phone"));
            layout.Children.Add(CreateValueLabel("Email"));
            return layout;
        }

        private object FindStaticResource(string key)
        {
            // Resources defined on this view take precedence; otherwise the lookup falls back to
            // application-wide resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
