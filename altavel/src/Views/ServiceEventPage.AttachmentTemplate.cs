/*
 * Builds the row template for the attachments list: each row shows the item's name and converted
 * size, a download icon beside them and a separator below. Colours and the converter come from
 * FindResource, which checks page resources before application ones.
 */
using altavel.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    public partial class ServiceEventPage : BasePage
    {
        private DataTemplate CreateAttachmentTemplate()
        {
            // The factory runs for each row created, so every row gets its own controls and
            // bindings.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = (Color)FindResource("DRAVEVIOBlack")
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var sizeLabel = new Label
                {
                    FontSize = 12d,
                    TextColor = (Color)FindResource("BlackColor")
                };
                // The converter's output goes through the format string, so the label reads "Size:
                // " followed by it.
                sizeLabel.SetBinding(Label.TextProperty, new Binding("Size",
                    converter: (IValueConverter)FindResource("FileSizeConverter"),
                    stringFormat: "Size: {0:N}"));

                var infoLayout = new StackLayout
                {
                    Children = { nameLabel, sizeLabel }
                };
                Grid.SetColumn(infoLayout, 0);

                var downloadTap = new TapGestureRecognizer();
                // Source is the page, so the path reads the page's BindingContext rather than the
                // row item.
                downloadTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.DownloadAttachmentCommand", source: this));
                // "." binds the row item itself, telling the command which attachment to download.
                downloadTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var downloadImage = new Image
                {
                    HeightRequest = 25d,
                    WidthRequest = 25d,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Source = "ico_download.png"
                };
                downloadImage.GestureRecognizers.Add(downloadTap);
                Grid.SetColumn(downloadImage, 1);

                var grid = new Grid
                {
                    Margin = new Thickness(10d, 0d, 0d, 0d),
                    Padding = new Thickness(10d),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(.8, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) }
                    }
                };
                grid.Children.Add(infoLayout);
                grid.Children.Add(downloadImage);

                var separator = new Separator
                {
                    BackgroundColor = (Color)FindResource("DoubleLightGrayColor")
                };

                return new StackLayout
                {
                    Spacing = 1d,
                    Children = { grid, separator }
                };
            });
        }

        private object FindResource(string key)
        {
            // Page Resources may be null when none are defined; the check then falls through to
            // application scope.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
