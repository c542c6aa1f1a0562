/*
 * Maps page view models to Xamarin.Forms pages and drives one NavigationPage stack plus a popup
 * stack with them. Bind or Register fill a list of page/view-model type pairs, and Resolve uses
 * that list to build a page by reflection, get its view model from the Autofac container, call
 * Init with the caller's data and bind it. Initialize must run first, because every stack
 * operation reads the NavigationPage it creates. Navigation calls Clean the view model being left
 * and ReverseInit the one being returned to, and a shared _isNavigating flag makes a call that
 * arrives during another one return without acting.
 */
using Autofac;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using altavel.Views;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace altavel.Services.Implementations
{
    public class NavigationService : INavigationService
    {
        #region Attributes

        private readonly IContainer _container;
        /// <summary>
        /// Page/view-model pairs filled by Bind and Register; Resolve takes the first pair whose
        /// view model type matches, so an earlier entry wins over a later duplicate.
        /// </summary>
        private readonly IList<ConfigurationObject> _configurationObjects = new List<ConfigurationObject>();
        private readonly IPopupNavigation _popupNavigation;

        /// <summary>
        /// Set by StartNavigation and cleared by StopNavigation or CancelNavigating, so overlapping
        /// navigation requests are dropped rather than queued.
        /// </summary>
        private bool _isNavigating;
        private NavigationPage _navigationPage;

        #endregion



        #region Constructors

        public NavigationService(IContainer container, IPopupNavigation popupNavigation)
        {
            _container = container;
            _popupNavigation = popupNavigation;
        }

        #endregion



        #region Properties

        private Page CurrentPage => _navigationPage.Navigation.NavigationStack.Last();

        private BasePageViewModel CurrentPageViewModel => CurrentPage.BindingContext as BasePageViewModel;

        private bool IsInRoot => _navigationPage.Navigation.NavigationStack.Count == 1;

        /// <summary>
        /// ElementAtOrDefault yields null when the stack holds a single page, because the index
        /// becomes -1.
        /// </summary>
        private Page PreviousPage => _navigationPage.Navigation.NavigationStack.ElementAtOrDefault(_navigationPage.Navigation.NavigationStack.Count - 2);

        private BasePageViewModel PreviousPageViewModel => PreviousPage?.BindingContext as BasePageViewModel;

        private Page RootPage => _navigationPage.Navigation.NavigationStack.First();

        private BasePageViewModel RootPageViewModel => RootPage.BindingContext as BasePageViewModel;

        #endregion


        #region Methods

        public void Bind(Assembly assembly, string vmNamespace, string vNamespace, string vmSufix = "ViewModel", string vSufix = "Page")
        {
            var types = assembly.GetTypes();

            var viewModels = types.
                Where(x => !x.IsAbstract).
                Where(x => x.IsAssignableTo<BasePageViewModel>()).
                Where(x => x.Namespace.StartsWith(vmNamespace)).
                Where(x => x.Name.EndsWith(vmSufix)).
                ToList();

            var views = types.
                Where(x => !x.IsAbstract).
                Where(x => x.IsAssignableTo<Page>()).
                Where(x => x.Namespace.StartsWith(vNamespace)).
                Where(x => x.Name.EndsWith(vSufix)).
                ToList();

            foreach (var vmType in viewModels)
            {
                // Strips the last suffix occurrence and then the namespace prefix, e.g. with
                // vmNamespace "App.ViewModels", "App.ViewModels.LoginViewModel" becomes
                // "App.ViewModels.Login" and then ".Login".
                var searchedItemName = vmType.FullName.
                    Remove(vmType.FullName.LastIndexOf(vmSufix), vmSufix.Length).
                    Remove(0, vmNamespace.Length);

                // The first view whose full name contains that fragment is taken, so ".Login"
                // matches "App.Views.LoginPage".
                var pageType = views.FirstOrDefault(x => x.FullName.Contains(searchedItemName));

                if (pageType == null)
                {
                    continue;
                }

                // A matched view leaves the candidate list so it cannot be paired with a second
                // view model.
                views.Remove(pageType);

                // View models already registered, for example through Register, keep their
                // existing pairing.
                if (_configurationObjects.Any(x => x.ViewModelType == vmType))
                {
                    continue;
                }

                _configurationObjects.Add(new ConfigurationObject(pageType, vmType));
            }
        }

        public bool CheckCurrentPage<TPage>()
            where TPage : Page
        {
            return CurrentPage is TPage;
        }

        public async Task GoBack(object data = null, bool animated = true)
        {
            if (IsInRoot)
            {
                return;
            }

            // True means another navigation is running, so this call does nothing.
            if (StartNavigation())
            {
                return;
            }

            try
            {
                // The leaving view model is cleaned and the previous one receives the data before
                // the pop.
                CurrentPageViewModel.Clean();
                PreviousPageViewModel.ReverseInit(data);
                await _navigationPage.PopAsync(animated);
            }
            catch (Exception e)
            {
            }

            StopNavigation();
        }

        public async Task GoBackToRoot(object data = null, bool animated = true)
        {
            if (IsInRoot)
            {
                return;
            }

            if (StartNavigation())
            {
                return;
            }

            try
            {
                CurrentPageViewModel.Clean();
                RootPageViewModel.ReverseInit(data);
                await _navigationPage.PopToRootAsync(animated);
            }
            catch (Exception e)
            {
            }

            StopNavigation();
        }

        public NavigationPage Initialize<TViewModel>(object data = null)
            where TViewModel : BasePageViewModel
        {
            // The root page comes from the same Resolve path, so its view model is also
            // initialized with data.
            _navigationPage = new NavigationPage(Resolve<TViewModel>(data));
            // Handles pops the service did not start; pops made inside GoBack happen while the
            // flag is set, so the handler returns early for them.
            _navigationPage.Popped += OnPopped;

            return _navigationPage;
        }

        public async Task NavigateTo<TViewModel>(object data = null, bool animated = true, bool setModal = false)
            where TViewModel : BasePageViewModel
        {
            if (StartNavigation())
            {
                return;
            }

            try
            {
                CurrentPageViewModel.Clean();
                var viewPage = Resolve<TViewModel>(data);

                if (viewPage != null)
                {
                    await _navigationPage.PushAsync(viewPage, animated);
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                // The finally block clears the flag even when Resolve or the push fails.
                StopNavigation();
            }
        }

        public Page GetCurrentPage()
        {
            return CurrentPage;
        }

        public async Task PopPopup(object data = null, bool animated = true)
        {
            await _popupNavigation.PopAsync(animated);
            // Popups are not part of NavigationStack, so CurrentPage here is the page underneath
            // the popup, which receives the data.
            CurrentPageViewModel.ReverseInit(data);
        }

        public async Task PushPopup<TViewModel>(object data = null, bool animated = true, bool setModal = false)
            where TViewModel : BasePageViewModel
        {
            // The as-cast gives null when the page mapped to this view model is not a PopupPage.
            var viewPage = Resolve<TViewModel>(data) as PopupPage;
            await _popupNavigation.PushAsync(viewPage, animated);
        }

        public async Task Replace<TViewModel>(object data = null, bool animated = true)
            where TViewModel : BasePageViewModel
        {
            if (StartNavigation())
            {
                return;
            }

            try
            {
                CurrentPageViewModel.Clean();
                var viewPage = Resolve<TViewModel>(data);

                if (viewPage != null)
                {
                    await _navigationPage.PushAsync(viewPage, animated);
                }

                // After the push, PreviousPage is the page that was current, so removing it leaves
                // the new page in its place.
                _navigationPage.Navigation.RemovePage(PreviousPage);
            }
            catch (Exception e)
            {
            }

            StopNavigation();
        }

        public Page Resolve<TViewModel>(object data = null)
            where TViewModel : BasePageViewModel
        {
            var viewModelType = typeof(TViewModel);
            var configurationObject = _configurationObjects.FirstOrDefault(x => x.ViewModelType == viewModelType);

            if (configurationObject != null)
            {
                var viewType = configurationObject.PageType.GetTypeInfo();
                // Only a parameterless constructor is usable; without one, or without a pair for
                // TViewModel, Resolve returns null.
                var constructorInfo = viewType.DeclaredConstructors.FirstOrDefault(x => x.GetParameters().Count() == 0);

                if (constructorInfo != null)
                {
                    var view = constructorInfo.Invoke(null) as Page;
                    var viewModel = _container.Resolve<TViewModel>();
                    // Init runs before the binding context is set, so bindings see the initialized
                    // view model.
                    viewModel.Init(data);
                    view.BindingContext = viewModel;
                    return view;
                }
            }

            return null;
        }

        #region Private

        private void OnPopped(object sender, NavigationEventArgs e)
        {
            // For a pop not started by the service, the popped page's view model is cleaned and
            // the newly exposed page's view model gets ReverseInit with no data.
            if (StartNavigation())
            {
                return;
            }

            try
            {
                (e.Page.BindingContext as BasePageViewModel).Clean();
                CurrentPageViewModel.ReverseInit(null);
            }
            catch (Exception ex)
            {
            }

            StopNavigation();
        }

        private bool StartNavigation()
        {
            if (_isNavigating)
            {
                return true;
            }

            _isNavigating = true;
            return false;
        }

        private void StopNavigation()
        {
            _isNavigating = false;
        }

        public void RemovePagesByType<TPage>(bool ommitFirst = true) where TPage : BasePage
        {
            var originalCount = _navigationPage.Navigation.NavigationStack.Count;
            // Walking from the top down means removing an entry does not shift the indices still
            // to be visited.
            for (int i = _navigationPage.Navigation.NavigationStack.Count - 1; i >= 0; i--)
            {
                Page page = _navigationPage.Navigation.NavigationStack[i];
                if (page is TPage)
                {
                    // With ommitFirst set, every TPage except the one at the top of the stack is
                    // removed.
                    if (ommitFirst && i != originalCount - 1)
                        RemovePage(page);
                }
            }
        }

        public void ClearNavigationStack()
        {
            if (IsInRoot)
            {
                return;
            }

            // ToList takes a snapshot because RemovePage changes the stack during the loop.
            foreach (var item in _navigationPage.Navigation.NavigationStack.ToList())
            {
                // Menu pages and the visible page stay in the stack.
                if (item is MenuPage || item == CurrentPage)
                {
                    continue;
                }

                RemovePage(item);
            }
        }

        public void RemovePage(Page page)
        {
            _navigationPage.Navigation.RemovePage(page);
        }

        public void Register<TPage, TViewModel>()
            where TPage : Page
            where TViewModel : BasePageViewModel
        {
            _configurationObjects.Add(new ConfigurationObject(typeof(TPage), typeof(TViewModel)));
        }
        /// <summary>
        /// Removes the page directly below the top one; it needs at least two pages on the stack.
        /// </summary>
        public void RemovePageBetween()
        {
            var pages = _navigationPage.Navigation.NavigationStack;
            Page objectToDelete = pages[pages.Count() - 2];
            _navigationPage.Navigation.RemovePage(objectToDelete);
        }

        public void CancelNavigating()
        {
            // Clears the flag without completing a navigation, so the next request runs.
            _isNavigating = false;
        }

        public bool UserIsInRoot()
        {
            return IsInRoot;
        }

        #endregion

        #endregion



        #region Helper classes

        /// <summary>
        /// Immutable pair of a page type and the view model type it is bound to.
        /// </summary>
        private class ConfigurationObject
        {
            public ConfigurationObject(Type pageType, Type viewModelType)
            {
                PageType = pageType;
                ViewModelType = viewModelType;
            }

            public Type PageType { get; }
            public Type ViewModelType { get; }
        }

        #endregion
    }
}
