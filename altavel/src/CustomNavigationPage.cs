/*
 * Navigation page subclass whose two constructors, with or without a root page, both run the same
 * InitializePage step once the base page is built.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace altavel
{
    class CustomNavigationPage : NavigationPage
    {
        public CustomNavigationPage()
        {
            InitializePage();
        }

        public CustomNavigationPage(Page root) : base(root)
        {
            InitializePage();
        }

        private void InitializePage()
        {
        }
    }
}
