using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Elnera.Example
{
    /// <summary>
    /// Android's part of the start and no more: launches the head's launcher activity as the launcher
    /// would. The stand-in device prints what the app shows.
    /// </summary>
    public static class Launcher
    {
        public static FormsAppCompatActivity LaunchMainActivity()
        {
            var activityType = typeof(Elnera.Droid.MainActivity).Assembly.GetTypes()
                .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = (FormsAppCompatActivity)Activator.CreateInstance(activityType);
            activityType.GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(activity, new object[] { new Bundle() });
            return activity;
        }

        /// <summary>The user leaves the app: Android pauses the activity before the process ends.</summary>
        public static void Leave(FormsAppCompatActivity activity)
        {
            activity.GetType().GetMethod("OnPause", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(activity, null);
        }

        public static void Main()
        {
            var activity = LaunchMainActivity();
            // The app runs until standard input ends or a line is entered.
            Console.ReadLine();
            Leave(activity);
        }
    }
}
