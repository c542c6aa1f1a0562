/*
 * Builds, in code, the item template for a list of recommended-service attachments.
 * CreateRecommendedServiceTemplate hands LoadRecommendedServiceItem to a DataTemplate, which calls
 * it once per displayed item to build a fresh view tree. Each row shows the item's Name and
 * converted Size beside a download icon, with a separator below. Colors and the size converter
 * come from FindTemplateResource, which checks the page's resources before the application's.
 */
namespace altavel.Views {
    using Xamarin.Forms;
    
    
    /// <summary>
    ///RecommendedServicePage
    /// </summary>
    public partial class RecommendedServicePage : global::altavel.Views.BasePage {

        private DataTemplate CreateRecommendedServiceTemplate() {
            return new DataTemplate(LoadRecommendedServiceItem);
        }

        private object LoadRecommendedServiceItem() {
            var item = new StackLayout { Spacing = 1 };

            var itemTap = new TapGestureRecognizer();
            // The binding source is the element named "current", so the command is read from that
            // element's BindingContext, not from the row's item. The parameter binding on the next
            // line passes the row's own item to the command.
            itemTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.DownloadAttachmentRSCommand", source: this.FindByName<object>("current")));
            itemTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            item.GestureRecognizers.Add(itemTap);

            var grid = new Grid { Padding = new Thickness(10) };
            // Star widths split the row 80/20, with the text in column 0 and the icon in column 1.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.8, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });

            var textStack = new StackLayout { Margin = new Thickness(10, 0, 0, 0) };
            Grid.SetColumn(textStack, 0);

            var nameLabel = new Label {
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)FindTemplateResource("DRAVEVIOBlack")
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            textStack.Children.Add(nameLabel);

            var sizeLabel = new Label {
                FontSize = 12,
                TextColor = (Color)FindTemplateResource("BlackColor")
            };
            // The converter's result is inserted into the "Size: {0:N}" format string before it is
            // shown.
            sizeLabel.SetBinding(Label.TextProperty,
                new Binding("Size", converter: (IValueConverter)FindTemplateResource("FileSizeConverter"), stringFormat: "Size: {0:N}"));
            textStack.Children.Add(sizeLabel);

            grid.Children.Add(textStack);

            var downloadImage = new Image {
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.Center,
                Source = "ico_download.png",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25
            };
            Grid.SetColumn(downloadImage, 1);

            // The icon gets its own recognizer with the same command and parameter as the whole
            // row.
            var imageTap = new TapGestureRecognizer();
            imageTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.DownloadAttachmentRSCommand", source: this.FindByName<object>("current")));
            imageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            downloadImage.GestureRecognizers.Add(imageTap);

            grid.Children.Add(downloadImage);
            item.Children.Add(grid);

            var separator = new global::altavel.Controls.Separator {
                BackgroundColor = (Color)FindTemplateResource("DoubleLightGrayColor")
            };
            item.Children.Add(separator);

            return item;
        }

        /// <summary>
        /// Page resources win over application resources that have the same key, and null comes
        /// back when neither holds it.
        /// </summary>
        private object FindTemplateResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
