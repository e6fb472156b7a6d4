// Stand-in for the web view plug-in's FormsWebView (Xam.Plugin.WebView, not served here; its
// renderer is a browser). It is compiled into BelbeTro.Mobile beside the plug-in's abstractions
// that the app carries. There is no browser and no script engine: a navigation raises
// OnNavigationStarted and, unless cancelled, the page counts as loaded (OnContentLoaded). Each
// injected script goes to ScriptHandler, the loaded page's part, which answers it (null when
// none is set) on a later turn of the main loop, as a browser answers later; CallLocalCallback is
// the page calling one of the app's callbacks.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Xam.Plugin.WebView.Abstractions.Enumerations;
using Xamarin.Forms;

namespace Xam.Plugin.WebView.Abstractions
{
    public class FormsWebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(FormsWebView),
            propertyChanged: (bindable, oldValue, newValue) => ((FormsWebView)bindable).FollowLink((string)newValue));

        public static readonly BindableProperty ContentTypeProperty = BindableProperty.Create(nameof(ContentType), typeof(WebViewContentType), typeof(FormsWebView), WebViewContentType.Internet);

        readonly Dictionary<string, Action<string>> _localCallbacks = new Dictionary<string, Action<string>>();

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public WebViewContentType ContentType
        {
            get => (WebViewContentType)GetValue(ContentTypeProperty);
            set => SetValue(ContentTypeProperty, value);
        }

        public Func<string, string> ScriptHandler { get; set; }

        public event EventHandler<DecisionHandlerDelegate> OnNavigationStarted;

        public event EventHandler OnContentLoaded;

        /// <summary>
        /// The page navigating to uri, as on setting Source or on a link followed in the page.
        /// An empty address loads nothing.
        /// </summary>
        public void FollowLink(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                return;
            var decision = new DecisionHandlerDelegate { Uri = uri };
            OnNavigationStarted?.Invoke(this, decision);
            if (!decision.Cancel)
                Device.BeginInvokeOnMainThread(() => OnContentLoaded?.Invoke(this, EventArgs.Empty));
        }

        public Task<string> InjectJavascriptAsync(string js)
        {
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.BeginInvokeOnMainThread(() => answer.SetResult(ScriptHandler?.Invoke(js)));
            return answer.Task;
        }

        public void AddLocalCallback(string functionName, Action<string> action) => _localCallbacks[functionName] = action;

        public void RemoveLocalCallback(string functionName) => _localCallbacks.Remove(functionName);

        public void CallLocalCallback(string functionName, string data)
        {
            if (_localCallbacks.TryGetValue(functionName, out var action))
                action(data);
        }
    }
}
