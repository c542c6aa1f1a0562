/*
 * Builds a list row in code: a grey, wrapping Name label above a horizontal pair of the bold Value
 * and its Unit, each label bound by path to the property of that name on the row's item.
 */
using Xamarin.Forms;

namespace altavel.Views.Products.Popups
{
    /// <summary>
    /// Row of the technical details list: the detail's Name, and its Value followed by its Unit.
    /// </summary>
    public class TechnicalDetailsCell : ViewCell
    {
        public TechnicalDetailsCell()
        {
            var name = new Label
            {
                FontSize = 14,
                TextColor = Color.FromHex("#6E6E6E"),
                LineBreakMode = LineBreakMode.WordWrap
            };
            name.SetBinding(Label.TextProperty, "Name");

            var value = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.WordWrap
            };
            value.SetBinding(Label.TextProperty, "Value");

            var unit = new Label
            {
                FontSize = 15,
                TextColor = Color.Black
            };
            unit.SetBinding(Label.TextProperty, "Unit");

            // The outer stack puts Name 2 units above the Value and Unit pair, the inner stack
            // sets Unit 4 units right of Value, and the padding is 10 left and right, 6 top and
            // bottom.
            View = new StackLayout
            {
                Padding = new Thickness(10, 6),
                Spacing = 2,
                Children =
                {
                    name,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 4,
                        Children = { value, unit }
                    }
                }
            };
        }
    }
}
