/*
 * Registers a custom Android application class whose create and terminate hooks only call the base
 * class.
 */
using System;
using Android.App;
using Android.OS;
using PushSharp;
using PushSharp.Client;
using Android;
using Android.Content;
using System.Runtime.CompilerServices;
using Android.Util;
namespace WordClickAndroid
{
    [Application ]
    public class MyApplication : Android.App.Application
    {
        /// <summary>
        /// Xamarin.Android uses this handle-and-ownership constructor to wrap the Java-side
        /// application instance in this managed class.
        /// </summary>
        public MyApplication (IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base (handle, transfer)
        {

        }
        public override void OnTerminate()
        {
            base.OnTerminate();
        }
        public override void OnCreate()
        {
            base.OnCreate();
        }
    }
}
