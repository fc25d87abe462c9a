/*
 * Builds and shows the user's list of active group searches, and reacts when a row is tapped. When
 * the device is online, updateList fetches the entries from the backend and caches each group,
 * attraction and image in the local database; when offline, or after any exception, it rebuilds
 * the entries from that cache. Each entry then becomes a summary row with a bar chart coloured by
 * how close the group's total is to the attraction's minimum, plus formatted dates. Summary rows
 * carry index = i, their position in activeSearches, and the tap handler reads a position from the
 * tapped frame's ClassId back into that same list. Depending on whether the entry has a GroupID,
 * the handler opens either an attraction detail panel or the group's chat screen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using GroupDiscount.DataManagers;
using GroupDiscount.DataObjects;
using System.ComponentModel;
using Microcharts;
using SkiaSharp;
using FFImageLoading.Forms;
using Xamarin.Forms.Maps;
using GroupDiscount.Custom_Renderers;
using Microsoft.AppCenter.Analytics;

namespace GroupDiscount
{
    public partial class ActiveSearches : ContentPage
    {
        public async Task updateList()
        {
            LoadingLayout.IsVisible = true;
            // The fade is not awaited, so the overlay fades in while the data load starts.
            LoadingLayout.FadeTo(0.5, 200);
            SpinningWheel.IsRunning = true;
            activeSearchesView.IsVisible = false;
            summary.Clear();
            activeSearches.Clear();
            // Set to 1 by any exception in the try, whether online or offline, which triggers the
            // cache fallback below.
            int connState = 0;

            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // This replaces the list instance that was cleared above with the backend's
                    // collection.
                    activeSearches = await getTable();
                    // The cached groups are wiped before the loop refills them, so an exception
                    // inside the loop leaves only the groups saved so far; the fallback then shows
                    // that partial set. A group is saved after its attraction and image, so every
                    // cached group can be read back.
                    await App.Database.ResetGroups();
                    for (int i = 0; i < activeSearches.Count; i++)
                    {
                        Attraction temp = activeSearches[i].Attraction;
                        List<AttractionImages> imageFromDB = await App.Database.GetAttractionImage(activeSearches[i].Attraction.AttractionID);
                        // The backend is asked for the image only when none is cached. An empty
                        // backend result throws at thisAttraction[0], which sends control to the
                        // cache fallback.
                        if (imageFromDB.Count == 0)
                        {
                            var thisAttraction = await backendManager.getAttraction("Attraction", Application.Current.Properties["UserID"].ToString(), activeSearches[i].Attraction.AttractionID.ToString());
                            await App.Database.SaveAttractionImageAsync(new AttractionImages { attractionID = activeSearches[i].Attraction.AttractionID, image = thisAttraction[0].Image });
                            temp.Image = thisAttraction[0].Image;
                        }
                        else
                        {
                            temp.Image = imageFromDB[0].image;
                        }
                        // The attraction is saved without its image, because the image is stored
                        // separately by AttractionID.
                        await App.Database.SaveAttractionAsync(new Attraction { AttractionID = temp.AttractionID, Name = temp.Name, NormalPrice = temp.NormalPrice, GroupPrice = temp.GroupPrice, CanBuyAtBooth = temp.CanBuyAtBooth, Address = temp.Address, AttractionTypeID = temp.AttractionTypeID, City = temp.City, Description = temp.Description, Latitude = temp.Latitude, Longitude = temp.Longitude, MinimumNumber = temp.MinimumNumber, Website = temp.Website });
                        // Only the AttractionID is stored with the group; both cache readers later
                        // rejoin the group to its attraction and image through that ID.
                        await App.Database.SaveGroupAsync(new UserAttractionInterestWithoutAttraction { GroupID = activeSearches[i].GroupID, UserID = activeSearches[i].UserID, AttractionID = activeSearches[i].Attraction.AttractionID, StartDate = activeSearches[i].StartDate, EndDate = activeSearches[i].EndDate, OurNumberOfPeople = activeSearches[i].OurNumberOfPeople, TotalNumberOfPeople = activeSearches[i].TotalNumberOfPeople });
                    }
                }
                else
                {
                    // Offline path: each cached group is rejoined to its cached attraction and
                    // image. The [0] lookups throw if either is missing, and the fallback then
                    // skips that group.
                    List<UserAttractionInterestWithoutAttraction> savedGroups = await App.Database.GetGroupsAsync();
                    for (int i = 0; i < savedGroups.Count; i++)
                    {
                        List<Attraction> attractions = await App.Database.GetAttractionAsync(savedGroups[i].AttractionID);
                        List<AttractionImages> images = await App.Database.GetAttractionImage(savedGroups[i].AttractionID);
                        attractions[0].Image = images[0].image;
                        activeSearches.Add(new UserAttractionInterest { GroupID = savedGroups[i].GroupID, UserID = savedGroups[i].UserID, Attraction = attractions[0], StartDate = savedGroups[i].StartDate, EndDate = savedGroups[i].EndDate, OurNumberOfPeople = savedGroups[i].OurNumberOfPeople, TotalNumberOfPeople = savedGroups[i].TotalNumberOfPeople });
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including a failed cache read, ends up here.
                connState = 1;
            }

            // This fallback sits outside the try, so it leaves out a cached group without its
            // cached attraction or image rather than throw with the loading overlay still shown.
            if (connState == 1)
            {
                // The server's entries are dropped, so only the cached ones are shown.
                activeSearches.Clear();
                List<UserAttractionInterestWithoutAttraction> savedGroups = await App.Database.GetGroupsAsync();
                for (int i = 0; i < savedGroups.Count; i++)
                {
                    List<Attraction> attractions = await App.Database.GetAttractionAsync(savedGroups[i].AttractionID);
                    List<AttractionImages> images = await App.Database.GetAttractionImage(savedGroups[i].AttractionID);
                    if (attractions.Count == 0 || images.Count == 0) continue;
                    attractions[0].Image = images[0].image;
                    activeSearches.Add(new UserAttractionInterest { GroupID = savedGroups[i].GroupID, UserID = savedGroups[i].UserID, Attraction = attractions[0], StartDate = savedGroups[i].StartDate, EndDate = savedGroups[i].EndDate, OurNumberOfPeople = savedGroups[i].OurNumberOfPeople, TotalNumberOfPeople = savedGroups[i].TotalNumberOfPeople });
                }
            }

            for (int i = 0; i < activeSearches.Count; i++)
            {
                // percent is the rounded ratio of TotalNumberOfPeople to MinimumNumber. For
                // example, 3 of 8 gives 37.5, which rounds to 38. With a positive total and a
                // minimum of 0, the float division gives Infinity, which later counts as 100 or
                // more.
                float a = activeSearches[i].TotalNumberOfPeople;
                float b = activeSearches[i].Attraction.MinimumNumber;
                float percent = (float)Math.Round((((a / b) * 100)));
                // The checks run in order, and each later match overwrites the colour. Exactly 20
                // keeps the starting red, exactly 40 stays orange and exactly 80 stays yellow,
                // because the bands use strict comparisons. 38 ends orange, 85 light green and 120
                // green.
                SKColor progressColor = SKColor.Parse("#e50000");
                if(percent< 20)
                {
                    progressColor = SKColor.Parse("#e50000"); //red
                }
                if (percent > 20)
                {
                    progressColor = SKColor.Parse("#e59400"); //Orange
                }
                if (percent > 40)
                {
                    progressColor = SKColor.Parse("#f2c97f"); //yellow3
                }
                if (percent > 60)
                {
                    progressColor = SKColor.Parse("#ffff00"); //yellow
                }
                if (percent > 80 && percent < 100)
                {
                    progressColor = SKColor.Parse("#00ff00"); //light green
                }
                if (percent >= 100)
                {
                    progressColor = SKColor.Parse("#00e500"); //Green
                }
                var entries = new[] { new Microcharts.Entry(percent) { Color = progressColor } };
                // MaxValue is fixed at 100, so the bar's height reads as a percentage of the
                // minimum group size.
                var chart = new BarChart { Entries = entries, MaxValue = 100, BackgroundColor = SKColor.Empty };
                string displayProgress;
                ImageSource chatIcon;
                // Values of 100 or more are shown as "100%", so an oversubscribed group never
                // displays more than that.
                if (percent < 100)
                {
                    displayProgress = percent.ToString() + '%';
                }
                else { displayProgress = "100%"; }
                
                chatIcon = ImageSource.FromResource("GroupDiscount.Resources.chat_icon.png");
                // Entries without a GroupID get no chat icon; tapping them opens the detail panel
                // instead of the chat.
                if (activeSearches[i].GroupID == null || activeSearches[i].GroupID == "") { chatIcon = null; }
                // Every entry reaching here has a cached image: the online path saved one and the
                // fallback skips entries without one. Each row's lambda keeps its own image list
                // and opens a new stream each time it is called.
                var image = await App.Database.GetAttractionImage(activeSearches[i].Attraction.AttractionID);
                // Dates are built from the ordinal day and the month name, so day 22 of month 6
                // gives "22nd June".
                summary.Add(new activeSearchSummary { name = activeSearches[i].Attraction.Name, dates = ConvertNumbertoOrder(activeSearches[i].StartDate.Day) + " " + ConvertMonthToText(activeSearches[i].StartDate.Month) + " to " + ConvertNumbertoOrder(activeSearches[i].EndDate.Day) + " " + ConvertMonthToText(activeSearches[i].EndDate.Month), image = ImageSource.FromStream(() => new System.IO.MemoryStream(image[0].image)), Chart = chart, Progress = displayProgress, index = i, chatIcon = chatIcon });
            }
            // The source is assigned only after summary is fully built.
            activeSearchesView.ItemsSource = summary;
            await LoadingLayout.FadeTo(0, 200);
            LoadingLayout.IsVisible = false;
            SpinningWheel.IsRunning = false;
            activeSearchesView.IsVisible = true;
            // The empty message is shown only while there are no groups.
            if (activeSearches.Count == 0)
            {
                NoGroups.Text = "You are not in any group! \n Register on the Attractions pane!";
                NoGroups.IsVisible = true;
            }
            else { NoGroups.IsVisible = false; }
        }

        /// <summary>
        /// Only 1, 2, 3, 21, 22, 23 and 31 get special suffixes; every other number gets "th", so
        /// 11 gives "11th" and 0 gives "0th".
        /// </summary>
        public string ConvertNumbertoOrder(int number)
        {
            string ordinal = "";
            switch (number)
            {
                case 1:
                    ordinal = "1st";
                    break;
                case 2:
                    ordinal = "2nd";
                    break;
                case 3:
                    ordinal = "3rd";
                    break;
                case 21:
                    ordinal = "21st";
                    break;
                case 22:
                    ordinal = "22nd";
                    break;
                case 23:
                    ordinal = "23rd";
                    break;
                case 31:
                    ordinal = "31st";
                    break;
                default:
                    ordinal = number.ToString() + "th";
                    break;
            }
            return ordinal;
        }

        /// <summary>
        /// Any month outside 1 to 12 matches no case and returns an empty string.
        /// </summary>
        public string ConvertMonthToText(int month)
        {
            string monthString = "";
            switch (month)
            {
                case 1:
                    monthString = "January";
                    break;
                case 2:
                    monthString = "February";
                    break;
                case 3:
                    monthString = "March";
                    break;
                case 4:
                    monthString = "April";
                    break;
                case 5:
                    monthString = "May";
                    break;
                case 6:
                    monthString = "June";
                    break;
                case 7:
                    monthString = "July";
                    break;
                case 8:
                    monthString = "August";
                    break;
                case 9:
                    monthString = "September";
                    break;
                case 10:
                    monthString = "October";
                    break;
                case 11:
                    monthString = "November";
                    break;
                case 12:
                    monthString = "December";
                    break;
            }
            return monthString;
        }

        /// <summary>
        /// Returns the backend's collection as-is; updateList uses it as the new activeSearches
        /// list.
        /// </summary>
        public async Task<ObservableCollection<UserAttractionInterest>> getTable()
        {
            return await backendManager.getCurrentUserInterests("False");
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The tapped layout must hold the shadow frame at child 0 and the visible frame at
            // child 1, otherwise these casts throw.
            AbsoluteLayout abs = (AbsoluteLayout)sender;
            Frame shadowFrame = (Frame)abs.Children[0];
            Frame actualFrame = (Frame)abs.Children[1];
            // Both frames shrink together; on release only the shadow's return is awaited, so the
            // visible frame finishes alongside it.
            await Task.WhenAll(
                actualFrame.ScaleTo(0.85, 200, Easing.BounceIn),
                shadowFrame.ScaleTo(0.8, 200, Easing.BounceIn)
                );
            actualFrame.ScaleTo(1, 200, Easing.BounceOut);
            await shadowFrame.ScaleTo(1, 200, Easing.BounceOut);
            // The parsed ClassId must be the entry's position in activeSearches, otherwise the
            // wrong entry or an out-of-range index is read.
            index = int.Parse(shadowFrame.ClassId);
            if (activeSearches[index].GroupID == null || activeSearches[index].GroupID == "")
            {
                // Update and Remove can be used only while the device is connected.
                if (CrossConnectivity.Current.IsConnected) { Update.IsEnabled = true; Remove.IsEnabled = true; }
                else { Update.IsEnabled = false; Remove.IsEnabled = false; }
                AttractionInfo.IsVisible = true;
                AttractionInfoShadow.IsVisible = true;
                AttractionBanner.StartAd(new string[] { activeSearches[index].Attraction.Name, activeSearches[index].Attraction.Address, activeSearches[index].Attraction.City });
                GrayLayout.IsVisible = true;
                AttractionImage.StyleId = activeSearches[index].Attraction.AttractionID.ToString();
                // The lambda keeps this row's image, so a quick second tap cannot change which image
                // is shown.
                byte[] attractionImage = activeSearches[index].Attraction.Image;
                AttractionImage.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(attractionImage));
                AttractionName.Text = activeSearches[index].Attraction.Name;
                Prices.Text = "Single: £" + activeSearches[index].Attraction.NormalPrice + "   |   Group: £" + activeSearches[index].Attraction.GroupPrice;
                Position position = new Position(activeSearches[index].Attraction.Latitude, activeSearches[index].Attraction.Longitude);
                MapSpan mapSpan = null;
                // A coordinate of 0 in either field counts as having no location. The map span
                // stays null, and the map and its pins are left as they were.
                if (position.Latitude != 0 && position.Longitude != 0) { mapSpan = MapSpan.FromCenterAndRadius(position, Xamarin.Forms.Maps.Distance.FromKilometers(2)); }

                if (mapSpan != null)
                {
                    // Pins are cleared first so that only the tapped attraction's pin is on the
                    // map.
                    AddressMap.Pins.Clear();
                    pin = new Pin
                    {
                        Type = PinType.Place,
                        Position = position,
                        Label = activeSearches[index].Attraction.Name,
                        Address = activeSearches[index].Attraction.Address,
                    };

                    AddressMap.MoveToRegion(mapSpan);
                    AddressMap.Pins.Add(pin);
                }
                Description.Text = activeSearches[index].Attraction.Description;
                DescriptionShadow.Text = activeSearches[index].Attraction.Description;
                MinimumNumber.Text = "Minimum persons required for group price: " + activeSearches[index].Attraction.MinimumNumber;
                // The shadow and gray fades are not awaited; only the panel's own fade-in is
                // waited for before the gray backdrop starts.
                AttractionInfoShadow.FadeTo(0.5, 200);
                await AttractionInfo.FadeTo(1, 200);
                GrayLayout.FadeTo(0.7, 200);
            }
            else
            {
                // Entries with a group open its chat screen, which receives the GroupID and the
                // attraction.
                await Navigation.PushAsync(new Screens.ChatScreen(activeSearches[index].GroupID, activeSearches[index].Attraction), false);
            }
        }
    }
}
