/*
 * Defines view-model-first navigation. Each page is paired with a view model either one at a time
 * through Register, or in bulk through Bind, which matches types in an assembly by namespace and
 * name suffix. Callers then navigate by naming a view model type and may pass a data object to the
 * target. Initialize returns the root NavigationPage. The other members push, replace, pop and
 * remove pages, handle popups, and inspect the current page.
 */
using System.Reflection;
using System.Threading.Tasks;
using altavel.ViewModels.Base;
using altavel.Views;
using Xamarin.Forms;

namespace altavel.Services.Interfaces
{
    public interface INavigationService
    {
        /// <summary>
        /// The default suffixes pair names that differ only in their ending, for example
        /// OrdersViewModel in vmNamespace with OrdersPage in vNamespace.
        /// </summary>
        void Bind(Assembly assembly, string vmNamespace, string vNamespace, string vmSufix = "ViewModel", string vSufix = "Page");

        /// <summary>
        /// Takes the page type as a generic argument, so the check is by type and not by instance.
        /// </summary>
        bool CheckCurrentPage<TPage>() where TPage : Page;

        Task GoBack(object data = null, bool animated = true);

        Task GoBackToRoot(object data = null, bool animated = true);

        NavigationPage Initialize<TViewModel>(object data = null) where TViewModel : BasePageViewModel;

        /// <summary>
        /// setModal is accepted for the callers that ask for it; every page opens on the one
        /// navigation stack that GoBack pops.
        /// </summary>
        Task NavigateTo<TViewModel>(object data = null, bool animated = true, bool setModal = false)
            where TViewModel : BasePageViewModel;

        Task Replace<TViewModel>(object data = null, bool animated = true)
            where TViewModel : BasePageViewModel;

        void Register<TPage, TViewModel>()
            where TPage : Page
            where TViewModel : BasePageViewModel;

        /// <summary>
        /// Returns the page built for the view model, with data passed along, as a Page value
        /// instead of a navigation Task.
        /// </summary>
        Page Resolve<TViewModel>(object data = null)
            where TViewModel : BasePageViewModel;

        // Should Probably be used when the root page is changed
        void RemovePagesByType<TPage>(bool ommitFirst = true)
            where TPage : BasePage;

        void RemovePage(Page page);

        Task PopPopup(object data = null, bool animated = true);
        /// <summary>
        /// Takes the same data, animated and setModal options as NavigateTo, but pairs with
        /// PopPopup and not with GoBack.
        /// </summary>
        Task PushPopup<TViewModel>(object data = null, bool animated = true, bool setModal = false)
            where TViewModel : BasePageViewModel;

        void ClearNavigationStack();

        void RemovePageBetween();
        void CancelNavigating();

        bool UserIsInRoot();

        /// <summary>
        /// Returns the current page so callers can inspect it, while CheckCurrentPage only tests
        /// its type.
        /// </summary>
        Page GetCurrentPage();
    }
}
