/*
 * Builds data templates that show each bound item as text in a named resource color, looked up in
 * the page's resources before the application's.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace altavel.Views.ReportProductIssue.Internal
{
    public partial class ReportProductIssueInternalPage : BasePage
    {
        private DataTemplate CreateOrangeTextTemplate()
        {
            return CreateColoredTextTemplate(FindColorResource("DravevioOrange"));
        }

        private DataTemplate CreateRedTextTemplate()
        {
            return CreateColoredTextTemplate(FindColorResource("DravevioRed"));
        }

        private static DataTemplate CreateColoredTextTemplate(Color textColor)
        {
            // The factory runs once per displayed item, but the color was resolved when the
            // template was made, so later resource changes don't reach existing templates.
            return new DataTemplate(() =>
            {
                var label = new Label { TextColor = textColor };
                // The "." path binds the label's text to the item itself.
                label.SetBinding(Label.TextProperty, ".");

                var grid = new Grid();
                grid.Children.Add(label);
                return grid;
            });
        }

        private Color FindColorResource(string key)
        {
            // Page resources win over application resources with the same key; the cast fails if
            // the stored value isn't a Color.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (Color)value;
            }

            return (Color)Application.Current.Resources[key];
        }
    }
}
