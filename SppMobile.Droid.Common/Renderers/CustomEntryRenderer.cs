/*
 * Registers a renderer for every Xamarin.Forms Entry on Android that, once the base renderer has
 * built the native control, replaces that control's background with a transparent color.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Evritro.Mobile.SppMobile.Droid.Common.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;
using Color = Android.Graphics.Color;
using String = System.String;

[assembly: ExportRenderer(typeof(Entry), typeof(CustomEntryRenderer))]

namespace Evritro.Mobile.SppMobile.Droid.Common.Renderers
{
    public class CustomEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // The null-conditional call skips the change whenever no native control exists.
            Control?.SetBackgroundColor(Color.Transparent);
        }
    }
}
