/*
 * Runs a document search page that waits for a pause in typing before querying the server and
 * showing the results in a list. Each text change of three or more characters cancels any pending
 * search and starts a new 800 ms delay, so only the last edit in a burst calls performSearch. The
 * business unit, country and language come from Settings when the page is built. Failures either
 * show a generic error dialog or go to a shared handler that can retry the search or open the
 * login page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalveLix.Helpers;
using GalveLix.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
          
    public partial class SearchPage : Screens.Base.BaseContentPage
    {
        /// <summary>
        /// Debounce wait in milliseconds between the last keystroke and the server query.
        /// </summary>
        private static readonly int SEARCH_DELAY = 800;

        private List<Document> documentsResult;
        private BusinessUnitCountry defaultUnit { get; set; }
        private Language language { get; set; }

        public SearchPage()
        {
            // Created before any text change, so the first Exchange in OnValueChanged has a token
            // source to cancel.
            cancelThread = new CancellationTokenSource();

            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                customNavbar.Margin = iOSOnlyMargin;
            }

            documentsResult = new List<Document>();

            #region Assigning SearchResult To List
            documents.IsPullToRefreshEnabled = false;
            documents.InitSearch(documentsResult, this);
            #endregion

            #region BackButton Clicked 
            btnBack.Clicked += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(() => { Utils.PreventDoubleClick((View)s); });
                OnBackButtonPressed();
            };
            #endregion

            #region Enable All Keyboard Flags

            search.Keyboard = Keyboard.Create(KeyboardFlags.All);

            #endregion

            // Read once here, so later changes to Settings do not affect this page.
            defaultUnit = Settings.ChosenBusinessUnitCountry;
            language = Settings.ChosenLanguage;


            InitBackground(BackgroundHolder);

            Appearing += (s, e) =>
            {
                search.Focus();
            };
        }

        private CancellationTokenSource cancelThread;

        protected override bool OnBackButtonPressed()
        {
            // Pops only while this page is on top, and returning true stops the system from also
            // handling the back press.
            if (((NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage is SearchPage) { Navigation.PopAsync(false); }
            return true;
        }

        private void OnValueChanged(object sender, TextChangedEventArgs e)
        {
            documents.EndRefresh();

            if (search.Text.Length > 2)
            {
                // Swaps in a fresh token source and cancels the previous one. If "abc" is followed
                // by "abcd" within 800 ms, the first delay is cancelled and its continuation never
                // runs.
                Interlocked.Exchange(ref cancelThread, new CancellationTokenSource()).Cancel();
                // The continuation runs only if the delay completed without cancellation, and it
                // runs on the UI context so performSearch can touch the list.
                Task.Delay(TimeSpan.FromMilliseconds(SEARCH_DELAY), cancelThread.Token)
                    .ContinueWith(a => { performSearch(); }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                // Input of two characters or fewer clears the results without searching.
                documentsResult = new List<Document>();
                documents.SetDataset(documentsResult);
            }
        }

        public void performSearch()
        {
            documentsResult = new List<Document>();
            documents.BeginRefresh();

            ApiHelper.GetSearchForDocuments(
                defaultUnit.BusinessUnitId,
                defaultUnit.CountryId,
                language?.Id,
                search.Text,
                        (isSuccess, response) =>
                        {
                            documents.EndRefresh();

                            if (!isSuccess)
                            {
                                if (response != null)
                                {
                                    Utils.DisplaySomethingWentWrongDialog(this);
                                }
                                else
                                {
                                    Utils.RequestUnsuccesful(response, true, this, () => performSearch(), () => GoToLogin());
                                }
                            }
                            else
                            {
                                // Checks the text length again because the user may have shortened
                                // it while the request was running. Results for stale input are
                                // then not shown.
                                if (search.Text.Length > 2)
                                {
                                    documentsResult = (List<Document>)response;
                                    documents.SetDataset(documentsResult);
                                }
                            }

                        });
        }

        public async void GoToLogin()
        {
            await Navigation.PushAsync(new LoginPage(), false);
            // Removes this page after pushing login, so going back from login does not return to
            // the search.
            Navigation.RemovePage(this);
        }
    }
}
