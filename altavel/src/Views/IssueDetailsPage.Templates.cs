using altavel.Controls;
using Xamarin.Forms;

namespace altavel.Views
{
    /// <summary>
    /// Item templates of the hand-written InitializeComponent (IssueDetailsPage.InitializeComponent.cs), in the shape
    /// XamlC generates: the page sets parentValues (the template and its ancestors, nearest first)
    /// and root, then uses LoadDataTemplate as the template's factory.
    /// </summary>
    public partial class IssueDetailsPage
    {
        /// <summary>
        /// One message of the issue (IssueDetailsOutput.InstallationIssueMessage): its text in
        /// bold and its type, over a separator line.
        /// </summary>
        private sealed class MessageItemTemplate : IssueItemTemplateBase
        {
            internal object LoadDataTemplate()
            {
                var messageLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = FindColor("BlackColor")
                };
                messageLabel.SetBinding(Label.TextProperty, "Message");

                var typeLabel = new Label
                {
                    FontSize = 16,
                    TextColor = FindColor("BlackColor")
                };
                typeLabel.SetBinding(Label.TextProperty, "Type");

                var details = new StackLayout
                {
                    Padding = new Thickness(12, 8),
                    VerticalOptions = LayoutOptions.Center,
                    Children = { messageLabel, typeLabel }
                };

                var grid = new Grid { Padding = new Thickness(8) };
                grid.Children.Add(details);

                return new StackLayout
                {
                    Spacing = 1,
                    Children =
                    {
                        grid,
                        new Separator { BackgroundColor = FindColor("DoubleLightGrayColor") }
                    }
                };
            }
        }

        /// <summary>
        /// One attachment of the issue (IssueOutput.Attachment): its name and size, and a download
        /// icon. Tapping the row or the icon runs the page's DownloadAttachmentIssueCommand with
        /// the attachment.
        /// </summary>
        private sealed class AttachmentItemTemplate : IssueItemTemplateBase
        {
            internal object LoadDataTemplate()
            {
                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = FindColor("DRAVEVIOBlack")
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var sizeLabel = new Label
                {
                    FontSize = 12,
                    TextColor = FindColor("BlackColor")
                };
                sizeLabel.SetBinding(Label.TextProperty, new Binding("Size",
                    converter: FindResource("FileSizeConverter") as IValueConverter,
                    stringFormat: "Size: {0}"));

                var text = new StackLayout
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    Children = { nameLabel, sizeLabel }
                };
                Grid.SetColumn(text, 0);

                var downloadImage = new Image
                {
                    HeightRequest = 25,
                    WidthRequest = 25,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Source = ImageSource.FromFile("ico_download.png")
                };
                Grid.SetColumn(downloadImage, 1);
                downloadImage.GestureRecognizers.Add(CreateDownloadTap());

                var grid = new Grid { Padding = new Thickness(10) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.8, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });
                grid.Children.Add(text);
                grid.Children.Add(downloadImage);

                var item = new StackLayout { Spacing = 1, Children = { grid } };
                item.GestureRecognizers.Add(CreateDownloadTap());
                return item;
            }

            private TapGestureRecognizer CreateDownloadTap()
            {
                var tap = new TapGestureRecognizer();
                // The command is the page view model's; the row's attachment is the parameter.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DownloadAttachmentIssueCommand", source: root));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                return tap;
            }
        }

        private abstract class IssueItemTemplateBase
        {
            internal object[] parentValues;
            internal IssueDetailsPage root;

            protected Color FindColor(string key) => FindResource(key) is Color color ? color : Color.Default;

            /// <summary>
            /// A resource as {StaticResource} finds it: in the nearest ancestor (parentValues) that
            /// defines the key, else in the application's resources; null when none does.
            /// </summary>
            protected object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var ancestor in parentValues)
                    {
                        if (ancestor is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                var appResources = Application.Current?.Resources;
                if (appResources != null && appResources.TryGetValue(key, out var appValue))
                    return appValue;

                return null;
            }
        }
    }
}
