using Android.App;
using Android.OS;
using altavel.Droid.IO.FileSystem;
using altavel.Droid.Services;
using altavel.IO.FileSystem;
using altavel.Services.Interfaces;
using Autofac;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace altavel.Droid
{
    /// <summary>
    /// The app's start: initialises Forms, registers the head's platform classes and loads the shared App.
    /// </summary>
    [Activity(Label = "altavel", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The plugin and Forms are set up before anything below uses them.
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            // Registered before LoadApplication, because App's constructor calls
            // DependencyService.Get<IFileHelper>() to open its database.
            DependencyService.Register<IFileHelper, FileHelper>();
            DependencyService.Register<IDownloadService, DownloadService>();

            // The builder is passed in empty; App adds the shared registrations and builds it.
            LoadApplication(new App(new ContainerBuilder()));
        }
    }
}
