using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Elnera.Example;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elnera.Tests
{
    /// <summary>
    /// A fresh stand-in device for each test: its own files folder, the app started through MainActivity.
    /// </summary>
    public static class TestDevice
    {
        public static string FilesFolder => Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Documents");
        public static string BookFolder => Path.Combine(FilesFolder, "BookFolder");

        public static void New()
        {
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("elnera-device").FullName);
            // A new device's app process starts with none of the last one's settings in memory.
            App.database = null;
            var settings = typeof(SharedSettings);
            ((Dictionary<string, PersistedSetting>)settings.GetField("AllPersistedSettings", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            settings.GetField("LoadedFromDb", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        /// <summary>Starts (or restarts) the app on the current device, as the launcher does.</summary>
        public static App Start()
        {
            App.database = null;
            Launcher.LaunchMainActivity();
            return (App)Application.Current;
        }

        public static Page Shown(Application app)
        {
            var page = app.MainPage;
            if (page.Navigation.ModalStack.Count > 0)
            {
                page = page.Navigation.ModalStack[page.Navigation.ModalStack.Count - 1];
            }
            return page is NavigationPage navigation ? navigation.CurrentPage : page;
        }

        public static T WaitFor<T>(Func<T> probe, int seconds = 20)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            T value;
            while (!IsSet(value = probe()) && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(50);
            }
            return value;
        }

        static bool IsSet<T>(T value) => value is bool b ? b : value != null;
    }
}
