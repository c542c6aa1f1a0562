/*
 * Connects the issue details page's issue and buffer photo buttons to their handlers and builds
 * the row template for attachments in code. The constructor sets up the navigation bar and
 * subscribes the four handlers. Tapping a photo pushes a ViewImagePage showing the bound image,
 * and tapping download saves the image through DescargarPicture and tries to open the saved file.
 * CreateAttachmentTemplate gets its colours and converter from FindTemplateResource, which checks
 * the page's resources before the application's. Every handler catches exceptions, logs them and
 * shows an error dialog.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using altavel.Models;
using altavel.Models.Master_Detail;
using altavel.Core.Services.Intefaces;
using altavel.Models.Reports;
using altavel.Core.Services.Implementation;
using altavel.Core.Services;
using BufferActual = altavel.Models.Buffer;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/IssueDetailsPage.xaml")]
    public partial class IssueDetailsPage : BasePage
    {
        public IssueDetailsPage()
        {
            InitializeComponent();
            // The logo image takes the place of the title text, and the back button is hidden, so
            // this page offers no back arrow of its own.
            NavigationPage.SetTitleView(this, LogoImage);
            NavigationPage.SetHasBackButton(this, false);

            // These subscriptions come after InitializeComponent because the photo buttons are
            // created from the XAML there.
            IssuePhotosButton.DownloadTapped += IssuePhotosButton_DownloadTapped;
            IssuePhotosButton.PhotoTapped += ViewIssuePhotosButton_PhotoTapped;
            BufferPhotosButton.DownloadTapped += BufferPhotosButton_DownloadTapped;
            BufferPhotosButton.PhotoTapped += ViewBufferPhotosButton_PhotoTapped;
        }

        private DataTemplate CreateAttachmentTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemLayout = new StackLayout { Spacing = 1 };

                var itemTap = new TapGestureRecognizer();
                // The command is looked up on the BindingContext of current, while the "." binding
                // passes the row's own item as the parameter. The row tap and the download icon
                // tap below therefore run the same command with the same attachment.
                itemTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DownloadAttachmentIssueCommand", source: current));
                itemTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                itemLayout.GestureRecognizers.Add(itemTap);

                var grid = new Grid { Padding = new Thickness(10) };
                // Star widths of .8 and .2 split the row 80/20 between the text column and the
                // download icon column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.8, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });

                var textLayout = new StackLayout { Margin = new Thickness(10, 0, 0, 0) };
                Grid.SetColumn(textLayout, 0);

                var nameLabel = new Label { FontAttributes = FontAttributes.Bold };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                // FindTemplateResource returns object, so a key whose value is not a Color fails
                // at this cast.
                nameLabel.TextColor = (Color)FindTemplateResource("DRAVEVIOBlack");
                textLayout.Children.Add(nameLabel);

                var sizeLabel = new Label { FontSize = 12 };
                // The raw Size value goes through FileSizeConverter before it is placed into the
                // "Size: ..." format.
                sizeLabel.SetBinding(Label.TextProperty, new Binding("Size", converter: (IValueConverter)FindTemplateResource("FileSizeConverter"), stringFormat: "Size: {0:N}"));
                sizeLabel.TextColor = (Color)FindTemplateResource("BlackColor");
                textLayout.Children.Add(sizeLabel);

                grid.Children.Add(textLayout);

                var downloadImage = new Image
                {
                    HeightRequest = 25,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = ImageSource.FromFile("ico_download.png"),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 25
                };
                Grid.SetColumn(downloadImage, 1);

                var downloadTap = new TapGestureRecognizer();
                downloadTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DownloadAttachmentIssueCommand", source: current));
                downloadTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                downloadImage.GestureRecognizers.Add(downloadTap);

                grid.Children.Add(downloadImage);
                itemLayout.Children.Add(grid);

                return itemLayout;
            });
        }

        private object FindTemplateResource(string key)
        {
            // Page-level resources are checked first, so an entry with the same key here takes
            // precedence over the application-wide one.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }

        private void ViewIssuePhotosButton_PhotoTapped(object sender, EventArgs e)
        {
            try
            {
                // Both casts throw if the sender or its context has another type, and the catch
                // block then logs the error and shows it.
                Application.Current.MainPage.Navigation.PushAsync(new ViewImagePage(((IssueImageData)((Button)sender).BindingContext).Image));
            }
            catch (Exception ex) { ex.HandlerLog(); ShowDialogException(ex); }
        }

        private void BufferPhotosButton_DownloadTapped(object sender, EventArgs e)
        {
            try
            {
                // The as cast gives null for any other context type, and the data.Image access
                // below then throws into the catch block.
                var data = ((Button)sender).BindingContext as BufferImageData;

                // The text of the BufferId label is used as the download's file name part.
                var image = BufferActual.DescargarPicture(data.Image, sender, e, $"{BufferId.Text}");

                // Result blocks until the download task has finished and rethrows its failure into
                // the catch block.
                image.Result.TryToOpenFile();
                (BindingContext as IssueDetailsPageModel).OpenBufferImage(image.Result);

                // OpenBufferImage runs again only if the user accepts the dialog. Declining just
                // returns.
                if (ShowDialog(AppResources.txtImagenDownloadTitle, AppResources.txtMensajeDownload, AppResources.btnAceptar, AppResources.btnNo))
                {
                    (BindingContext as IssueDetailsPageModel).OpenBufferImage(image.Result);
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                ex.HandlerLog();
                ShowDialogException(ex);

            }
        }

        private void ViewBufferPhotosButton_PhotoTapped(object sender, EventArgs e)
        {
            try
            {
                Application.Current.MainPage.Navigation.PushAsync(new ViewImagePage(((BufferImageData)((Button)sender).BindingContext).Image));
            }
            catch (Exception ex) { ex.HandlerLog(); ShowDialogException(ex); }
        }

        private void IssuePhotosButton_DownloadTapped(object sender, EventArgs e)
        {
            try
            {
                var data = ((Button)sender).BindingContext as IssueImageData;

                // The name is DeviceName, an underscore, then UserLastName and Identificador
                // joined with nothing between them, so "Tab1", "Ruiz" and "42" give "Tab1_Ruiz42".
                var image = Issue.DescargarPicture(data.Image, sender, e, $"{Issue.DeviceName}" + "_" + $"{Issue.UserLastName}"+$"{Issue.Identificador}");

                image.Result.TryToOpenFile();
            }
            catch (Exception ex)
            {
                // Download or open failures are logged and shown to the user, and the page stays
                // as it is.
                ex.HandlerLog();
                ShowDialogException(ex);

            }
        }
    }
}
