/*
 * Extends WebView with a bindable property that carries a JavaScript-evaluating function out to a
 * binding source.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GaltaRo.Shared
{
	public class WebViewer : WebView
	{
        /// <summary>
        /// With OneWayToSource, a value assigned on the view flows to the bound source. It stays
        /// null until something assigns it.
        /// </summary>
        public static BindableProperty EvaluateJavascriptProperty = BindableProperty
            .Create("EvaluateJavascript", typeof(Func<string, Task<string>>), typeof(WebViewer), default(Func<string, Task<string>>), BindingMode.OneWayToSource);

        public Func<string, Task<string>> EvaluateJavascript
        {
            set { SetValue(EvaluateJavascriptProperty, value); }
            get { return (Func<string, Task<string>>)GetValue(EvaluateJavascriptProperty); }
        }

        public WebViewer()
		{
		}
	}
}
