/*
 * Handles the attraction menu page's events and lifecycle: they show, hide, fade and enable the
 * filter panel, the attraction info and registration dialogs and the search bar, and they refill
 * the attraction tile grid through GetAttractions, searchData and UpdateMenu. The handlers share
 * the fields ready, hitOption, onRegistration, filters and filterList. StartUp does the first load
 * and then sets ready, and only after that does OnAppearing reload on each visit. hitOption links
 * a filter item tap to the outside tap that arrives with it, so the panel stays open. The
 * connection state decides whether Register and Confirm are enabled.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using GroupDiscount.DataObjects;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GroupDiscount
{
    public partial class AttractionMenu : ContentPage
    {
        /// <summary>
        /// On reconnect, Register is turned back on only while the registration dialog is hidden.
        /// Confirm is turned back on only while that dialog is shown with a people count other than
        /// "0". For example, if the dialog is open and the picker reads "0", neither button
        /// changes. On disconnect, both buttons are turned off whatever the dialog state.
        /// </summary>
        private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.IsConnected)
            {
                if (!AttractionRegistration.IsVisible)
                {
                    RegisterButton.IsEnabled = true;
                }
                if (AttractionRegistration.IsVisible && NumberOfPeople.SelectedItem != null && NumberOfPeople.SelectedItem.ToString() != "0")
                {
                    ConfirmButton.IsEnabled = true;
                }
            }
            else
            {
                RegisterButton.IsEnabled = false;
                ConfirmButton.IsEnabled = false;
            }
        }

        void NumberOfPeople_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            // With no selection the Confirm button keeps its current state. Otherwise it needs
            // both a count other than "0" and a live connection, so picking "3" while offline
            // still leaves it off.
            if(NumberOfPeople.SelectedItem != null)
            {
                if (NumberOfPeople.SelectedItem.ToString() != "0" && CrossConnectivity.Current.IsConnected)
                {
                    ConfirmButton.IsEnabled = true;
                }
                else
                {
                    ConfirmButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// The wait gives Filters_ItemTapped, fired by the same touch on a list item, time to set
        /// hitOption first. If it did, the panel stays open and the flag is cleared, so the next
        /// outside tap closes it. The shadow fades before the panel, and IsVisible goes false only
        /// after both fades so the animation can be seen.
        /// </summary>
        private async void RemoveFilter_Tapped(object sender, EventArgs e)
        {
            await System.Threading.Tasks.Task.Delay(1000); // time after you hit option to still remove
            if (!hitOption)
            {
                await filterShadow.FadeTo(0, 100, Easing.Linear);
                await FilterLayout.FadeTo(0, 200, Easing.Linear);

                Filters.IsEnabled = false;
                filterShadow.IsVisible = false;
                FilterLayout.IsVisible = false;
            }
            else
            {
                hitOption = false;
            }
        }

        private async void RemoveDialog_Tapped(object sender, EventArgs e)
        {
            // The grey layer and registration fades are started without await, so they run
            // alongside the info fades. The translations are reset to the origin so the next
            // opening starts from the rest position. Registration state is cleared and the banner
            // ad is stopped before everything is hidden.
            if (AttractionInfo.IsVisible) // for use on closing the attraction info
            {
                GrayLayout.FadeTo(0, 200);
                AttractionRegistration.FadeTo(0, 200);
                AttractionRegistrationShadow.FadeTo(0, 200);

                await AttractionInfoShadow.FadeTo(0, 100);
                await AttractionInfo.FadeTo(0, 200);

                AttractionInfo.TranslateTo(0, 0);
                AttractionInfoShadow.TranslateTo(0, 0);
                RegisterButton.IsEnabled = false;
                onRegistration = false;

                AttractionInfo.IsVisible = false;
                AttractionInfoShadow.IsVisible = false;

                AttractionBanner.StopAd();

                AttractionRegistration.IsVisible = false;
                AttractionRegistrationShadow.IsVisible = false;
                GrayLayout.IsVisible = false;
            }
        }

        private async void FiltersGesture_Tapped(object sender, EventArgs e)
        {
            // Frame and shadow shrink together as a press effect. The scale back to 1 is not
            // awaited, so the panel toggle below starts while they grow back.
            await Task.WhenAll(
                filterFrame.ScaleTo(.85, 200, Easing.BounceIn),
                filterFrameShadow.ScaleTo(.6, 200, Easing.BounceIn)
                );

            filterFrame.ScaleTo(1, 200, Easing.BounceIn);
            filterFrameShadow.ScaleTo(1, 200, Easing.BounceOut);

            // Opacity 0 is read as "panel closed". Every close path fades FilterLayout to 0, so
            // opacity and visibility stay in step. Opening the panel also hides the info shadow
            // and the registration dialog and stops the banner ad.
            if (FilterLayout.Opacity == 0)
            {
                await FilterLayout.FadeTo(1, 200, Easing.Linear);
                filterShadow.FadeTo(.5, 100, Easing.Linear);

                Filters.IsEnabled = true;
                filterShadow.IsVisible = true;
                FilterLayout.IsVisible = true;

                AttractionInfoShadow.IsVisible = false;
                AttractionBanner.StopAd();

                AttractionRegistration.IsVisible = false;
                AttractionRegistrationShadow.IsVisible = false;
            }
            else
            {
                await filterShadow.FadeTo(0, 100, Easing.Linear);
                await FilterLayout.FadeTo(0, 200, Easing.Linear);

                Filters.IsEnabled = false;
                filterShadow.IsVisible = false;
                FilterLayout.IsVisible = false;
            }
        }

        public async void StartUp()
        {
             
            var current = Xamarin.Essentials.Connectivity.NetworkAccess;
            try
            {
                if (current == Xamarin.Essentials.NetworkAccess.Internet)
                {
                    // The first load runs only before ready is set, so a second StartUp call does
                    // not load filters and attractions again.
                    if (!ready)
                    {
                        NoAttractions.IsVisible = false;

                        filterFrame.IsEnabled = true;
                        searchBox.IsEnabled = true;
                        filterFrame.BackgroundColor = Color.White;
                        filterFrame.BackgroundColor = Color.Green;
                        await setFilters();


                        await GetAttractions();
                    }
                }
                else
                {
                    filterFrame.IsEnabled = false;
                    searchBox.IsEnabled = false;
                    filterFrame.BackgroundColor = Color.Gray;
                    filterFrame.BackgroundColor = Color.Gray;

                    NoAttractions.Text = "There is no Internet Access. \n Please try again later.";
                    NoAttractions.IsVisible = true;
                }

            }
            catch (Exception e)
            {
                // Any exception from setFilters or GetAttractions ends up here. The loading
                // overlay and spinner are stopped in case the failure came while they were
                // showing, and the search bar is greyed out with the no-Internet message.
                await LoadingLayout.FadeTo(0, 200);
                LoadingLayout.IsVisible = false;
                SpinningWheel.IsRunning = false;

                filterFrame.IsEnabled = false;
                searchBox.IsEnabled = false;
                filterFrame.BackgroundColor = Color.Gray;
                filterFrame.BackgroundColor = Color.Gray;

                NoAttractions.Text = "There is no Internet Access. \n Please try again later.";
                NoAttractions.IsVisible = true;
                
            }
            // ready is set after the try whether the load worked, was skipped while offline, or
            // failed. From then on OnAppearing does the loading, so going offline at start-up
            // still lets the next appearance fill the page.
            ready = true;
        }

        protected override async void OnAppearing()
        {
            //AttractionScreen
            AttractionInfo.IsVisible = false;
            AttractionInfoShadow.IsVisible = false;
            GrayLayout.IsVisible = false;
            RegisterButton.IsEnabled = true;
            AttractionRegistration.IsVisible = false;
            AttractionRegistrationShadow.IsVisible = false;

            attractionItems.Children.Clear();
            attractionItems.RowDefinitions.Clear();

            AttractionInfo.TranslateTo(0, 0);
            AttractionInfoShadow.TranslateTo(0, 0);
            onRegistration = false;

            var current = Xamarin.Essentials.Connectivity.NetworkAccess;
            try
            {
                if (current == Xamarin.Essentials.NetworkAccess.Internet)
                {
                    // Before ready is set, StartUp owns the first load, so this branch skips
                    // loading to avoid running it twice.
                    if (ready)
                    {
                        NoAttractions.IsVisible = false;

                        filterFrame.IsEnabled = true;
                        searchBox.IsEnabled = true;
                        filterFrame.BackgroundColor = Color.White;
                        filterFrame.BackgroundColor = Color.Green;

                        // Filters are fetched only if the list is still empty, for example after
                        // StartUp failed before setFilters filled it. Otherwise the user's current
                        // choices in filterList are kept.
                        if (filters.Count == 0)
                        {
                            await setFilters();
                        }
                        await GetAttractions();

                        AttractionBanner.StopAd();
                        
                    }
                    // Register is enabled whenever the device is online, even on the early
                    // appearance before ready is set.
                    RegisterButton.IsEnabled = true;
                }
                else
                {
                    filterFrame.IsEnabled = false;
                    searchBox.IsEnabled = false;
                    filterFrame.BackgroundColor = Color.Gray;
                    filterFrame.BackgroundColor = Color.Gray;

                    NoAttractions.Text = "There is no Internet Access. \n Please try again later.";
                    NoAttractions.IsVisible = true;

                    RegisterButton.IsEnabled = false;

                }

            }
            catch (Exception e)
            {
                await LoadingLayout.FadeTo(0, 200);
                LoadingLayout.IsVisible = false;
                SpinningWheel.IsRunning = false;

                filterFrame.IsEnabled = false;
                searchBox.IsEnabled = false;
                filterFrame.BackgroundColor = Color.Gray;
                filterFrame.BackgroundColor = Color.Gray;

                NoAttractions.Text = "There is no Internet Access. \n Please try again later.";
                NoAttractions.IsVisible = true;

                // On this failure path Register and Confirm are disabled, as when the connection is
                // lost.
                RegisterButton.IsEnabled = false;
                ConfirmButton.IsEnabled = false;
            }

            base.OnAppearing();
        }
        
        // Search bar key input
        async void searchBox_TextChanged(object sender, TextChangedEventArgs changed)
        {
            // A non-empty text clears the grid and shows the loading overlay before the awaited
            // search, so stale tiles are not visible during the query.
            if (searchBox.Text != null && searchBox.Text != "")
            {
                attractionItems.RowDefinitions.Clear();
                attractionItems.Children.Clear();
                AttractionView.IsVisible = false;
                LoadingLayout.IsVisible = true;
                LoadingLayout.FadeTo(.5, 200);
                SpinningWheel.IsRunning = true;
                // Each keystroke starts its own search. Because results are awaited, replies can
                // arrive in a different order than the keystrokes: a reply for a text changed since
                // is dropped, and the search for the newer text draws the tiles.
                string text = searchBox.Text;
                ObservableCollection<Attraction> search = await searchData("Attraction", text);
                if (text != searchBox.Text) return;

                if (search.Count > 0)
                {
                    UpdateMenu(search);
                    NoAttractions.IsVisible = false;
                }
                else
                {
                    // An empty result hides the overlay before showing the message, so the overlay
                    // does not cover the "not found" text.
                    await LoadingLayout.FadeTo(0, 200);
                    LoadingLayout.IsVisible = false;
                    SpinningWheel.IsRunning = false;
                    NoAttractions.Text = "Could not find any Attractions";
                    NoAttractions.IsVisible = true;
                }


            }
            else // if the field is blank reset everything
            {
                NoAttractions.IsVisible = false;

                // For blank text the full list is reloaded through GetAttractions. This call is
                // not awaited, so the handler returns before loading finishes.
                attractionItems.RowDefinitions.Clear();
                attractionItems.Children.Clear();

                GetAttractions();
            }
        }

        // on Unfocused and Completed are the same code
        async void searchBox_Unfocused(object sender, FocusEventArgs e)
        {
            // Unlike the TextChanged path, this also hides NoAttractions before searching, so an
            // old "not found" message does not stay up during the new query. In the blank case the
            // reload is awaited.
            if (searchBox.Text != null && searchBox.Text != "")
            {
                attractionItems.RowDefinitions.Clear();
                attractionItems.Children.Clear();
                AttractionView.IsVisible = false;
                NoAttractions.IsVisible = false;
                LoadingLayout.IsVisible = true;
                LoadingLayout.FadeTo(.5, 200);
                SpinningWheel.IsRunning = true;
                string text = searchBox.Text;
                ObservableCollection<Attraction> search = await searchData("Attraction", text);
                if (text != searchBox.Text) return;

                if (search.Count > 0)
                {
                    UpdateMenu(search);
                    NoAttractions.IsVisible = false;
                }
                else
                {
                    await LoadingLayout.FadeTo(0, 200);
                    LoadingLayout.IsVisible = false;
                    SpinningWheel.IsRunning = false;
                    NoAttractions.Text = "Could not find any Attractions";
                    NoAttractions.IsVisible = true;
                }


            }
            else // if the field is blank reset everything
            {
                NoAttractions.IsVisible = false;

                attractionItems.RowDefinitions.Clear();
                attractionItems.Children.Clear();

                await GetAttractions();
            }
        }

        private async void Filters_ItemTapped(object sender, ItemTappedEventArgs tappedEvent)
        {
            // hitOption is set before anything else so that the outside tap from the same touch,
            // still waiting in RemoveFilter_Tapped, keeps the panel open.
            hitOption = true;
            if (Filters.SelectedItem != null)
            {
                // filterList runs in parallel with filters by index: filterList[i] is the on/off
                // state of filters[i]. A tap flips that flag and swaps the item's checkbox image
                // to match.
                if (filterList[filters.IndexOf(Filters.SelectedItem)])
                {
                    filterList[filters.IndexOf(Filters.SelectedItem)] = false;
                    filters[filters.IndexOf(Filters.SelectedItem)].checkbox = ImageSource.FromResource("GroupDiscount.Resources.unchecked_checkbox.png");
                }
                else
                {
                    filterList[filters.IndexOf(Filters.SelectedItem)] = true;
                    filters[filters.IndexOf(Filters.SelectedItem)].checkbox = ImageSource.FromResource("GroupDiscount.Resources.checked_checkbox.png");
                }

                //one of the icons being missing, needed to refresh the itemsource
                Filters.ItemsSource = null;
                // Both lists are bound to the same filters collection. Assigning the same
                // reference again without first setting null would not count as a change, so the
                // rows would not be redrawn.
                FiltersShadow.ItemsSource = null;

                Filters.ItemsSource = filters;
                FiltersShadow.ItemsSource = filters;
            }
        }

        async void Entry_Completed(object sender, EventArgs e)
        {
            // This path runs the same search flow as TextChanged, triggered by the return key. In
            // the blank case GetAttractions is started without being awaited.
            if (searchBox.Text != null && searchBox.Text != "")
            {
                attractionItems.RowDefinitions.Clear();
                attractionItems.Children.Clear();
                AttractionView.IsVisible = false;
                LoadingLayout.IsVisible = true;
                LoadingLayout.FadeTo(.5, 200);
                SpinningWheel.IsRunning = true;
                string text = searchBox.Text;
                ObservableCollection<Attraction> search = await searchData("Attraction", text);
                if (text != searchBox.Text) return;

                if (search.Count > 0)
                {
                    UpdateMenu(search);
                    NoAttractions.IsVisible = false;
                }
                else
                {
                    await LoadingLayout.FadeTo(0, 200);
                    LoadingLayout.IsVisible = false;
                    SpinningWheel.IsRunning = false;
                    NoAttractions.Text = "Could not find any Attractions";
                    NoAttractions.IsVisible = true;
                }
            }
            else // if the field is blank reset everything
            {
                NoAttractions.IsVisible = false;

                attractionItems.RowDefinitions.Clear();
                attractionItems.Children.Clear();

                GetAttractions();
            }
        }

        void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            // The message is sent with string as the sender type and an empty string as the
            // sender, so only subscribers registered for <string> and "DoNotDoIt" receive it.
            MessagingCenter.Send<string>("", "DoNotDoIt"); // Close out option in tabbed UI
        }

        /// <summary>
        /// Closes the filter panel and reloads the attraction list, so the filter choices take
        /// effect.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // The shadow fades before the panel, as on the other close paths. The grid is then
            // emptied so the reload does not leave the old tiles mixed with the filtered ones.
            await filterShadow.FadeTo(0, 100, Easing.Linear);
            await FilterLayout.FadeTo(0, 200, Easing.Linear);

            Filters.IsEnabled = false;
            filterShadow.IsVisible = false;
            FilterLayout.IsVisible = false;

            attractionItems.RowDefinitions.Clear();
            attractionItems.Children.Clear();

            await GetAttractions();
        }

        /// <summary>
        /// A cold start from a notification: opens the notified group's chat (the tabs hold its
        /// id) over this tab.
        /// </summary>
        public async Task OpenNotificationGroupChat(Attraction attraction)
        {
            // Parent must be a Screens.GDTabbedPage, otherwise the cast throws
            // InvalidCastException. The chat screen is pushed on this page's navigation stack.
            await Navigation.PushAsync(new Screens.ChatScreen(((Screens.GDTabbedPage)Parent).notificationGroup, attraction));
        }

        /// <summary>
        /// Online: the search bar gets its colour and controls back.
        /// </summary>
        public void ShowOnline()
        {
            // Only the search controls are restored here. Register, NoAttractions and reloading
            // the tiles are left to OnAppearing and the connectivity handler.
            filterFrame.IsEnabled = true;
            searchBox.IsEnabled = true;
            filterFrame.BackgroundColor = Color.Green;
        }

        /// <summary>
        /// Offline: StartUp has greyed the search bar and shown the no-Internet
        /// message; Register goes off as well.
        /// </summary>
        public void ShowOffline()
        {
            // Only Register is switched off here. Confirm is turned off by
            // Current_ConnectivityChanged when the connection drops.
            RegisterButton.IsEnabled = false;
        }
    }
}
