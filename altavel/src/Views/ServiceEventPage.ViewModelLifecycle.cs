/*
 * Shows a service event: the constructor binds a ServiceEventViewModel built from the given model,
 * then builds in code the row template for the panel's attachment list. Each row shows the item's
 * name and formatted size, plus a download icon whose tap runs the page view model's
 * DownloadAttachmentCommand with that row's item. OnAppearing runs the refresh command each time
 * the page shows, and OnDisappearing awaits the view model's Cancel.
 */
using System;
using altavel.Constants;
using altavel.Controls;
using altavel.Dialogs.ViewModles;
using altavel.Interfaces;
using altavel.Models;
using altavel.Resources;
using altavel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceEventPage : BasePage
    {
        public ServiceEventViewModel viewModle;

        public ServiceEventPage(ServiceEvent model)
        {
            InitializeComponent();

            // The field and the BindingContext refer to the same instance, so the lifecycle
            // overrides act on the view model the XAML bindings read.
            BindingContext = viewModle = new ServiceEventViewModel(model);

            panel.DataTemplate = new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(10, 0,0,0),
                    Padding = new Thickness(10)
                };

                // The 0.8 and 0.2 star widths split the row 80/20 between the text column and the
                // icon column.
                var colum1 = new ColumnDefinition
                {
                    Width = new GridLength(.8, GridUnitType.Star)
                };
                grid.ColumnDefinitions.Add(colum1);

                var colum2 = new ColumnDefinition
                {
                    Width = new GridLength(.2, GridUnitType.Star)
                };
                grid.ColumnDefinitions.Add(colum2);

                var stackLayout1 = new StackLayout
                {
                    Spacing = 1
                };
                Grid.SetColumn(stackLayout1, 0);

                var label1 = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = (Color)Application.Current.Resources["DRAVEVIOBlack"]
                };
                label1.SetBinding(Label.TextProperty, new Binding("Name"));
                stackLayout1.Children.Add(label1);

                var label2 = new Label
                {
                    FontSize= 12,
                    TextColor = (Color)Application.Current.Resources["BlackColor"]
                };
                // Size goes through the FileSizeConverter resource first, and the converted value
                // is then placed into the "Size: {0:N}" format.
                label2.SetBinding(Label.TextProperty, new Binding("Size", stringFormat: "Size: {0:N}", converter: (IValueConverter)Application.Current.Resources["FileSizeConverter"]));
                stackLayout1.Children.Add(label2);


                grid.Children.Add(stackLayout1);

                var image = new Image
                {
                    WidthRequest = 25,
                    HeightRequest = 25,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Source="ico_download.png"
                };
                Grid.SetColumn(image, 1);
                
                var gestureReconizer = new TapGestureRecognizer();
                // Inside the template the BindingContext is the row item, so the command is read
                // from currentView's BindingContext instead of the row's.
                gestureReconizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DownloadAttachmentCommand", source: currentView));
                // The "." path passes the row's own item as the command parameter, which tells the
                // command which attachment to download.
                gestureReconizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                image.GestureRecognizers.Add(gestureReconizer);
                grid.Children.Add(image);

                var separator = new Separator
                {
                    BackgroundColor = (Color)Application.Current.Resources["DoubleLightGrayColor"],
                };
                
                // The separator sits under the grid in a wrapper stack, so it spans the full row
                // width.
                return new StackLayout
                {
                    Spacing = 1,
                    Children =
                    {
                        grid,
                        separator
                    }
                };
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Refresh runs on every appearance, including a return from another page, and is
            // skipped while the command reports it cannot execute.
            if (viewModle != null && viewModle.RefreshDataCommand.CanExecute(null))
            {
                viewModle.RefreshDataCommand.Execute(null);
            }
        }

        protected async override void OnDisappearing()
        {
            // Base handling runs first; because the method is async void, the page's removal does
            // not wait for Cancel to finish.
            base.OnDisappearing();
            if (viewModle != null)
                await viewModle.Cancel();
        }
    }
}
