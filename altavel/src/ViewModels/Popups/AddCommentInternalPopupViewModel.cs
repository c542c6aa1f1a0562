/*
 * Collects a free-text internal comment for one product and submits it through the product
 * service. Init stores the product id from the navigation data, and AddCommentCommand reads it
 * later. The submit path runs in this order: check length, call the service while a loading dialog
 * shows, then handle the response. A Code of "2" logs a detailed event and closes the popup,
 * passing ProductDetailsViewModel.AddedEvent.CommentAdded back. A null result shows a connectivity
 * warning toast. Any other result shows the service's Description as a toast.
 */
using Acr.UserDialogs;
using altavel.Controls;
using altavel.Models.Api.Product.Output.Internal;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace altavel.ViewModels.Popups
{
    public class AddCommentInternalPopupViewModel : BasePageViewModel
    {
        private readonly IProductService _productService;
        private readonly IUserDialogs _userDialogs;
        private string _comment;
        /// <summary>
        /// Set only by Init. The submit call reads it together with UserEmail from the base view
        /// model.
        /// </summary>
        private string _currentProductId;

        public AddCommentInternalPopupViewModel(INavigationService navigationService,
               ISettingsService settingsService,
               IProductService productService,
               IUserDialogs userDialogs) : base(navigationService, settingsService)
        {
            _productService = productService;
            _userDialogs = userDialogs;

            ClosePopupCommand = new Command(() => ExecuteClosePopupCommand());
            AddCommentCommand = new Command(() => ExecuteAddCommentCommand());
        }

        public override void Init(object data)
        {
            base.Init(data);
            // Init must run before AddCommentCommand can send a product id, because the id comes
            // only from here.
            _currentProductId = data.ToString();
        }

        private async Task ExecuteAddCommentCommand()
        {
            if (string.IsNullOrEmpty(Comment))
            {
                _userDialogs.Alert(AppResources.CommentIsEmptyText);
                return;
            }

            // The limit is exclusive: a 1999-character comment goes on to the service, while a
            // 2000-character one is rejected with an alert.
            if (Comment.Length >= 2000)
            {
                _userDialogs.Alert(AppResources.CommentIsTooLong2000Text);
                return;
            }

            AddCommentInternalOutput result = new AddCommentInternalOutput();

            // The loading dialog is disposed as soon as the service call returns, so it is gone
            // before any toast or navigation.
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                result = await _productService.AddCommentInternal(UserEmail, _currentProductId, Comment);
            }

            if (result == null)
            {
                ShowToast(AppResources.CheckInternetText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            // Only this exact code string leads to the event and popup close; every other code
            // keeps the popup open so the user can edit and retry.
            if (result.Code == "2")
            {
                SendDetailedEvent("comments", "ADDED", "user_type", "INTERNAL", "default");
                await NavigationService.PopPopup(ProductDetailsViewModel.AddedEvent.CommentAdded, true);
            }
            else
            {
                ShowToast(result.Description, ToastDRAVEVIO.ToastType.Warning);
            }
        }

        private void ExecuteClosePopupCommand()
        {
            NavigationService.PopPopup(ProductDetailsViewModel.AddedEvent.CommentAdded, true);
        }

        public string Comment
        {
            get { return _comment; }
            set { SetProperty(ref _comment, value); }
        }

        public Command ClosePopupCommand { get; set; }

        public Command AddCommentCommand { get; set; }
    }
}
