/*
 * Runs the main window's macro actions on named controls. Each action's Parameters entries are
 * ';'-separated strings; the handlers take the text after the first ';' as a control name or a
 * value, and often resolve it through ConvertSourceControl, using the first entry of the result.
 * The matching controls or elements are found by name, and the handlers change their video, image,
 * text, opacity or template, drive the web browser controls, print, play a sound, adjust timers,
 * scroll data grids or set DataView row filters. QTPTimers and DispatcherTimers are kept in step
 * by name, each DispatcherTimer's Tag holding its timer's name, so template changes and timer
 * actions must add and remove entries in both lists together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

using System.Windows.Ink;
using System.Drawing;
using System.Windows.Interop;
using System.Timers;

using RalteVia;

namespace VelviTecPro
{
    ///<summary>
    /// Interaction logic for MainWindow.xaml
    ///</summary>
    public partial class MainWindow : QTPWindow
    {
        #region Change Video
        /// <summary>
        /// Parameters[0] gives the name of the target controls and Parameters[1] the new source,
        /// both as the text between the first and second ';'. The source is resolved through
        /// ConvertSourceControl, and its first entry wins. For "x;clip.mp4", if the conversion
        /// returns null or an empty list, VideoSource becomes the raw text "clip.mp4".
        /// </summary>
        private void mChangeVideo(QTPMacroAction Action, string WindowID, string ControlID)
        {
            string videoControlToFind = Action.Parameters[0];
            string[] delimeters = { ";" };
            // StringSplitOptions.None keeps empty parts, so index 1 is always the text between the
            // first and second ';', even when it is empty; every parameter read this way must
            // contain at least one ';'.
            string[] videoControlToFindDelim = videoControlToFind.Split(delimeters, StringSplitOptions.None);
            
            // Every control sharing the name is changed, and the source is split and converted
            // again for each one.
            foreach (QTPControl qtpControl in this.FindQTPControlsByName(videoControlToFindDelim[1]))
            {
                string newSource = Action.Parameters[1].Split(delimeters, StringSplitOptions.None)[1];
                List<string> source = this.ConvertSourceControl(newSource);
                // The raw parameter text is the fallback when the conversion yields nothing
                // usable.
                if (source != null && source.Count >= 1)
                {
                    qtpControl.VideoSource = source[0];
                }
                else
                {
                    qtpControl.VideoSource = Action.Parameters[1].Split(delimeters, StringSplitOptions.None)[1];
                }
            }
        }

        #endregion

        #region Change - Text
        /// <summary>
        /// Parameters[0] names the controls, Parameters[1] is the text source resolved through
        /// ConvertSourceControl, and an optional Parameters[2] decides between appending and
        /// replacing.
        /// </summary>
        private void mChangeText(QTPMacroAction Action, string WindowID, string ControlID)
        {
            // With fewer than three parameters, the text is always replaced.
            string append = "false";
            if (Action.Parameters != null && Action.Parameters.Count >= 3)
            {
                // For "Append;True" the flag text is "True".
                append = Action.Parameters[2].Split(new char[] { ';' })[1];
            }
            string changeText = Action.Parameters[0];
            string[] stringSeparators = new string[] { ";" };
            string[] controlParts = changeText.Split(stringSeparators, StringSplitOptions.None);
            foreach (QTPControl qtpControl in this.FindQTPControlsByName(controlParts[1]))
            {
                List<string> stream = this.ConvertSourceControl(Action.Parameters[1].Split(new char[] { ';' })[1]);
                // A control is left untouched unless the conversion gives a non-null, non-empty
                // list with a non-null first entry.
                if (stream != null && stream.Count >= 1 && stream[0] != null)
                {
                    // ToUpper makes "true", "True" and "TRUE" all append; any other text replaces.
                    if (append.ToUpper() == "TRUE")
                    {
                        // The source is converted once more here, and the first entry of that
                        // result is appended to the existing text.
                        qtpControl.Text += this.ConvertSourceControl(Action.Parameters[1].Split(new char[] { ';' })[1])[0];
                    }
                    else
                    {
                        // The replace path converts yet again and checks the result before
                        // assigning it.
                        List<string> streamResult = this.ConvertSourceControl(Action.Parameters[1].Split(new char[] { ';' })[1]);
                        if (streamResult != null && streamResult.Count > 0)
                            qtpControl.Text = streamResult[0];
                    }
                }
            }
        }

        #endregion

        #region Delete Last Char
        /// <summary>
        /// Removes the final character from the Text of each control with the given name. For "abc"
        /// the result is "ab", and repeated calls stop at the empty string.
        /// </summary>
        private void mDeleteLastChar(QTPMacroAction Action, string WindowID, string ControlID)
        {
            string deleteLastChar = Action.Parameters[0];
            string[] stringSeparators = new string[] { ";" };
            string[] controlParts = deleteLastChar.Split(stringSeparators, StringSplitOptions.None);
            foreach (QTPControl qtpControl in this.FindQTPControlsByName(controlParts[1]))
            {
                // The length check keeps Substring from being called with a length of -1 on empty
                // text.
                if (qtpControl.Text.Length > 0)
                    qtpControl.Text = qtpControl.Text.Substring(0, qtpControl.Text.Length - 1);
            }
        }

        #endregion

        #region Change - Image
        /// <summary>
        /// Parameters[0] names the controls and Parameters[1] is resolved through
        /// ConvertSourceControl; the first entry becomes ImageSource only when the list has
        /// entries, otherwise the image is left unchanged.
        /// </summary>
        private void mChangeImage(QTPMacroAction Action, string WindowID, string ControlID)
        {
            string changeImage = Action.Parameters[0];
            string[] stringSeparators = new string[] { ";" };
            string[] controlParts = changeImage.Split(stringSeparators, StringSplitOptions.None);
            foreach (QTPControl qtpControl in this.FindQTPControlsByName(controlParts[1]))
            {
                List<string> stream = this.ConvertSourceControl(Action.Parameters[1].Split(new char[] { ';' })[1]);
                if (stream.Count() > 0)
                {
                    // The source is converted a second time for the assignment.
                    qtpControl.ImageSource = this.ConvertSourceControl(Action.Parameters[1].Split(new char[] { ';' })[1])[0];
                }
            }
        }

        #endregion

        #region Change - Template
        /// <summary>
        /// Swaps the template shown in a TemplateViewer control. The order is: close the browser
        /// child windows, run the outgoing template's Close macros, remove its timers, switch the
        /// source, register the new timers, build a fresh canvas of child controls, hand it to the
        /// viewer with the chosen transitions, then run the new template's Load macros.
        /// </summary>
        private void mChangeTemplate(QTPMacroAction Action, string WindowID, string ControlID)
        {
            bool useTransitionColor = false;
            bool useTransitionMask = false;
            bool useTransitionPerspective = false;
            bool useFadeTransition = false;

            // The four transition flags are read only when there are at least six parameters;
            // otherwise all of them stay false.
            if (Action.Parameters.Count >= 6)
            {
                // Convert.ToBoolean accepts "True" or "False" in any case and throws
                // FormatException for other text.
                useTransitionColor = Convert.ToBoolean(Action.Parameters[2].Split(new char[] { ';' })[1]);
                useTransitionMask = Convert.ToBoolean(Action.Parameters[3].Split(new char[] { ';' })[1]);
                useTransitionPerspective = Convert.ToBoolean(Action.Parameters[4].Split(new char[] { ';' })[1]);
                useFadeTransition = Convert.ToBoolean(Action.Parameters[5].Split(new char[] { ';' })[1]);
            }

            // Unlike the other handlers, the control name itself goes through
            // ConvertSourceControl, and only the first entry is used to find the controls.
            List<string> templateSource = this.ConvertSourceControl(Action.Parameters[0].Split(new char[] { ';' })[1]);

            foreach (QTPControl ctrl in this.FindQTPControlsByName(templateSource[0]))
            {
                // Every open web browser child window is closed before the template changes.
                if (MainApp.WebBrowserChildren != null && MainApp.WebBrowserChildren.Count > 0)
                {
                    foreach (WebBrowserWindow child in MainApp.WebBrowserChildren)
                    {
                        child.Close();
                    }
                }
                // The list is set to null rather than emptied, so later users of
                // MainApp.WebBrowserChildren must check for null, as the check above does.
                MainApp.WebBrowserChildren = null;

                // This reads the outgoing template from the current TemplateViewerSource, so it
                // must run before the assignment below replaces that source. Otherwise the Close macros of the
                // new template would run instead.
                QTPTemplate t = QTPTemplateFromFileName(ConvertTemplateFolder(ctrl.TemplateViewerSource));
                if (t != null && t.QTPMacroDefs != null && t.QTPMacroDefs.Count > 0)
                {
                    this.RunMacros(t.QTPMacroDefs, "Close", "0", "0");
                }
                // The outgoing template's timers are stopped and removed from both lists, as
                // Delete Timer does, so they stop ticking and name lookups reach the new ones.
                if (t != null && t.QTPTimers != null && DispatcherTimers != null && QTPTimers != null)
                {
                    // Each outgoing timer is matched by name: the DispatcherTimer by its Tag text
                    // and the QTPTimer by its Name.
                    foreach (QTPTimer oldTimer in t.QTPTimers)
                    {
                        DispatcherTimer oldDispatcherTimer = DispatcherTimers.Find(dpt => dpt.Tag.ToString() == oldTimer.Name);
                        if (oldDispatcherTimer != null)
                        {
                            oldDispatcherTimer.Stop();
                            DispatcherTimers.Remove(oldDispatcherTimer);
                        }
                        // When no QTPTimer has that name, Find returns null and Remove just
                        // returns false.
                        QTPTimers.Remove(QTPTimers.Find(qtpt => qtpt.Name == oldTimer.Name));
                    }
                }

                // From this point ctrl.TemplateViewerSource, and so every ConvertTemplateFolder
                // lookup on it, refers to the new template.
                ctrl.TemplateViewerSource = this.ConvertSourceControl(Action.Parameters[1].Split(new char[] { ';' })[1])[0];

                // QTChildren is replaced with a new empty list, so the outgoing template's
                // children are no longer listed on the control.
                List<FrameworkElement> fes = this.FindElementByName(ctrl.Name);
                ctrl.QTChildren = new List<QTPControl>();

                foreach (FrameworkElement fe in fes)
                {
                    // Only elements whose type is exactly TemplateViewer are rebuilt; types
                    // derived from it do not match this check.
                    if (fe.GetType() == typeof(TemplateViewer))
                    {
                        TemplateViewer tv = (TemplateViewer)fe;

                        Canvas c = tv.ContentCanvas;
                        if (c != null)
                        {
                            QTPTemplate qtpt = QTPTemplateFromFileName(ConvertTemplateFolder(ctrl.TemplateViewerSource));
                            // If the new template cannot be loaded, the method returns. By then
                            // the browser windows are closed, the Close macros have run, the old
                            // timers are removed and the source has already changed.
                            if (qtpt == null)
                                return;

                            if (qtpt.QTPTimers != null && qtpt.QTPTimers.Count > 0)
                            {
                                foreach (QTPTimer qTimer in qtpt.QTPTimers)
                                {
                                    // Each template timer gets its own DispatcherTimer whose Tag
                                    // holds the timer's name and whose ticks go to NewTimer_Tick;
                                    // this Tag-to-Name link is what mAdjustTimer and later
                                    // template changes use to find it.
                                    System.Windows.Threading.DispatcherTimer newTimer = new System.Windows.Threading.DispatcherTimer();
                                    newTimer.Tag = qTimer.Name;
                                    newTimer.Tick += new EventHandler(this.NewTimer_Tick);
                                    newTimer.Interval = qTimer.Interval;
                                    // An auto-start timer has its ActualRepeatCount reset to 0
                                    // before starting, as the Start Timer action does.
                                    if (qTimer.AutoStart)
                                    {
                                        qTimer.ActualRepeatCount = 0;
                                        newTimer.Start();
                                    }
                                    // Both lists are created on first use, and the two entries are
                                    // added together so the lists stay in step.
                                    if (DispatcherTimers == null)
                                        DispatcherTimers = new List<DispatcherTimer>();
                                    DispatcherTimers.Add(newTimer);

                                    if (QTPTimers == null)
                                        QTPTimers = new List<QTPTimer>();
                                    QTPTimers.Add(qTimer);
                                }

                            }

                            if (qtpt != null && qtpt.QTPControls != null)
                            {

                                // The children are placed on a new canvas, and the viewer receives
                                // it whole in a single UpdateContent call.
                                Canvas nc = new Canvas();

                                ctrl.Background = qtpt.Background;
                                // The canvas background is bound to the control's Background
                                // through QTPColorConverter and the media folder. When the
                                // template gives no background, the canvas background is set to
                                // null directly.
                                nc.SetBinding(Canvas.BackgroundProperty, CreateBinding(ctrl, "Background", new QTPColorConverter(GetMediaFolder())));
                                if (ctrl.Background == null)
                                    nc.Background = null;

                                // The template is laid out as a grid of Columns by Rows cells,
                                // each 100 units wide and high. A control 800 wide with 4 columns
                                // gives scalex = 800 / 400 = 2.0.
                                double scalex = ctrl.Width / ((double)qtpt.Columns * 100);
                                double scaley = ctrl.Height / ((double)qtpt.Rows * 100); 

                                // The element's Tag begins with the window ID before its first
                                // ';', and that ID replaces the WindowID argument for everything
                                // that follows.
                                string[] sender = fe.Tag.ToString().Split(new char[] { ';' });
                                WindowID = sender[0];
                                // CurrentMaxID is set one above GetNextID for this window before
                                // any child is prepared.
                                this.CurrentMaxID = this.GetNextID(WindowID) + 1;

                                // Each child is scaled and prepared, records the parent's Top and
                                // Left, gets its framework element added to the new canvas, and is
                                // listed in QTChildren; mChangeOpacity later uses that list.
                                foreach (QTPControl qc in qtpt.QTPControls)
                                {
                                    this.PrepareSubChild(qc, ctrl, scalex, scaley, WindowID);
                                    qc.ParentTop = ctrl.Top;
                                    qc.ParentLeft = ctrl.Left;
                                    this.AddFEFromControl(WindowID, nc, qc, qtpt);
                                    ctrl.QTChildren.Add(qc);
                                }

                                // The viewer replaces its content with the new canvas, using the
                                // four transition flags read earlier.
                                tv.UpdateContent(nc, true, useTransitionColor, useTransitionMask, useTransitionPerspective, useFadeTransition);

                            }

                            if (qtpt == null)
                                return;

                            // The Load macros run only after the new content is in place, and they
                            // receive the real window ID, whereas the outgoing template's Close
                            // macros received "0", "0".
                            if (qtpt.QTPMacroDefs != null && qtpt.QTPMacroDefs.Count > 0)
                            {
                                this.RunMacros(qtpt.QTPMacroDefs, "Load", WindowID, "0");
                            }
                        }

                    }
                }
            }
        }

        #endregion

        #region Change - Opacity
        /// <summary>
        /// Sets Opacity on each named control and on all of its QTChildren. Parameters[1] is
        /// resolved through ConvertSourceControl, and its first entry is parsed as a double in the
        /// current culture.
        /// </summary>
        private void mChangeOpacity(QTPMacroAction Action, string WindowID, string ControlID)
        {
            double newOpacity = 1.0;
            // The conversion runs before the parameter count is checked, so Parameters must
            // already have at least two entries here.
            List<string> stream = this.ConvertSourceControl(Action.Parameters[1].Split(new char[] { ';' })[1]);
            if (Action.Parameters != null && Action.Parameters.Count >= 2 && stream != null && stream.Count > 0)
            {
                // TryParse writes 0 when the text does not parse, so "abc" gives an opacity of 0;
                // "0.5" gives 0.5.
                double.TryParse(stream[0], out newOpacity);
            }
            string changeOpacity = Action.Parameters[0];
            string[] stringSeparators = new string[] { ";" };
            string[] controlParts = changeOpacity.Split(stringSeparators, StringSplitOptions.None);
            foreach (QTPControl qtpControl in this.FindQTPControlsByName(controlParts[1]))
            {
                // Controls change only when the conversion gave a non-empty list with a non-null
                // first entry, so the default of 1.0 is never applied on its own.
                if(stream != null && stream.Count > 0)
                    if(stream[0] != null)
                    {
                        qtpControl.Opacity = newOpacity;

                        // added to fix child control opacity
                        foreach (QTPControl ctrl in qtpControl.QTChildren)
                        {
                            // Children listed in QTChildren, such as those added by a template
                            // change, get the same value, so they fade together with their parent.
                            ctrl.Opacity = newOpacity;
                        }
                    }
            }
        }

        #endregion

        #region Print Control

        /// <summary>
        /// Prints every element in MainApp with the name from Parameters[0]. ShowDialog is never
        /// called, so each print uses the dialog's default queue and ticket.
        /// </summary>
        private void mPrintControl(QTPMacroAction Action)
        {
            string controlNametoPrint = Action.Parameters[0].Split(new char[] { ';' })[1];
            if (MainApp.QTPTemplate != null && MainApp.QTPTemplate.QTPControls != null && MainApp.QTPTemplate.QTPControls != null)
            {
                // find visualcontrol based on name
                List<FrameworkElement> fes = MainApp.FindElementByName(controlNametoPrint);
                foreach (FrameworkElement fe in fes)
                {
                    PrintDialog prnDlg = new PrintDialog();

                    // The capabilities give the imageable area of the page, and the scale and
                    // layout below are based on it.
                    System.Printing.PrintCapabilities capabilities = prnDlg.PrintQueue.GetPrintCapabilities(prnDlg.PrintTicket);

                    // Get scale of the print wrt to screen of Visual.
                    double scale = Math.Min(capabilities.PageImageableArea.ExtentWidth / fe.Width, capabilities.PageImageableArea.ExtentHeight / fe.Height);

                    // Transform the Visual to the same as on the screen.
                    fe.LayoutTransform = new ScaleTransform(scale * 0.9, scale * 0.9);

                    System.Windows.Size sz = new System.Windows.Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
                    // Measure and Arrange apply the new transform and place the element at the
                    // imageable origin before PrintVisual captures it.
                    fe.Measure(sz);
                    fe.Arrange(new Rect(new System.Windows.Point(capabilities.PageImageableArea.OriginWidth, capabilities.PageImageableArea.OriginHeight), sz));

                    prnDlg.PrintVisual(fe, controlNametoPrint);
                    // The element goes back to an identity scale after printing; any
                    // LayoutTransform it had before is replaced rather than restored.
                    fe.LayoutTransform = new ScaleTransform(1.0, 1.0);
                }
            }
        }

        #endregion

        #region Play Sound

        /// <summary>
        /// Plays a WAV file only when there is exactly one parameter and it splits into exactly two
        /// parts: "x;a.wav" plays a.wav, while "x;a;b" or a path that does not exist does nothing.
        /// </summary>
        private void mPlaySound(QTPMacroAction Action)
        {
            if (Action != null && Action.Parameters != null && Action.Parameters.Count == 1)
            {
                string[] param = Action.Parameters[0].Split(new char[] { ';' });
                if (param.Length == 2)
                {
                    string FullName = param[1];
                    if (File.Exists(FullName))
                    {
                        try
                        {
                            System.Media.SoundPlayer player = new System.Media.SoundPlayer(FullName);
                            // SoundPlayer.Play loads the file and starts playback on another
                            // thread, then returns.
                            player.Play();
                            player.Dispose();
                        }
                        catch (Exception ex)
                        {
                            // Errors from loading or playing are shown as a message and are not
                            // passed on.
                            ShowMessage("Error Playing Sound : " + ex.Message);
                        }
                    }
                }
            }
        }

        #endregion

        #region Browser Commands
        /// <summary>
        /// The browser commands share one pattern: find every element in MainApp with the name from
        /// Parameters[0], treat it as a Border, and act on its child as an Awesomium WebControl.
        /// Both casts are direct, so every element with that name must be a Border whose child,
        /// when present, is a WebControl.
        /// </summary>
        private void mReloadPage(QTPMacroAction Action)
        {
            string ControlNameToFind = Action.Parameters[0].Split(new char[] { ';' })[1];
            if (MainApp.QTPTemplate != null && MainApp.QTPTemplate.QTPControls != null && MainApp.QTPTemplate.QTPControls != null)
            {
                // find visualcontrol based on name
                List<FrameworkElement> fes = MainApp.FindElementByName(ControlNameToFind);
                foreach (FrameworkElement fe in fes)
                {
                    // weborowser control is a boarder
                    Border b = (Border)fe;
                    if (b.Child != null)
                    {
                        Awesomium.Windows.Controls.WebControl w = (Awesomium.Windows.Controls.WebControl)b.Child;
                        // Reload(false) reloads the current page; a Border with no child is
                        // skipped.
                        w.Reload(false);
                    }
                }
            }
        }

        /// <summary>
        /// Moves each matching web control forward one page in its history.
        /// </summary>
        private void mNextPage(QTPMacroAction Action)
        {
            string ControlNameToFind = Action.Parameters[0].Split(new char[] { ';' })[1];
            if (MainApp.QTPTemplate != null && MainApp.QTPTemplate.QTPControls != null && MainApp.QTPTemplate.QTPControls != null)
            {
                // find visualcontrol based on name
                List<FrameworkElement> fes = MainApp.FindElementByName(ControlNameToFind);
                foreach (FrameworkElement fe in fes)
                {
                    // weborowser control is a boarder
                    Border b = (Border)fe;
                    if (b.Child != null)
                    {
                        Awesomium.Windows.Controls.WebControl w = (Awesomium.Windows.Controls.WebControl)b.Child;
                        w.GoForward();
                    }
                }
            }
        }

        /// <summary>
        /// Moves each matching web control back one page in its history.
        /// </summary>
        private void mPreviousPage(QTPMacroAction Action)
        {
            string ControlNameToFind = Action.Parameters[0].Split(new char[] { ';' })[1];
            if (MainApp.QTPTemplate != null && MainApp.QTPTemplate.QTPControls != null && MainApp.QTPTemplate.QTPControls != null)
            {
                // find visualcontrol based on name
                List<FrameworkElement> fes = MainApp.FindElementByName(ControlNameToFind);
                foreach (FrameworkElement fe in fes)
                {
                    // weborowser control is a boarder
                    Border b = (Border)fe;
                    if (b.Child != null)
                    {
                        Awesomium.Windows.Controls.WebControl w = (Awesomium.Windows.Controls.WebControl)b.Child;
                        w.GoBack();
                    }
                }
            }
        }

        /// <summary>
        /// Sends each matching web control to its home page.
        /// </summary>
        private void mHomePage(QTPMacroAction Action)
        {
            string ControlNameToFind = Action.Parameters[0].Split(new char[] { ';' })[1];
            if (MainApp.QTPTemplate != null && MainApp.QTPTemplate.QTPControls != null && MainApp.QTPTemplate.QTPControls != null)
            {
                // find visualcontrol based on name
                List<FrameworkElement> fes = MainApp.FindElementByName(ControlNameToFind);
                foreach (FrameworkElement fe in fes)
                {
                    // weborowser control is a boarder
                    Border b = (Border)fe;
                    if (b.Child != null)
                    {
                        Awesomium.Windows.Controls.WebControl w = (Awesomium.Windows.Controls.WebControl)b.Child;
                        w.GoToHome();
                    }
                }
            }
        }

        /// <summary>
        /// Zooms in on each matching web control.
        /// </summary>
        private void mZoomIn(QTPMacroAction Action)
        {
            string ControlNameToFind = Action.Parameters[0].Split(new char[] { ';' })[1];
            if (MainApp.QTPTemplate != null && MainApp.QTPTemplate.QTPControls != null && MainApp.QTPTemplate.QTPControls != null)
            {
                // find visualcontrol based on name
                List<FrameworkElement> fes = MainApp.FindElementByName(ControlNameToFind);
                foreach (FrameworkElement fe in fes)
                {
                    // weborowser control is a boarder
                    Border b = (Border)fe;
                    if (b.Child != null)
                    {
                        Awesomium.Windows.Controls.WebControl w = (Awesomium.Windows.Controls.WebControl)b.Child;
                        w.ZoomIn();
                    }
                }
            }
        }

        /// <summary>
        /// Zooms out on each matching web control.
        /// </summary>
        private void mZoomOut(QTPMacroAction Action)
        {
            string ControlNameToFind = Action.Parameters[0].Split(new char[] { ';' })[1];
            if (MainApp.QTPTemplate != null && MainApp.QTPTemplate.QTPControls != null && MainApp.QTPTemplate.QTPControls != null)
            {
                // find visualcontrol based on name
                List<FrameworkElement> fes = MainApp.FindElementByName(ControlNameToFind);
                foreach (FrameworkElement fe in fes)
                {
                    // weborowser control is a boarder
                    Border b = (Border)fe;
                    if (b.Child != null)
                    {
                        Awesomium.Windows.Controls.WebControl w = (Awesomium.Windows.Controls.WebControl)b.Child;
                        w.ZoomOut();
                    }
                }
            }
        }

        /// <summary>
        /// Returns each matching web control to its default zoom.
        /// </summary>
        private void mResetZoom(QTPMacroAction Action)
        {
            string ControlNameToFind = Action.Parameters[0].Split(new char[] { ';' })[1];
            if (MainApp.QTPTemplate != null && MainApp.QTPTemplate.QTPControls != null && MainApp.QTPTemplate.QTPControls != null)
            {
                // find visualcontrol based on name
                List<FrameworkElement> fes = MainApp.FindElementByName(ControlNameToFind);
                foreach (FrameworkElement fe in fes)
                {
                    // weborowser control is a boarder
                    Border b = (Border)fe;
                    if (b.Child != null)
                    {
                        Awesomium.Windows.Controls.WebControl w = (Awesomium.Windows.Controls.WebControl)b.Child;
                        w.ResetZoom();
                    }
                }
            }
        }

        /// <summary>
        /// Loads a new address in the named browser. The URL from Parameters[1] is resolved first,
        /// and the method stops with a message if it yields nothing. The main window's embedded
        /// WebControls then get the URL as their Source, and after that each WebBrowserWindow in
        /// the owned windows whose id matches the name gets it too.
        /// </summary>
        private void mChangeURL(QTPMacroAction Action)
        {
            List<string> stream = this.ConvertSourceControl(Action.Parameters[1].Split(new char[] { ';' })[1]);
            if (stream == null || stream.Count == 0)
            {
                ShowMessage("Error Changing URL");
                return;
            }

            string ControlNameToFind = Action.Parameters[0].Split(new char[] { ';' })[1];

            if (MainApp.QTPTemplate != null && MainApp.QTPTemplate.QTPControls != null && MainApp.QTPTemplate.QTPControls != null)
            {

                // find visualcontrol based on name
                List<FrameworkElement> fesMainWindows = MainApp.FindElementByName(ControlNameToFind);
                foreach (FrameworkElement fe in fesMainWindows)
                {
                    // weborowser control is a boarder
                    Border b = (Border)fe;
                    if (b.Child != null)
                    {
                        Awesomium.Windows.Controls.WebControl w = (Awesomium.Windows.Controls.WebControl)b.Child;
                        w.Source = new Uri(stream[0]);
                    }
                }

            }

            if (MainApp.QTPTemplate != null && MainApp.QTPTemplate.QTPControls != null && MainApp.QTPTemplate.QTPControls != null)
            {

                // The foreach casts each owned window to QTPWindow, so every owned window must be
                // one.
                foreach (QTPWindow qtpWIndow in MainApp.OwnedWindows)
                {
                    // find visualcontrol based on name
                    List<FrameworkElement> fesOwnedWindow = qtpWIndow.FindElementByName(ControlNameToFind);
                    if (fesOwnedWindow != null)
                    {
                        foreach (FrameworkElement element in fesOwnedWindow)
                        {
                            // weborowser control is a boarder
                            QTPWindow qtpWIndowChildren = this.FindQTPWindowByTag(element.Tag.ToString().Split(new char[] { ';' })[0]);

                            List<WebBrowserWindow> webBrowserControls = qtpWIndowChildren.WebBrowserChildren;
                            // The ?. makes a window with no browser list produce null and be
                            // skipped; ToUpper on both sides makes the id match ignore case.
                            WebBrowserWindow browserWindow = webBrowserControls?.Find(ww => ww.id.ToString().ToUpper() == ControlNameToFind.ToUpper());
                            if (browserWindow != null)
                                browserWindow.ChangeURL(stream[0]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends a string from Parameters[1] to the named browser. It follows the same two passes
        /// as mChangeURL, but both passes find the WebBrowserWindow through the element's Tag and
        /// call MyNavigateToString, and no WebControl is touched.
        /// </summary>
        private void mChangeString(QTPMacroAction Action)
        {
            List<string> stream = this.ConvertSourceControl(Action.Parameters[1].Split(new char[] { ';' })[1]);
            if (stream == null || stream.Count == 0)
            {
                ShowMessage("Error with Stream");
                return;
            }
            string ControlNameToFind = Action.Parameters[0].Split(new char[] { ';' })[1];

            if (MainApp.QTPTemplate != null && MainApp.QTPTemplate.QTPControls != null && MainApp.QTPTemplate.QTPControls != null)
            {
                // find visualcontrol based on name
                List<FrameworkElement> fesMainWindows = MainApp.FindElementByName(ControlNameToFind);
                if (fesMainWindows != null)
                {
                foreach (FrameworkElement fe in fesMainWindows)
                {
                    // The window found from the Tag prefix is used directly, so every matching
                    // element's Tag must lead to an existing window.
                    QTPWindow qtpWIndow = this.FindQTPWindowByTag(fe.Tag.ToString().Split(new char[] { ';' })[0]);

                    List<WebBrowserWindow> webBrowserControls = qtpWIndow.WebBrowserChildren;
                    WebBrowserWindow browserWindow = webBrowserControls?.Find(ww => ww.id.ToString().ToUpper() == ControlNameToFind.ToUpper());
                    if (browserWindow != null)
                        browserWindow.MyNavigateToString(stream[0]);
                }
                }
            }

            if (MainApp.QTPTemplate != null && MainApp.QTPTemplate.QTPControls != null && MainApp.QTPTemplate.QTPControls != null)
            {

                foreach (QTPWindow qtpWIndow in MainApp.OwnedWindows)
                {
                    // find visualcontrol based on name
                    List<FrameworkElement> fesOwnedWindow = qtpWIndow.FindElementByName(ControlNameToFind);
                    if (fesOwnedWindow != null)
                    {
                        foreach (FrameworkElement element in fesOwnedWindow)
                        {
                            QTPWindow qtpWIndowChildren = this.FindQTPWindowByTag(element.Tag.ToString().Split(new char[] { ';' })[0]);

                            List<WebBrowserWindow> webBrowserControls = qtpWIndowChildren.WebBrowserChildren;
                            WebBrowserWindow browserWindow = webBrowserControls?.Find(ww => ww.id.ToString().ToUpper() == ControlNameToFind.ToUpper());
                            if (browserWindow != null)
                                browserWindow.MyNavigateToString(stream[0]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Focuses the named browser, first through the embedded WebControls in the main window and
        /// then through the WebBrowserWindows of the owned windows.
        /// </summary>
        private void mFocusPage(QTPMacroAction Action)
        {
            string ControlNameToFind = Action.Parameters[0].Split(new char[] { ';' })[1];
            
            if (MainApp.QTPTemplate != null && MainApp.QTPTemplate.QTPControls != null && MainApp.QTPTemplate.QTPControls != null)
            {
                // find visualcontrol based on name
                List<FrameworkElement> fes = MainApp.FindElementByName(ControlNameToFind);
                if (fes != null)
                {
                    foreach (FrameworkElement fe in fes)
                    {
                        // weborowser control is a boarder
                        Border b = (Border)fe;
                        if (b.Child != null)
                        {
                            Awesomium.Windows.Controls.WebControl w = (Awesomium.Windows.Controls.WebControl)b.Child;
                            w.Focus();
                        }
                    }
                }
                foreach (QTPWindow qtpWIndow in MainApp.OwnedWindows)
                {
                    // find visualcontrol based on name
                   List<FrameworkElement> fesOwnedWindow = qtpWIndow.FindElementByName(ControlNameToFind);
                   if (fesOwnedWindow != null)
                    {
                        foreach (FrameworkElement element in fesOwnedWindow)
                        {
                            QTPWindow qtpWIndowChildren = this.FindQTPWindowByTag(element.Tag.ToString().Split(new char[] { ';' })[0]);

                            List<WebBrowserWindow> webBrowserControls = qtpWIndowChildren.WebBrowserChildren;

                            WebBrowserWindow browserWindow = webBrowserControls?.Find(ww => ww.id.ToString().ToUpper() == ControlNameToFind.ToUpper());

                            // The first matching element without a browser window shows a message
                            // and ends the whole method, so later elements and windows are not
                            // visited.
                            if (browserWindow == null)
                            {
                                ShowMessage("Cannot find Web Browser Control" + Environment.NewLine + ControlNameToFind);
                                return;
                            }
                            // wrapped in a control to allow calling thread
                            browserWindow.SetFocus();
                        }
                    }
                }
            }
        }
        #endregion

        #region Clear Idle Event

        /// <summary>
        /// Clears the idle macros by setting the list to null, not emptying it.
        /// </summary>
        private void mClearIdleMacro()
        {
            QTPIdleMacros = null;

        }

        #endregion

        #region Timer Controls

        /// <summary>
        /// Finds the QTPTimer named by Parameters[0] and its DispatcherTimer through the Tag, then
        /// applies the action named in Action.Action. Any missing list, timer or partner returns
        /// without doing anything, and an action string that matches no case does nothing.
        /// </summary>
        private void mAdjustTimer(string WindowID, QTPMacroAction Action)
        {
            if (QTPTimers == null)
                return;

            string ControlNameToFind = Action.Parameters[0].Split(new char[] { ';' })[1];
            QTPTimer targetTimer = QTPTimers.Find(qtpt => qtpt.Name == ControlNameToFind);
            if (targetTimer == null)
                return;

            if (DispatcherTimers == null || DispatcherTimers.Count == 0)
                return;
            System.Windows.Threading.DispatcherTimer timer = DispatcherTimers.Find(dpt => dpt.Tag.ToString() == targetTimer.Name);
            
            
            if (timer == null)
                return;
            switch (Action.Action)
            {
                // Start enables the timer if needed and resets ActualRepeatCount to 0, so the
                // repeat count starts over.
                case "Start Timer": // start timer
                    if (!timer.IsEnabled)
                        timer.IsEnabled = true;
                    targetTimer.ActualRepeatCount = 0;
                    timer.Start();
                    break;
                case "Stop Timer": // stop timer
                    // Stop leaves both list entries in place, so the timer can be started again by
                    // name.
                    timer.Stop();
                    break;
                case "Pause Timer": // start stop timer (pause)
                    // For a DispatcherTimer, setting IsEnabled starts or stops it. This toggle
                    // pauses or resumes without resetting ActualRepeatCount, unlike Start.
                    if (timer.IsEnabled)
                        timer.IsEnabled = false;
                    else
                        timer.IsEnabled = true;
                    break;
                case "Delete Timer": // delete timer
                    // Delete stops the timer and removes it from both lists, as a template change
                    // does. Clearing the local variable only affects this method.
                    timer.Stop();
                    DispatcherTimers.Remove(timer);
                    QTPTimers.Remove(targetTimer);
                    timer = null;
                    break;
            }

        }

        #endregion

        /// <summary>
        /// Scrolls the named data grids to their last row. It looks for Border elements whose child
        /// is exactly a DataGrid with at least one item, then takes the grid's first visual child
        /// as a Decorator and that Decorator's child as the ScrollViewer. When an element list is
        /// null, the whole method returns.
        /// </summary>
        private void mScrolltoLastRow(string WindowID, QTPMacroAction Action)
        {
            foreach (QTPControl qtpControl in this.FindQTPControlsByName(Action.Parameters[0].Split(new char[] { ';' })[1]))
            {
                List<FrameworkElement> fes = MainApp.FindElementByName(qtpControl.Name);
                if (fes == null)
                    return;

                foreach (FrameworkElement fe in fes)
                {
                    if (fe.GetType() == typeof(Border))
                    {
                        Border b = fe as Border;

                        if (b.Child != null)
                        {
                            if (b.Child.GetType() == typeof(DataGrid))
                            {
                                DataGrid dataGrid = b.Child as DataGrid;
                                if (dataGrid != null)
                                    if (dataGrid.Items != null)
                                        if (dataGrid.Items.Count > 0)
                                            if (dataGrid.Items.Count > 0)
                                            {
                                                // This depends on the grid's template being applied
                                                // and having a Decorator holding a ScrollViewer as
                                                // its first visual child; otherwise the as-casts
                                                // give null and nothing scrolls.
                                                Decorator innerBorder = VisualTreeHelper.GetChild(dataGrid, 0) as Decorator;
                                                if (innerBorder != null)
                                                {
                                                    ScrollViewer scrollView = innerBorder.Child as ScrollViewer;
                                                    if (scrollView != null)
                                                    {scrollView.ScrollToEnd(); }
                                                }
                                            }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a RowFilter expression for the DataView behind each named ListBox and scrolls it
        /// to the top. With at least four parameters and no RowFilters, Parameters[1] is the field,
        /// Parameters[2] the operator and Parameters[3] the value source, and the values are joined
        /// with "or". Otherwise each entry in Action.RowFilters is joined with
        /// Action.RowFilterType.
        /// </summary>
        private void mSetRowFilter(string WindowID, QTPMacroAction Action)
        {
            foreach (QTPControl qtpControl in this.FindQTPControlsByName(Action.Parameters[0].Split(new char[] { ';' })[1]))
            {
                string rowFilter = string.Empty;

                List<FrameworkElement> fes = MainApp.FindElementByName(qtpControl.Name);
                if (fes == null)
                    return;

                foreach (FrameworkElement fe in fes)
                {
                    // Only elements whose type is exactly ListBox are filtered; the first one
                    // whose ItemsSource is not a DataView ends the method with a message.
                    if (fe.GetType() == typeof(ListBox))
                    {
                        ListBox lb = fe as ListBox;
                        System.Data.DataView dv = null;

                        dv = lb.ItemsSource as System.Data.DataView;
                        if (dv == null)
                        {
                            ShowMessage("Error finding DataView");
                            return;
                        }

                        if (Action.Parameters.Count() >= 4)
                        {
                            if (Action.RowFilters == null || Action.RowFilters.Count == 0)
                            {
                                List<string> valueToCheck = ConvertSourceControl(Action.Parameters[3].Split(new char[] { ';' })[1]);
                                if (valueToCheck == null || valueToCheck.Count == 0)
                                {
                                    rowFilter = dv.RowFilter.ToString();
                                    // The part of the current filter before its first '=' is kept
                                    // and compared with '-99999999'. "City = 'X'" becomes "City  =
                                    // '-99999999'".
                                    rowFilter = rowFilter.Split(new char[] { '=' })[0] + " = '-99999999'";
                                    dv.RowFilter = rowFilter;

                                    AniScrollViewer asv = FindVisualChild<AniScrollViewer>(fe as ListBox);
                                    if (asv != null)
                                        asv.ScrollToTop();
                                    return;
                                }
                                // Each value adds one comparison. Field "City", operator "=" and
                                // values A and B give "City = 'A' or City = 'B' or ".
                                for (int i = 0; i <= valueToCheck.Count - 1; i++)
                                {
                                    string opp = " " + Action.Parameters[2].Split(new char[] { ';' })[1] + " ";
                                    // Single quotes are doubled, as DataView expressions require
                                    // inside quoted strings, so O'Neil becomes 'O''Neil'; a null
                                    // value becomes ''.
                                    rowFilter = rowFilter + Action.Parameters[1].Split(new char[] { ';' })[1] + opp + "'" + (valueToCheck[i] ?? string.Empty).Replace("'", "''") + "' or ";
                                }

                                try
                                {
                                    // Cutting the last three characters removes the trailing "or "
                                    // and leaves "City = 'A' or City = 'B' ".
                                    rowFilter = rowFilter.Substring(0, rowFilter.Length - 3);
                                    dv.RowFilter = rowFilter;
                                    // Only this mode stores the built filter on the control's
                                    // RowFilter.
                                    qtpControl.RowFilter = rowFilter;
                                }
                                catch (Exception ex)
                                {
                                    ShowMessage("Error Setting Row Filter : " + ex.Message.ToString());
                                }

                                AniScrollViewer asv2 = FindVisualChild<AniScrollViewer>(fe as ListBox);
                                if (asv2 != null)
                                    asv2.ScrollToTop();
                                // After this mode, continue moves on to the next element and skips
                                // both the RowFilters pass and the final assignment.
                                continue;
                            }
                        }

                        if (Action.RowFilters != null && Action.RowFilters.Count > 0)
                        {
                            // The connector goes after every filter except the last. Two filters
                            // with "and" give "Name = 'x' and Age > 3".
                            int added = 0;
                            foreach (Filter filter in Action.RowFilters)
                            {
                                string op = " " + filter.Opperand + " ";

                                List<string> stream = this.ConvertSourceControl(filter.Value);
                                if (stream != null && stream.Count > 0)
                                {
                                    // The column is looked up by the filter's field name. For
                                    // non-string columns the value goes in without quotes, and
                                    // empty text becomes 0, so "Age > " plus "" becomes "Age > 0".
                                    if (dv.Table.Columns[filter.Field].DataType != typeof(string))
                                    {
                                        if (stream[0] == "")
                                            stream[0] = "0";
                                        rowFilter = rowFilter + filter.Field + op + stream[0];
                                    }
                                    else
                                    {
                                        // String columns get a quoted value with single quotes
                                        // doubled, as in the first mode.
                                        rowFilter = rowFilter + filter.Field + op + "'" + (stream[0] ?? string.Empty).Replace("'", "''") + "'";
                                    }
                                }
                                // added counts every filter, including ones whose value resolved
                                // to nothing, and the connector decision uses this count.
                                added++;
                                if (added < Action.RowFilters.Count())
                                    rowFilter = rowFilter + " " + Action.RowFilterType + " ";
                            }

                        }
                        try
                        {
                            // When neither mode added anything, rowFilter is still empty, and an
                            // empty RowFilter shows all rows of the view.
                            dv.RowFilter = rowFilter;
                        }
                        catch (Exception ex)
                        {
                            ShowMessage("Error Setting Filter : " + ex.Message.ToString());
                        }

                        // The list scrolls back to the top after the filter changes.
                        AniScrollViewer asv3 = FindVisualChild<AniScrollViewer>(fe as ListBox);
                        if (asv3 != null)
                            asv3.ScrollToTop();

                    }
                }
            }

        }


    }
}
