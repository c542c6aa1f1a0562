/*
 * A XAML page built on BasePage whose constructor only loads its compiled markup.
 */
using altavel.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using altavel.Models;
using System.Runtime.ExceptionServices;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProductsListPage : BasePage
    {
        public UserProductsListPage()
        {
            // Creates the controls declared in the page's XAML, so they exist after construction.
            InitializeComponent();
        }
    }
}
