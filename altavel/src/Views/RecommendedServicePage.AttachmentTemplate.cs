/*
 * Builds the row template for a page's attachment list: each row shows the item's name and
 * converted size beside a download icon, with a separator below. Tapping the row or the icon runs
 * DownloadAttachmentRSCommand, taken from the binding context of the element named "current", and
 * passes the row's own item as the parameter. This way the command lives on the page model rather
 * than on each attachment.
 */
using altavel.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
namespace altavel.Views
{
    public partial class RecommendedServicePage : BasePage
    {
        private DataTemplate CreateAttachmentTemplate()
        {
            return new DataTemplate(() =>
            {
                // The lookup sits inside the factory, so it runs once for each row created. The
                // command bindings below use this element as their source because a row's own
                // BindingContext is the attachment item, not the page model.
                var current = FindByName("current");

                var root = new StackLayout { Spacing = 1 };
                var rowTap = new TapGestureRecognizer();
                rowTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.DownloadAttachmentRSCommand", source: current));
                // The "." path binds the parameter to the whole attachment item, so the command
                // receives the attachment that was tapped.
                rowTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                root.GestureRecognizers.Add(rowTap);

                var grid = new Grid
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    Padding = new Thickness(10)
                };
                // The .8 and .2 star sizes split the grid's width 4:1. For example, 200 units of
                // available width give 160 to the details and 40 to the icon.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.8, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });

                var details = new StackLayout();
                Grid.SetColumn(details, 0);

                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = (Color)FindTemplateResource("DRAVEVIOBlack")
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                details.Children.Add(nameLabel);

                var sizeLabel = new Label
                {
                    FontSize = 12,
                    TextColor = (Color)FindTemplateResource("BlackColor")
                };
                // The FileSizeConverter result is passed through the "Size: {0:N}" format before
                // it is displayed.
                sizeLabel.SetBinding(Label.TextProperty, new Binding("Size",
                    converter: (IValueConverter)FindTemplateResource("FileSizeConverter"),
                    stringFormat: "Size: {0:N}"));
                details.Children.Add(sizeLabel);

                grid.Children.Add(details);

                var downloadImage = new Image
                {
                    HeightRequest = 25,
                    WidthRequest = 25,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Source = "ico_download.png"
                };
                Grid.SetColumn(downloadImage, 1);
                // The icon gets its own recognizer with the same bindings as the row, so tapping
                // it also triggers the download.
                var imageTap = new TapGestureRecognizer();
                imageTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.DownloadAttachmentRSCommand", source: current));
                imageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                downloadImage.GestureRecognizers.Add(imageTap);
                grid.Children.Add(downloadImage);

                root.Children.Add(grid);

                var separator = new Separator
                {
                    BackgroundColor = (Color)FindTemplateResource("DoubleLightGrayColor")
                };
                root.Children.Add(separator);

                return root;
            });
        }

    }
}
