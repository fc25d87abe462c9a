/*
 * Sets up the Xamarin.Forms application. The constructor starts App Center analytics and crash
 * reporting, then opens a navigation stack whose root is the Login page for the given group and
 * attraction. Static properties hand out shared, lazily created instances of the local chat
 * database and of the vote and chat services, and the two service getters are serialized by one
 * lock object. On iOS, when the app sleeps or resumes while a ChatScreen is the top page, the
 * event is forwarded to that screen.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.WindowsAzure.MobileServices;
using System.Net.Http;
using System.Net;
using System.Security.Cryptography;
using System.Net.Http.Headers;
using static System.Net.WebRequestMethods;
using JWT;
using GroupDiscount.Services;
using GroupDiscount.DataManagers;
using GroupDiscount.Screens;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter;

namespace GroupDiscount
{
	public class App : Application
	{
		private bool authenticated = false;
		private static BackupDB database;
		private static VoteServices voteServices;
		private static ChatServices chatServices;
		BackendManager backendManager;

        /// <summary>
        /// Created on first read, using the file path that the platform's IDBLocator service
        /// resolves for "Chat.db3"; every later read returns the same BackupDB.
        /// </summary>
        public static BackupDB Database
        {
            get
            {
                if (database == null)
                {
                    database = new BackupDB(DependencyService.Get<IDBLocator>().GetFileLocalPath("Chat.db3"));
                }
                return database;
            }
        }

        public static ChatServices ChatService
        {
            get
            {
                // Both service getters lock the same padlock, so two threads reading at once
                // cannot each store their own instance; after the first read the field keeps the
                // DefaultChatService value it got then.
                lock (padlock)
                {
                    if (chatServices == null)
                    {
                        chatServices = ChatServices.DefaultChatService;
                    }
                    return chatServices;
                }
            }
        }

        public static VoteServices VoteService
        {
            get
            {
                lock (padlock)
                {
                    if (voteServices == null)
                    {
                        voteServices = VoteServices.DefaultVoteService;
                    }
                    return voteServices;
                }
            }
        }

        /// <summary>
        /// groupid and attraction are passed unchanged to the Login page, which becomes the root of
        /// the navigation stack.
        /// </summary>
        public App(string groupid, Attraction attraction)
		{
            backendManager = BackendManager.DefaultManager;

            // Registers the Analytics and Crashes services with App Center, reading one secret per
            // platform from the semicolon-separated string.
            AppCenter.Start("android={Your Android App secret here};"
                  + "uwp={Your UWP App secret here};"
                  + "ios={Your iOS App secret here};",
                  typeof(Analytics), typeof(Crashes));
            

            // The navigation bar text uses RGB 47,85,151 on a white bar.
            MainPage = new NavigationPage(new Login(groupid, attraction))
			{
				BarTextColor = Color.FromRgb(47,85,151),
				BarBackgroundColor = Color.White
			};
		}

		/// <summary>
		/// Shared by the ChatService and VoteService getters; being static readonly, it exists
		/// before either getter can run.
		/// </summary>
		static readonly object padlock = new object();
		protected override void OnStart()
		{
            
        }

        /// <summary>
        /// Stays null until Init is called, and the private setter makes Init the only way to
        /// assign it.
        /// </summary>
        public static IAuthenticate Authenticator { get; private set; }
        public static void Init(IAuthenticate authenticator)
        {
            Authenticator = authenticator;
        }

        protected override void OnSleep()
        {
            try
            {
                // On iOS only, the page at index Count - 1 is the top of the navigation stack, and
                // a ChatScreen there gets its disappearing logic run. An empty stack or a null
                // MainPage throws inside the try and is caught, so the sleep goes ahead without
                // forwarding.
                if (DeviceInfo.Platform == DevicePlatform.iOS && Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack[Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count - 1].GetType() == typeof(ChatScreen))
                {
                    ((ChatScreen)Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack[Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count - 1]).fireOnDisappearing();
                }
            }
            catch (Exception e)
            {

            }
        }

        protected override void OnResume()
        {
            try
            {
                // This mirrors OnSleep: on resume, a ChatScreen at the top of the iOS stack gets
                // its appearing logic run, and the lookup has the same catch-all around it.
                if (DeviceInfo.Platform == DevicePlatform.iOS && Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack[Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count - 1].GetType() == typeof(ChatScreen))
                {
                    ((ChatScreen)Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack[Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count - 1]).fireOnAppearing();
                }
            }
            catch (Exception e)
            {

            }

        }
    }
}
