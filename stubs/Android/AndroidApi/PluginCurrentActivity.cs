// Stand-in for Plugin.CurrentActivity (not served by any registry): remembers the activity the head hands it in
// OnCreate (CrossCurrentActivity.Current.Init). It sits here, next to Android.App.Activity which it returns, because
// the netstandard Plugins project cannot reference this net10.0 Android stand-in.
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; }
        Context AppContext { get; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; private set; }
            public Context AppContext => Application.Context;
            public void Init(Activity activity, Bundle bundle) => Activity = activity;
        }
    }
}
