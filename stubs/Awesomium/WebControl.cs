// Plain stand-in for the Awesomium browser engine, which no registry serves: only the members the
// program uses. The page is shown by WPF's own WebBrowser, hosted as this control's content.
using System;
using System.Windows.Controls;

namespace Awesomium.Core
{
    public class FrameEventArgs : EventArgs
    {
        public FrameEventArgs(bool isMainFrame)
        {
            IsMainFrame = isMainFrame;
        }

        public bool IsMainFrame { get; private set; }
    }

    public class DocumentReadyEventArgs : EventArgs
    {
    }
}

namespace Awesomium.Windows.Controls
{
    using Awesomium.Core;

    public class WebControl : ContentControl, IDisposable
    {
        private readonly WebBrowser _browser = new WebBrowser();
        private Uri _source;
        private Uri _home;

        public event EventHandler<FrameEventArgs> LoadingFrameComplete;
        public event EventHandler<DocumentReadyEventArgs> DocumentReady;

        public WebControl()
        {
            Content = _browser;
            _browser.LoadCompleted += (sender, e) =>
            {
                // The sender of both events is this control, as the program expects.
                if (LoadingFrameComplete != null)
                    LoadingFrameComplete(this, new FrameEventArgs(true));
                if (DocumentReady != null)
                    DocumentReady(this, new DocumentReadyEventArgs());
            };
        }

        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                if (_home == null)
                    _home = value;
                _browser.Navigate(value);
            }
        }

        /// <summary>WPF's WebBrowser cannot be transparent; the flag is kept only.</summary>
        public bool IsTransparent { get; set; }

        public void Reload(bool ignoreCache)
        {
            _browser.Refresh(ignoreCache);
        }

        public void GoBack()
        {
            if (_browser.CanGoBack)
                _browser.GoBack();
        }

        public void GoForward()
        {
            if (_browser.CanGoForward)
                _browser.GoForward();
        }

        public void GoToHome()
        {
            if (_home != null)
                _browser.Navigate(_home);
        }

        public void ZoomIn()
        {
            Zoom("(parseFloat(document.body.style.zoom || 1) + 0.1)");
        }

        public void ZoomOut()
        {
            Zoom("(parseFloat(document.body.style.zoom || 1) - 0.1)");
        }

        public void ResetZoom()
        {
            Zoom("1");
        }

        private void Zoom(string value)
        {
            try
            {
                _browser.InvokeScript("execScript", new object[] { "document.body.style.zoom = " + value + ";", "JavaScript" });
            }
            catch
            {
                // No page is loaded yet.
            }
        }

        public void Dispose()
        {
            _browser.Dispose();
        }
    }
}
