// Replacement for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android: EntryRenderer,
// ElementChangedEventArgs, and the ExportRenderer attribute), which exists only on a phone. This is
// a stand-in written from the app's calls in PinEntryRenderer: a host attaches an Entry with
// SetElement, which creates the native EditText and calls OnElementChanged, as Android does.
using System;
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>
    /// IRegisterable lets Xamarin.Forms' Registrar create the renderer registered for an Entry.
    /// </summary>
    public class EntryRenderer : IRegisterable
    {
        public Entry Element { get; private set; }

        /// <summary>
        /// The native field; created when the first element is attached.
        /// </summary>
        public EditText Control { get; private set; }

        /// <summary>
        /// Attaches element (an Entry, or null to detach) and calls OnElementChanged with the
        /// previous and the new element.
        /// </summary>
        public void SetElement(VisualElement element)
        {
            if (element != null && !(element is Entry))
            {
                throw new ArgumentException($"{GetType().Name} renders an Entry, not a {element.GetType().Name}.", nameof(element));
            }

            var oldElement = Element;
            var newElement = (Entry)element;
            Element = newElement;

            if (Control == null && newElement != null)
            {
                Control = new EditText(new Context());
            }

            OnElementChanged(new ElementChangedEventArgs<Entry>(oldElement, newElement));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
        }
    }
}

namespace Xamarin.Forms
{
    /// <summary>
    /// Registers a renderer for an element type; Xamarin.Forms' Registrar reads it like any
    /// HandlerAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
