/*
 * Shows the content assigned to ChildContent inside a master-detail page and keeps the view
 * model's overlay shadow flag in step with whether the master pane is open. Appearing and
 * disappearing are forwarded to the view model, attaching or detaching that sync handler, and on
 * iPad swipe gestures are disabled for two map view models.
 */
using altavel.Controls;
using altavel.ViewModels;
using altavel.ViewModels.Base;
using altavel.ViewModels.Sites.Internal;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ContentProperty(nameof(ChildContent))]
    public partial class BasePage : MasterDetailPage
    {
        public BasePage()
        {
            InitializeComponent();
            IsPresentedChanged += OnPresentedChanged;
        }

        private void OnPresentedChanged(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.IsOverlayShadowVisible = IsPresented;
            });
        }

        public View ChildContent
        {
            get => viewPlaceholder.Content;
            set => viewPlaceholder.Content = value;
        }

        /// <summary>
        /// Null when the binding context is some other type; the appearance and gesture code guard
        /// against that.
        /// </summary>
        private BasePageViewModel ViewModel => BindingContext as BasePageViewModel;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing first keeps exactly one subscription, since the constructor already
            // attached it and the page may appear repeatedly.
            IsPresentedChanged -= OnPresentedChanged;
            IsPresentedChanged += OnPresentedChanged;
            ViewModel?.OnAppearing();
            BlockMasterSwipeOnIPad();
        }

        private void BlockMasterSwipeOnIPad()
        {
            if (ViewModel == null) return;
            // Only iOS tablets change the gesture setting; other platforms keep whatever value is
            // already set.
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet)
            {
                if (ViewModel is SitesMapInternalViewModel || ViewModel is SelectFromMapViewModel)
                {
                    IsGestureEnabled = false;
                }
                else
                {
                    IsGestureEnabled = true;
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel?.OnDisappearing();
            // Detaching stops shadow updates while the page is hidden; OnAppearing attaches the
            // handler again.
            IsPresentedChanged -= OnPresentedChanged;
        }
    }
}
