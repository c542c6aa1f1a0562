/*
 * Carries the service picked in the popup back to the page that opened it.
 */
namespace altavel.ViewModels.RecommendedServices.Popups
{
    public class SelectRSPopupMessage
    {
        public string SelectedService { get; set; }
    }
}
