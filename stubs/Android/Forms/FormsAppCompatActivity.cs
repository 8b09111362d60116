// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: hosts the Forms Application on this "phone",
// sends the app's lifecycle, the page Appearing/Disappearing a renderer would send, and the hardware back.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.OS;
using Xamarin.Forms;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application application;
        PageTracker tracker;
        bool started;
        bool paused;

        /// <summary>
        /// Both resource ids are stored but never read in this stub, whereas the real activity
        /// inflates the toolbar and tab layout they name.
        /// </summary>
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>The application this activity shows (null before LoadApplication).</summary>
        public Application FormsApplication => application;

        /// <summary>
        /// Only calls the base here; the real OnCreate also builds its AppCompat layout and sets it
        /// as the content view.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            tracker = new PageTracker(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application != null && !started)
            {
                started = true;
                application.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            tracker?.Show();
            if (paused)
            {
                paused = false;
                application?.SendResume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (application != null && !paused)
            {
                paused = true;
                application.SendSleep();
            }
        }

        protected override void OnDestroy()
        {
            tracker?.Hide();
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            var main = application?.MainPage;
            var top = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            if (top != null && top.SendBackButtonPressed())
            {
                return;
            }
            base.OnBackPressed();
        }
    }

    /// <summary>What a renderer does for pages: IsPlatformEnabled, then Appearing/Disappearing as pages come and go.</summary>
    sealed class PageTracker
    {
        readonly Application app;
        readonly HashSet<Page> watched = new HashSet<Page>();
        List<Page> shown = new List<Page>();
        bool active;
        bool pending;

        public PageTracker(Application app)
        {
            this.app = app;
            app.PropertyChanged += OnChanged;
            app.ModalPushed += (s, e) => Schedule();
            app.ModalPopped += (s, e) => Schedule();
        }

        public void Show()
        {
            active = true;
            Update();
        }

        public void Hide()
        {
            active = false;
            Apply(new List<Page>());
        }

        void OnChanged(object sender, PropertyChangedEventArgs e)
        {
            var name = e.PropertyName;
            if (name == "MainPage" || name == "CurrentPage" || name == "Detail" || name == "IsPresented")
            {
                Schedule();
            }
        }

        void Schedule()
        {
            if (!active || pending)
            {
                return;
            }
            pending = true;
            Device.BeginInvokeOnMainThread(Update);
        }

        void Update()
        {
            pending = false;
            if (active)
            {
                Apply(Visible());
            }
        }

        void Apply(List<Page> now)
        {
            var gone = shown.Where(p => !now.Contains(p)).Reverse().ToList();
            var come = now.Where(p => !shown.Contains(p)).ToList();
            shown = now;
            foreach (var page in now.Where(watched.Add))
            {
                page.PropertyChanged += OnChanged;
            }
            foreach (var page in gone)
            {
                page.SendDisappearing();
            }
            foreach (var page in come)
            {
                ((IVisualElementController)page).IsPlatformEnabled = true;
                page.SendAppearing();
            }
        }

        List<Page> Visible()
        {
            var list = new List<Page>();
            var main = app.MainPage;
            var page = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            while (page != null && !list.Contains(page))
            {
                list.Add(page);
                if (page is FlyoutPage flyout)
                {
                    if (flyout.IsPresented && flyout.Flyout != null)
                    {
                        list.Add(flyout.Flyout);
                    }
                    page = flyout.Detail;
                }
                else
                {
                    page = (page as IPageContainer<Page>)?.CurrentPage;
                }
            }
            return list;
        }
    }
}
