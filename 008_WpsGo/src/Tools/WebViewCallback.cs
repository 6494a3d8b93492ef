using System;
using System.Runtime.InteropServices;

namespace WpsGo.Tools
{
    /// <summary>
    /// The object the dictionary page scripts reach as chrome.webview.hostObjects.WebViewCallback.
    /// They send the page's first result text once, with the engine's name and the script's tick
    /// count, and it hands them to the window that registered it.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class WebViewCallback
    {
        private readonly Action<string, string, int> onMessage;

        public WebViewCallback(Action<string, string, int> onMessage)
        {
            this.onMessage = onMessage;
        }

        public void SendMessage(string text, string engine, int count)
        {
            onMessage(text, engine, count);
        }
    }
}
