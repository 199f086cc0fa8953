/*
 * Shows web content in a QTPWindow, either by loading a URL or by rendering an HTML string, chosen
 * once on load by isURL, so callers set the properties before the window loads. After each
 * navigation a script that swallows script errors is put into the page head, and the body overflow
 * is set to hidden; LoadCompleted hides the overflow again. Public methods reload, move through
 * history, switch URL or take focus. Unloading disposes the browser, closes the window and forces
 * a full garbage collection.
 */
using System;
using System.Windows;

namespace VelviTecPro
{
    /// <summary>
    /// Interaction logic for WebBrowserWindow.xaml
    /// </summary>
    public partial class WebBrowserWindow : QTPWindow
    {
        public string id { get; set; }
        public bool isURL { get; set; }
        public string URL { get; set; }
        public string HTML { get; set; }
        public string BackgroundColor { get; set; }
        public bool DisableScrollBars { get; set; }
        /// <summary>
        /// Assigns window.onerror a handler that returns true, which marks the error as handled so
        /// the browser shows no script error prompt.
        /// </summary>
        private const string DisableScriptError = "function noError() { return true; }   window.onerror = noError;";
        public WebBrowserWindow()
        {
            InitializeComponent();
        }

        public void ReloadPage()
        {
            // Browser errors are swallowed here and in NextPage and PreviousPage, so a failed call
            // leaves the current page shown.
            try
            {
                thisWWWBrowser.Refresh();
            }
            catch
            {
            }

        }



        public void NextPage()
        {
            try
            {
                thisWWWBrowser.GoForward();
            }
            catch
            {
            }
        }



        public void PreviousPage()
        {
            try
            {
                thisWWWBrowser.GoBack();
            }
            catch
            {
            }
        }

        public void ChangeURL(string NewURL)
        {
            // The Uri constructor throws on a malformed or relative string, and this method does
            // not catch it, unlike Window_Loaded.
            thisWWWBrowser.Source = new Uri(NewURL);
        }

        public void MyNavigateToString(string NewStream)
        {
            // Without either option the markup passes through unchanged; otherwise it is wrapped
            // in a body tag. Example: DisableScrollBars true and BackgroundColor "white" give
            // <body scroll='no' style='background-color:white'> followed by NewStream and </body>.
            if (DisableScrollBars || !string.IsNullOrEmpty(BackgroundColor))
            {
                string tag = "<body ";
                if (DisableScrollBars)
                {
                    tag += "scroll='no' ";
                }
                if (!string.IsNullOrEmpty(BackgroundColor))
                {
                    tag += "style='background-color:" + BackgroundColor + "'";
                }
                tag += ">";
                string finalstream = tag + NewStream + "</body>";
                thisWWWBrowser.NavigateToString(finalstream);
                return;
            }
            thisWWWBrowser.NavigateToString(NewStream);
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.isURL)
            {
                // A null or empty URL leaves the browser blank, and a malformed one is reported in
                // a message box.
                if (URL != null && URL != "")
                {
                    try
                    {
                        thisWWWBrowser.Source = new Uri(URL);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
            else
            {
                if (HTML != null && HTML != "")
                {
                    try
                    {
                        MyNavigateToString(HTML);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }


        public void SetFocus()
        {
            // The worker thread only posts the work back through the browser's Dispatcher, so
            // Activate and Focus run on the UI thread; Invoke blocks that worker, not the caller.
            var ts = new System.Threading.ThreadStart(() =>
            {
                // Call on UI thread.
                this.thisWWWBrowser.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    Activate();
                    thisWWWBrowser.Focus();
                }));
            });

            System.Threading.Thread thread = new System.Threading.Thread(ts);
            thread.Start();
        }


        private void thisWWWBrowser_Navigated( object sender, System.Windows.Navigation.NavigationEventArgs e )
        {
            InjectDisableScript();
            HideOverflow(sender);
        }

        private void InjectDisableScript()
        {
            mshtml.HTMLDocumentClass d = this.thisWWWBrowser.Document as mshtml.HTMLDocumentClass;

            mshtml.HTMLDocument doc = this.thisWWWBrowser.Document as mshtml.HTMLDocument;
            mshtml.IHTMLScriptElement scriptObject = (mshtml.IHTMLScriptElement)doc.createElement("SCRIPT");

            scriptObject.type = "text/javascript";
            scriptObject.text = DisableScriptError;
            // The script element goes into the page head, and a page with no head element gets no
            // script.
            mshtml.IHTMLElementCollection elc = d.getElementsByTagName("head");
            foreach (mshtml.IHTMLElement element in elc)
            {
                mshtml.HTMLHeadElementClass docHead =
                    (mshtml.HTMLHeadElementClass)element;
                docHead.appendChild((mshtml.IHTMLDOMNode)scriptObject);
            }

        }

        private void CollectGarbage()
        {
            // The second Collect reclaims objects whose finalizers ran during
            // WaitForPendingFinalizers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        private void QTPWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Disposal errors are ignored so that closing the window and the collection below
            // still run.
            try
            {
                thisWWWBrowser.Dispose();
                thisWWWBrowser = null;
            }
            catch
            {
            }

            try
            {
                QTPWindow qtp = (QTPWindow)sender;
                qtp.Close();
                qtp = null;
            }
            catch
            {
            }
            CollectGarbage();
        }

        private void thisWWWBrowser_LoadCompleted( object sender, System.Windows.Navigation.NavigationEventArgs e )
        {
            HideOverflow(sender);
        }


        private void HideOverflow( object sender )
        {
            string command = "document.body.style.overflow ='hidden'";
            System.Windows.Controls.WebBrowser webBrowser = (System.Windows.Controls.WebBrowser)sender;
            // Runs the command as JavaScript through the page's execScript function, hiding the
            // body's scroll bars.
            webBrowser.InvokeScript( "execScript", new object[] { command, "JavaScript" } );
        }
    }




}
