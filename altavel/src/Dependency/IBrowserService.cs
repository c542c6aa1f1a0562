/*
 * Defines the platform browser contract. It opens a URI with an optional TaskCompletionSource,
 * reports whether the last open had one, and exposes in-app and opened flags.
 */
using System.Threading.Tasks;

namespace altavel.Dependency
{
    public interface IBrowserService
    {
        void OpenUri(string uri, TaskCompletionSource<bool> taskCompletionSource = null);
        bool WasLastOpenUriRanWithTaskCompletionSource { get; }
        bool PossibleToOpenBrowserInApp { get; }
        bool BrowserOpened { get; set; }
        void HandleLoginTcs(bool success);
    }
}
