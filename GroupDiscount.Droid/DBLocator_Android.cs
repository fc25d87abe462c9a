/*
 * Maps a file name to a full path inside the app's personal folder on the device, implementing the
 * shared IDBLocator interface so that shared code can open local files without knowing the Android
 * storage layout.
 */
using System;
using System.IO;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Firebase;
using Firebase.Iid;
using Firebase.Messaging;
using GroupDiscount;
using GroupDiscount.DataManagers;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.CurrentActivity;
using WindowsAzure.Messaging;
using Xamarin.Forms;

namespace GroupDiscount.Droid
{
    public class DBLocator_Android : IDBLocator
    {
        public string GetFileLocalPath(string filename)
        {            
            // On Android the Personal special folder resolves to the app's private files
            // directory; if filename is already rooted, Path.Combine returns it unchanged.
            return System.IO.Path.Combine(System.Environment.
            GetFolderPath(System.Environment.SpecialFolder.Personal), filename);
        }        
    }

}
