// Stand-in for Xamarin.Forms.Platform.Android (not served for this platform; no Android here): Forms.Init installs the
// headless platform services, and FormsAppCompatActivity.LoadApplication hands the app to the text screen.
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Headless;

namespace Xamarin.Forms
{
    // Real heads call it as `global::Xamarin.Forms.Forms.Init(this, savedInstanceState)`.
    public static class Forms
    {
        // Runs on the UI thread: the MainLoop that runs it (the launcher's or a test's) becomes Forms' main thread.
        public static void Init(Context activity, Bundle bundle)
        {
            var loop = SynchronizationContext.Current as MainLoop ?? HeadlessForms.Loop ?? new MainLoop();
            HeadlessForms.Init(loop);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        // Shows the app on the text screen (TextScreen.Current, made here when the host made none) and starts it.
        protected void LoadApplication(Application application)
        {
            var screen = TextScreen.Current ?? new TextScreen(HeadlessForms.Loop);
            screen.Show(application);
        }
    }
}
