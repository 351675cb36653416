/*
 * Android renderer registered for PinEntry that listens to the native control's key presses. A
 * Delete key-down is passed to the shared element by calling OnKeyPressed with an empty string,
 * which can raise PinEntry's KeyPress event. Every key, Delete included, is left unhandled so
 * normal text editing still happens.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using GaltaRo.Shared;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(GaltaRo.Shared.PinEntry), typeof(GaltaRo.iOS.PinEntryRenderer))]

namespace GaltaRo.iOS
{
    public class PinEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// Casts the base element to PinEntry, so this renderer only works with PinEntry elements.
        /// </summary>
        public new PinEntry Element
        {
            get
            {
                return (PinEntry)base.Element;
            }
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null && e.OldElement == null)
            {
                // The control stays with the renderer, so the handler is added once, at the first
                // element; it reads the current Element.
                Control.KeyPress += (sender, key) =>
                {
                    key.Handled = false;

                    // Only the down action counts, so each press is reported once and not again on
                    // release.
                    if (key.Event.Action == KeyEventActions.Down)
                    {
                        if (key.KeyCode == Android.Views.Keycode.Del)
                        {
                            Element.OnKeyPressed(string.Empty);
                            key.Handled = false;
                        }
                    }
                };
            }            
        }
    }
}
