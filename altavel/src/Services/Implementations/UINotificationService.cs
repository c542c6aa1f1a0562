/*
 * Shows a two-button alert on the application's main page and completes with true when the accept
 * button is tapped.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace altavel.Services.Implementations
{
    /// <summary>
    /// Questions asked on the current page.
    /// </summary>
    public class UINotificationService
    {
        public Task<bool> DisplayQuestion(string title, string message, string accept, string cancel)
        {
            return Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
        }
    }
}
