/*
 * Registers a renderer for every Xamarin.Forms Picker on Android that, after the base renderer
 * builds the native control, swaps its background for an empty drawable.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Evritro.Mobile.SppMobile.Droid.Common.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;
using Color = Android.Graphics.Color;
using String = System.String;

[assembly: ExportRenderer(typeof(Picker), typeof(CustomPickerRenderer))]

namespace Evritro.Mobile.SppMobile.Droid.Common.Renderers
{
    internal class CustomPickerRenderer : PickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                // A fresh GradientDrawable with no fill color and a zero-width transparent stroke
                // draws nothing, so the native picker's default background is not shown.
                var gd = new GradientDrawable();
                gd.SetStroke(0, Color.Transparent);
                Control.SetBackground(gd);
            }
        }
    }
}
