// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android, which needs
// Android): Forms.Init and the activity that loads the Application and hands the activity's
// lifecycle on to it. Drawing the pages is the renderers' part, which isn't rebuilt; the host
// (the stand-in phone) gives Xamarin.Forms its platform services.
using System;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The first start of the activity starts the Application; stopping it puts the Application
    /// to sleep, and restarting it resumes the Application.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;
        bool _started;

        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Xamarin.Forms.Forms.Init() before LoadApplication()");
            _application = application;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_started)
                _application?.SendStart();
            _started = true;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            _application?.SendResume();
        }
    }
}
