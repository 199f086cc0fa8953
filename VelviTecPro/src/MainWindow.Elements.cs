/*
 * Turns one QTPControl description into a WPF element and places it on a target Canvas, calling
 * itself again for the children of groups and template viewers. The control's Type, compared
 * upper-cased, selects a branch that builds the visual and binds most of its properties back to
 * the control object through CreateBinding, so later changes to the control reach the screen. List
 * and grid types build FrameworkElementFactory item templates from further QTPTemplate files
 * through AddFEFFromControl, and attach rows through SetDataGridDataSource or
 * SetDataListDataSource. After the branch, a shared section sets a 'windowTag;id;name' Tag, binds
 * position, size, z-order, opacity and shadow, and wires click, touch and drag handlers before the
 * element joins the canvas. Several branches also record state on the window, such as
 * DateTimeControls, ABrowsers, DispatcherTimers, QTPTimers and WebBrowserChildren.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;  // To Select Printer
using System.IO;  // for text saving
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Data;
using System.Xml;
using System.Threading;  // For Threading
using System.Windows.Threading;  //For DispatcherTimer
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;  // For DllImport
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows.Shell;
using System.Reflection.Emit;
using System.Diagnostics;
using RalteVia;
using System.Windows.Markup;
using System.Management; // For Windows Management Instrumentation
using Awesomium.Core;
using Awesomium.Windows.Controls;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;
using System.Runtime.InteropServices.ComTypes;
using mshtml;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using Microsoft.Win32;
using System.Windows.Interop;

namespace VelviTecPro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : QTPWindow
    {
        /// <summary>
        /// Builds the element for thisControl and, unless a branch returns early, appends it to
        /// TargetCanvas as the very last step. QTPWindowTag names the owning window: it prefixes
        /// every Tag and is passed to the data-source and window lookups. TargetTemplate only
        /// receives the HasCapsLockKeys flag and is handed unchanged to recursive calls. When a
        /// branch returns early (CUSTOMCONTROL, a missing template, a malformed condition, no
        /// parent window), nothing is added to the canvas.
        /// </summary>
        private void AddFEFromControl(string QTPWindowTag, Canvas TargetCanvas, QTPControl thisControl, QTPTemplate TargetTemplate)
        {
            // Every branch that does not return assigns this variable, and the shared code after
            // the branches uses it directly.
            FrameworkElement thisFrameworkElement = null;
            // Type is compared upper-cased, so 'Border' and 'BORDER' match alike. The checks are
            // separate ifs rather than else-ifs, but because every literal differs, at most one
            // branch runs.
            if (thisControl.Type.ToUpper() == "BORDER")
            {
                // Two Borders are used: the outer one is what the shared code positions, sizes and
                // tags, and the inner one carries rotation, colours and corners, so the look
                // rotates inside the positioned box.
                thisFrameworkElement = new Border();
                Border thisBorder = new Border();

                thisBorder.RenderTransformOrigin = new Point(0.5, 0.5);
                System.Windows.Media.RotateTransform rt = new RotateTransform();
                // Angle is bound rather than copied, so changing the control's Angle re-rotates
                // the element while it is shown. As a LayoutTransform, the rotated bounds take
                // part in layout inside the outer Border.
                BindingOperations.SetBinding(rt, RotateTransform.AngleProperty, CreateBinding(thisControl, "Angle"));
                thisBorder.LayoutTransform = rt;

                // QTPColorConverter turns the stored colour value into a Brush and is constructed
                // with the folder from GetMediaFolder(); the same converter is used for every
                // colour in this method.
                Binding thisBackgroundBinding = CreateBinding(thisControl, "Background", new QTPColorConverter(GetMediaFolder()));
                thisBorder.SetBinding(Border.BackgroundProperty, thisBackgroundBinding);

                Binding thisBorderColorBinding = CreateBinding(thisControl, "BorderColor", new QTPColorConverter(GetMediaFolder()));
                thisBorder.SetBinding(Border.BorderBrushProperty, thisBorderColorBinding);
                thisBorder.SetBinding(Border.BorderThicknessProperty, CreateBinding(thisControl, "BorderThickness"));
                thisBorder.SetBinding(Border.CornerRadiusProperty, CreateBinding(thisControl, "CornerRadius"));

                ((Border)thisFrameworkElement).Child = thisBorder;
            }
            // Text is a TextBlock, placed in a Viewbox when it should scale with the control and
            // placed straight in the Border when IsPlainText is set.
            if (thisControl.Type.ToUpper() == "TEXT")
            {
                Border thisBorder = new Border();
                Viewbox thisViewbox = new Viewbox();
                TextBlock thisTextBlock = new TextBlock();

                // Alpha 1 of 255 is practically invisible, but WPF hit-tests any non-null
                // Background while a null one lets clicks pass through. This is why every
                // selectable wrapper in this method gets such a brush.
                thisBorder.Background = new SolidColorBrush(Color.FromArgb(1, 128, 128, 128)); //Spoof Background to enable Selection of Frameworkelement

                thisTextBlock.RenderTransformOrigin = new Point(0.5, 0.5);
                System.Windows.Media.RotateTransform rt = new RotateTransform();
                BindingOperations.SetBinding(rt, RotateTransform.AngleProperty, CreateBinding(thisControl, "Angle"));
                thisTextBlock.LayoutTransform = rt;

                // The inner visuals ignore the mouse, so hits land on the Border, which is the
                // element that carries the Tag identifying the control.
                thisTextBlock.IsHitTestVisible = false;
                thisViewbox.IsHitTestVisible = false;

                // A Viewbox scales its child to fill the control's box, so the text size follows
                // the control size rather than FontSize alone.
                if (!thisControl.IsPlainText)
                {
                    thisViewbox.Child = thisTextBlock;
                    thisBorder.Child = thisViewbox;
                    thisFrameworkElement = thisBorder;
                    //AutoResize to BoundText Using Viewbox
                    //Default Width In Designer is 100 - Fixes Designer Problem
                    thisTextBlock.Width = 100;
                    // In scaling mode, vertical alignment is applied to the Viewbox, which moves
                    // the scaled block within the Border.
                    Binding tvabinding = CreateBinding(thisControl, "TextvAlignment");
                    thisViewbox.SetBinding(Viewbox.VerticalAlignmentProperty, tvabinding);
                }
                else
                {
                    thisBorder.Child = thisTextBlock;
                    thisFrameworkElement = thisBorder;
                    //Don't AutoResize - leave TextBlock to existing HAlign & VAlign Properties
                    thisTextBlock.VerticalAlignment = VerticalAlignment.Center;
                    // With no Viewbox between them, alignment is bound on the TextBlock itself
                    // within the Border.
                    Binding tvabinding = CreateBinding(thisControl, "TextvAlignment");
                    thisTextBlock.SetBinding(TextBlock.VerticalAlignmentProperty, tvabinding);
                }
 
                // DataSourceFileName and DataPath must both be non-empty to show external data; if
                // either is null or empty, the text falls back to the control's own Text property.
                // SetBindingSource sets the binding's source from the file name and the window
                // tag.
                if (thisControl.DataSourceFileName != null && thisControl.DataSourceFileName != "" && thisControl.DataPath != null && thisControl.DataPath != "")
                {
                    Binding TxtPathBinding = new Binding();
                    SetBindingSource(TxtPathBinding, thisControl.DataSourceFileName, QTPWindowTag);
                    // The path goes through ConvertBindingPathSpecialCharacters before it becomes
                    // a PropertyPath. StringFormat shapes the value shown, e.g. '{0:N2}' displays
                    // 3.14159 as 3.14.
                    TxtPathBinding.Path = new PropertyPath(ConvertBindingPathSpecialCharacters(thisControl.DataPath));
                    TxtPathBinding.StringFormat = thisControl.StringFormat;
                    thisTextBlock.SetBinding(TextBlock.TextProperty, TxtPathBinding);
                }
                else
                {
                    // Without a data source, the TextBlock shows the control's Text, so editing
                    // that property updates the display directly.
                    thisTextBlock.SetBinding(TextBlock.TextProperty, CreateBinding(thisControl, "Text"));
                }

                // Each font property passes through its own converter from the control's stored
                // value to the WPF type; FontSize and TextAlignment are bound without one.
                Binding thisFFBinding = CreateBinding(thisControl, "QTPFontFamily", new QTPFontFamilyConverter());
                thisTextBlock.SetBinding(TextBlock.FontFamilyProperty, thisFFBinding);

                Binding thisForegroundBinding = CreateBinding(thisControl, "FontColor", new QTPColorConverter(GetMediaFolder()));
                thisTextBlock.SetBinding(TextBlock.ForegroundProperty, thisForegroundBinding);
                thisTextBlock.SetBinding(TextBlock.FontSizeProperty, CreateBinding(thisControl, "FontSize"));

                Binding thisFWBinding = CreateBinding(thisControl, "FontWeight", new QTPFontWeightConverter());
                thisTextBlock.SetBinding(TextBlock.FontWeightProperty, thisFWBinding);

                Binding thisFSBinding = CreateBinding(thisControl, "FontStyle", new QTPFontStyleConverter());
                thisTextBlock.SetBinding(TextBlock.FontStyleProperty, thisFSBinding);

                Binding thisTABinding = CreateBinding(thisControl, "TextAlignment");
                thisTextBlock.SetBinding(TextBlock.TextAlignmentProperty, thisTABinding);

                Binding thisTWBinding = CreateBinding(thisControl, "TextWrapping", new QTPTextWrapConverter());
                thisTextBlock.SetBinding(TextBlock.TextWrappingProperty, thisTWBinding);

                // Ideal formatting suits text that a Viewbox rescales. CharacterEllipsis ends text
                // that does not fit with an ellipsis at a character boundary.
                TextOptions.SetTextFormattingMode(thisTextBlock, TextFormattingMode.Ideal);
                thisTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            }
            // Header text uses TextPath inside a Viewbox, with Fill bound to FontColor and Stroke
            // to FontStrokeColor. Unlike TEXT, it is always in a Viewbox, so it always scales to
            // the control's box.
            if (thisControl.Type.ToUpper() == "HEADERTEXT")
            {
                Border thisBorder = new Border();
                Viewbox thisViewbox = new Viewbox();
                TextPath thisTextPath = new TextPath();

                thisTextPath.RenderTransformOrigin = new Point(0.5, 0.5);
                System.Windows.Media.RotateTransform rt = new RotateTransform();
                BindingOperations.SetBinding(rt, RotateTransform.AngleProperty, CreateBinding(thisControl, "Angle"));
                thisTextPath.LayoutTransform = rt;

                thisBorder.Background = new SolidColorBrush(Color.FromArgb(1, 128, 128, 128)); //Spoof Background to enable Selection of Frameworkelement

                thisTextPath.IsHitTestVisible = false;
                thisViewbox.IsHitTestVisible = false;

                thisViewbox.Child = thisTextPath;
                thisBorder.Child = thisViewbox;
                thisFrameworkElement = thisBorder;

                // This uses the same external-data test as TEXT: both names must be non-empty,
                // otherwise the control's Text is used.
                if (thisControl.DataSourceFileName != null && thisControl.DataSourceFileName != "" && thisControl.DataPath != null && thisControl.DataPath != "")
                {
                    Binding TxtPathBinding = new Binding();
                    SetBindingSource(TxtPathBinding, thisControl.DataSourceFileName, QTPWindowTag);
                    TxtPathBinding.Path = new PropertyPath(ConvertBindingPathSpecialCharacters(thisControl.DataPath));
                    TxtPathBinding.StringFormat = thisControl.StringFormat;
                    thisTextPath.SetBinding(TextPath.TextProperty, TxtPathBinding);
                }
                else
                {
                    thisTextPath.SetBinding(TextPath.TextProperty, CreateBinding(thisControl, "Text"));
                }

                Binding thisFFBinding = CreateBinding(thisControl, "QTPFontFamily", new QTPFontFamilyConverter());
                thisTextPath.SetBinding(TextPath.FontFamilyProperty, thisFFBinding);

                Binding thisForegroundBinding = CreateBinding(thisControl, "FontColor", new QTPColorConverter(GetMediaFolder()));
                thisTextPath.SetBinding(TextPath.FillProperty, thisForegroundBinding);

                Binding thisStrokeBinding = CreateBinding(thisControl, "FontStrokeColor", new QTPColorConverter(GetMediaFolder()));
                thisTextPath.SetBinding(TextPath.StrokeProperty, thisStrokeBinding);

                thisTextPath.SetBinding(TextPath.StrokeThicknessProperty, CreateBinding(thisControl, "FontStrokeThickness"));

                Binding thisFWBinding = CreateBinding(thisControl, "FontWeight", new QTPFontWeightConverter());
                thisTextPath.SetBinding(TextPath.FontWeightProperty, thisFWBinding);

                Binding thisFSBinding = CreateBinding(thisControl, "FontStyle", new QTPFontStyleConverter());
                thisTextPath.SetBinding(TextPath.FontStyleProperty, thisFSBinding);


                // Centring keeps the scaled TextPath in the middle of the Viewbox and the Viewbox
                // centred horizontally in the Border; no TextAlignment binding applies here.
                thisTextPath.HorizontalAlignment = HorizontalAlignment.Center;
                thisTextPath.VerticalAlignment = VerticalAlignment.Center;
                thisViewbox.HorizontalAlignment = HorizontalAlignment.Center;
            }
            // A group becomes a Canvas that holds its children, each built by a recursive call
            // that places it on this canvas. Child Top and Left are therefore relative to the
            // group, and nested groups recurse further.
            if (thisControl.Type.ToUpper() == "GROUP")
            {
                Canvas thisChildCanvas = new Canvas();
                foreach (QTPControl thischild in thisControl.QTChildren)
                {
                    thischild.isHitTest = true; // Group Children can always be hit tested
                    // Recursive Each Child of this child 
                    AddFEFromControl(QTPWindowTag, thisChildCanvas, thischild, TargetTemplate);
                }
                // Any exception while assigning the size is swallowed; the shared section below
                // binds this canvas's Width and Height to the control anyway.
                try
                {
                    thisChildCanvas.Width = thisControl.Width;
                    thisChildCanvas.Height = thisControl.Height;
                }
                catch (Exception) { }

                thisFrameworkElement = thisChildCanvas;
            }

            // An image makes the same data-or-local choice as TEXT. A non-empty DataSourceFileName
            // and DataPath bind Source to external data; otherwise ImageSource goes through
            // QTPImageSourceConverter, which receives the control itself and the media folder.
            if (thisControl.Type.ToUpper() == "IMAGE")
            {
                Border thisBorder = new Border();
                Image thisImage = new Image();

                thisFrameworkElement = thisBorder;
                thisBorder.Child = thisImage;
                thisImage.IsHitTestVisible = false;
                thisBorder.Background = new SolidColorBrush(Color.FromArgb(1, 128, 128, 128)); //Spoof Background to enable Selection of Frameworkelement

                thisImage.RenderTransformOrigin = new Point(0.5, 0.5);
                System.Windows.Media.RotateTransform rt = new RotateTransform();
                BindingOperations.SetBinding(rt, RotateTransform.AngleProperty, CreateBinding(thisControl, "Angle"));
                thisImage.LayoutTransform = rt;

                if (thisControl.DataSourceFileName != null && thisControl.DataSourceFileName != "" && thisControl.DataPath != null && thisControl.DataPath != "")
                {
                    Binding ImgPathBinding = new Binding();
                    SetBindingSource(ImgPathBinding, thisControl.DataSourceFileName, QTPWindowTag);
                    ImgPathBinding.Path = new PropertyPath(ConvertBindingPathSpecialCharacters(thisControl.DataPath));
                    ImgPathBinding.StringFormat = thisControl.StringFormat;
                    thisImage.SetBinding(Image.SourceProperty, ImgPathBinding);
                }
                else
                {
                    Binding thisImgSourceBinding = CreateBinding(thisControl, "ImageSource", new QTPImageSourceConverter(thisControl, GetMediaFolder()));
                    thisImage.SetBinding(Image.SourceProperty, thisImgSourceBinding);
                }

                // ImageStretch is converted to a WPF Stretch value. Centring keeps an image that
                // does not fill the box, such as one scaled uniformly to a different aspect ratio,
                // in the middle of the Border.
                Binding thisImgStretchBinding = CreateBinding(thisControl, "ImageStretch", new QTPImageStretchConverter());
                thisImage.SetBinding(Image.StretchProperty, thisImgStretchBinding);

                //Center Image
                thisImage.HorizontalAlignment = HorizontalAlignment.Center;
                thisImage.VerticalAlignment = VerticalAlignment.Center;

            }
            // Video plays in a MediaElement that ignores hits, so the Border with the
            // near-invisible brush takes the clicks, as with images.
            if (thisControl.Type.ToUpper() == "VIDEO")
            {
                Border thisBorder = new Border();
                thisFrameworkElement = thisBorder;

                MediaElement thisMediaElement = new MediaElement();
                thisBorder.Child = thisMediaElement;
                thisMediaElement.IsHitTestVisible = false;

                thisBorder.Background = new SolidColorBrush(Color.FromArgb(1, 128, 128, 128)); //Spoof Background to enable Selection of Frameworkelement

                thisMediaElement.RenderTransformOrigin = new Point(0.5, 0.5);
                System.Windows.Media.RotateTransform rt = new RotateTransform();
                BindingOperations.SetBinding(rt, RotateTransform.AngleProperty, CreateBinding(thisControl, "Angle"));
                thisMediaElement.LayoutTransform = rt;

                // VideoSource passes through QTPVideoSourceConverter, built with the media folder,
                // to produce the MediaElement Source.
                Binding thisVidSourceBinding = CreateBinding(thisControl, "VideoSource", new QTPVideoSourceConverter(GetMediaFolder()));
                thisMediaElement.SetBinding(MediaElement.SourceProperty, thisVidSourceBinding);

                // Play() needs Manual LoadedBehavior, so this assignment must come first. Playback
                // is requested straight away, before the element has been added to any canvas.
                thisMediaElement.LoadedBehavior = MediaState.Manual;
                thisMediaElement.Play();

                thisMediaElement.HorizontalAlignment = HorizontalAlignment.Center;
                thisMediaElement.VerticalAlignment = VerticalAlignment.Center;

                // Every video element gets its own subscriptions to the MediaEnded and MediaOpened
                // handlers in MainWindow.
                thisMediaElement.MediaEnded += new RoutedEventHandler(thisMediaElement_MediaEnded);
                thisMediaElement.MediaOpened += new RoutedEventHandler(thisMediaElement_MediaOpened);


            }
            // Date-time text uses the same TextPath-in-Viewbox layout as HEADERTEXT, but its text
            // comes from DateTimeFormatConverter applied to DateTimeFormat rather than from a Text
            // property.
            if (thisControl.Type.ToUpper() == "DATETIME")
            {
                Border thisBorder = new Border();
                Viewbox thisViewbox = new Viewbox();
                TextPath thisTextPath = new TextPath();

                thisBorder.Background = new SolidColorBrush(Color.FromArgb(1, 128, 128, 128)); //Spoof Background to enable Selection of Frameworkelement

                thisTextPath.RenderTransformOrigin = new Point(0.5, 0.5);
                System.Windows.Media.RotateTransform rt = new RotateTransform();
                BindingOperations.SetBinding(rt, RotateTransform.AngleProperty, CreateBinding(thisControl, "Angle"));
                thisTextPath.LayoutTransform = rt;

                thisTextPath.IsHitTestVisible = false;
                thisViewbox.IsHitTestVisible = false;
                thisViewbox.Child = thisTextPath;
                thisBorder.Child = thisViewbox;
                thisFrameworkElement = thisBorder;

                Binding thisTBBinding = CreateBinding(thisControl, "DateTimeFormat", new DateTimeFormatConverter());
                // Need to pass the Format Code and the Offset Value to the Converter
                // Using Source Property would allow this but can't due to use of TextPath
                thisTBBinding.ConverterParameter = thisControl.DateTimeOffset.ToString() + ";" + thisControl.DateTimeOffsetType;
                thisTextPath.SetBinding(TextPath.TextProperty, thisTBBinding);

                Binding thisFFBinding = CreateBinding(thisControl, "QTPFontFamily", new QTPFontFamilyConverter());
                thisTextPath.SetBinding(TextPath.FontFamilyProperty, thisFFBinding);

                Binding thisForegroundBinding = CreateBinding(thisControl, "FontColor", new QTPColorConverter(GetMediaFolder()));
                thisTextPath.SetBinding(TextPath.FillProperty, thisForegroundBinding);

                Binding thisStrokeBinding = CreateBinding(thisControl, "FontStrokeColor", new QTPColorConverter(GetMediaFolder()));
                thisTextPath.SetBinding(TextPath.StrokeProperty, thisStrokeBinding);

                thisTextPath.SetBinding(TextPath.StrokeThicknessProperty, CreateBinding(thisControl, "FontStrokeThickness"));

                Binding thisFWBinding = CreateBinding(thisControl, "FontWeight", new QTPFontWeightConverter());
                thisTextPath.SetBinding(TextPath.FontWeightProperty, thisFWBinding);

                Binding thisFSBinding = CreateBinding(thisControl, "FontStyle", new QTPFontStyleConverter());
                thisTextPath.SetBinding(TextPath.FontStyleProperty, thisFSBinding);


                thisTextPath.VerticalAlignment = VerticalAlignment.Center;

                // The list is created on first use. Every DATETIME control built here is appended,
                // including those nested in groups and template viewers, and nothing in this
                // method removes entries.
                if (DateTimeControls == null) { DateTimeControls = new List<QTPControl>(); };
                DateTimeControls.Add(thisControl);
            }
            // An empty Border is the only thing built here, so it receives just the shared
            // position, size, tag and handlers.
            if (thisControl.Type.ToUpper() == "PROGRAMWINDOW")
            {
                Border thisBorder = new Border();
                thisFrameworkElement = thisBorder;
                //Programwindow is a form of Custom Control
                //Obsolete - use Custom Control 
            }
            // CUSTOMCONTROL returns before the shared section, so this method creates no element
            // for it and adds nothing to TargetCanvas.
            if (thisControl.Type.ToUpper() == "CUSTOMCONTROL")
            {
                return;
            }
            // A null background makes the Border's interior transparent to hit testing. Only the
            // stroke drawn from BorderColor, BorderThickness and CornerRadius is visible and
            // clickable.
            if (thisControl.Type.ToUpper() == "EXCLUDEWINDOW")
            {
                Border thisBorder = new Border();
                thisFrameworkElement = thisBorder;
                thisBorder.SetValue(Border.BackgroundProperty, null);
                Binding thisBorderColorBinding = CreateBinding(thisControl, "BorderColor", new QTPColorConverter(GetMediaFolder()));
                thisBorder.SetBinding(Border.BorderBrushProperty, thisBorderColorBinding);
                thisBorder.SetBinding(Border.BorderThicknessProperty, CreateBinding(thisControl, "BorderThickness"));
                thisBorder.SetBinding(Border.CornerRadiusProperty, CreateBinding(thisControl, "CornerRadius"));
            }
            // Builds an Awesomium WebControl inside a Border. Source is set once from
            // WebBrowserURL, which must form a valid absolute URI for the Uri constructor to
            // accept it.
            if (thisControl.Type.ToUpper() == "ABROWSER")
            {
                Border thisBorder = new Border();
                WebControl thisWebControl = new WebControl();
                thisWebControl.Source = new System.Uri((thisControl.WebBrowserURL));
                thisWebControl.RenderTransformOrigin = new Point(0.5, 0.5);
                System.Windows.Media.RotateTransform rt = new RotateTransform();
                BindingOperations.SetBinding(rt, RotateTransform.AngleProperty, CreateBinding(thisControl, "Angle"));
                thisWebControl.LayoutTransform = rt;

                thisFrameworkElement = thisBorder;

                Binding thisBackgroundBinding = CreateBinding(thisControl, "Background", new QTPColorConverter(GetMediaFolder()));
                thisWebControl.SetBinding(Border.BackgroundProperty, thisBackgroundBinding);

                Binding thisBorderBinding = CreateBinding(thisControl, "BorderColor", new QTPColorConverter(GetMediaFolder()));
                thisWebControl.SetBinding(Border.BorderBrushProperty, thisBorderBinding);
                thisWebControl.SetBinding(Border.BorderThicknessProperty, CreateBinding(thisControl, "BorderThickness"));
                // Alpha 0 is fully invisible but is still a non-null brush, so the Border stays
                // hit-testable around the web view.
                thisBorder.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));

                thisBorder.Child = thisWebControl;

                // Every such WebControl is appended to ABrowsers, which is created on first use;
                // bitmap scaling is set to low quality for it.
                if (ABrowsers == null) { ABrowsers = new List<WebControl>(); }
                RenderOptions.SetBitmapScalingMode(thisWebControl, BitmapScalingMode.LowQuality);
                ABrowsers.Add(thisWebControl);
                thisWebControl.IsTransparent = true;
                // The Unloaded, DocumentReady and LoadingFrameComplete handlers are shared by all
                // browser controls built here.
                thisWebControl.Unloaded += thisABrowser_Unloaded;
                thisWebControl.DocumentReady += thisABrowser_DocumentReady;
                thisWebControl.LoadingFrameComplete += thisABrowser_LoadingFrameComplete;
            }
            // The page is hosted in a separate borderless WebBrowserWindow laid over the parent
            // window. The Border added to the canvas is only a selectable placeholder at the same
            // spot.
            if (thisControl.Type.ToUpper() == "WEBBROWSER")
            {
                Border thisBorder = new Border();
                thisFrameworkElement = thisBorder;

                thisBorder.Background = new SolidColorBrush(Color.FromArgb(1, 128, 128, 128)); //Spoof Background to enable Selection of Frameworkelement

                WebBrowserWindow thisWebBrowserWindow = new WebBrowserWindow();

                // Show Window Normally Needed Here
                // Linking with QTP Window and Settings Programmed After Navigation Complete 
                thisWebBrowserWindow.id = thisControl.Name;
                // Without a QTPWindow for the tag, the method reports 'No Parent Window' and
                // returns, so neither the placeholder nor the browser window is kept.
                QTPWindow parentwindow = FindQTPWindowByTag(QTPWindowTag);
                if (parentwindow == null)
                {
                    ShowMessage("No Parent Window");
                    return;
                }
                // The window is registered with the parent before it is sized or shown, so the
                // parent's list holds it even when it is not shown below.
                if (parentwindow.WebBrowserChildren == null)
                {
                    parentwindow.WebBrowserChildren = new List<WebBrowserWindow>();
                }

                parentwindow.WebBrowserChildren.Add(thisWebBrowserWindow);

                // With ShowActivated false, focus stays on the parent when the window appears.
                // With no chrome, no resizing and no taskbar entry, it blends into the parent
                // window.
                thisWebBrowserWindow.ShowActivated = false;
                thisWebBrowserWindow.WindowStyle = WindowStyle.None;
                thisWebBrowserWindow.ResizeMode = ResizeMode.NoResize;
                thisWebBrowserWindow.ShowInTaskbar = false;
                // Canvas units are converted to screen units with the parent's CanvasWidthX and
                // CanvasHeightX. Example: Width 200 with CanvasWidthX 1.5 gives a 300-wide window.
                thisWebBrowserWindow.Width = thisControl.Width * parentwindow.CanvasWidthX;
                thisWebBrowserWindow.Height = thisControl.Height * parentwindow.CanvasHeightX;
                // DefaultMonitor is treated as 1-based when indexing AllScreens.
                System.Windows.Forms.Screen thisDefScreen = (System.Windows.Forms.Screen.AllScreens[parentwindow.DefaultMonitor - 1]);
                // Top adds the control's own Top and its ParentTop (set for template-viewer
                // children), both scaled, to the parent's screen Top. Example: Top 50, ParentTop
                // 100, CanvasHeightX 1.5 and parent Top 20 give 75 + 20 + 150 = 245; Left is
                // computed the same way.
                thisWebBrowserWindow.Top = (thisControl.Top * parentwindow.CanvasHeightX) + parentwindow.Top + (thisControl.ParentTop * parentwindow.CanvasHeightX);
                thisWebBrowserWindow.Left = (thisControl.Left * parentwindow.CanvasWidthX) + parentwindow.Left + (thisControl.ParentLeft * parentwindow.CanvasWidthX);
                // The source mode, URL, HTML, background colour and scroll-bar setting are copied
                // once from the control, not bound.
                thisWebBrowserWindow.isURL = thisControl.isURLSource;
                thisWebBrowserWindow.URL = thisControl.WebBrowserURL;
                thisWebBrowserWindow.HTML = thisControl.WebBrowserHTML;
                thisWebBrowserWindow.BackgroundColor = thisControl.WebbrowserBackgroundColor;
                thisWebBrowserWindow.DisableScrollBars = thisControl.disableScrollBars;
                // The window is owned and shown only when the parent is already loaded; otherwise
                // this method leaves it registered in WebBrowserChildren without showing it.
                if (parentwindow.IsLoaded)
                {
                    thisWebBrowserWindow.Owner = parentwindow;
                    thisWebBrowserWindow.Show();
                }
            }
            // Embeds another template file: its controls are rebuilt recursively on a child canvas
            // shown by a TemplateViewer, and its timers are created on this window.
            if (thisControl.Type.ToUpper() == "TEMPLATEVIEWER")
            {
                Canvas thisChildCanvas = new Canvas();
                TemplateViewer thisTemplateViewer = new TemplateViewer();
                // The TemplateViewer receives the canvas before the canvas is filled; children
                // added later appear through that same canvas instance.
                thisTemplateViewer.UpdateContent(thisChildCanvas);
                thisFrameworkElement = thisTemplateViewer;

                // Temporily Generate Sub Controls
                QTPTemplate thisTemplate;
                if (thisControl.TemplateViewerSource != null && thisControl.TemplateViewerSource != "")
                {
                    // The stored source passes through ConvertTemplateFolder before
                    // QTPTemplateFromFileName loads it. An empty source or a failed load shows a
                    // message and returns, so the viewer is not added.
                    thisTemplate = QTPTemplateFromFileName(ConvertTemplateFolder(thisControl.TemplateViewerSource));
                }
                else
                {
                    ShowMessage("No Template Viewer Source");
                    return;
                }

                if (thisTemplate == null)
                {
                    ShowMessage("Error opening Template Viewer Source");
                    return;
                }

                // The loaded template's controls become this control's QTChildren before they are
                // positioned and built.
                thisControl.QTChildren = thisTemplate.QTPControls;

                thisChildCanvas.Width = thisControl.Width;
                thisChildCanvas.Height = thisControl.Height;
                // Templates use 100 units per column and row, so these ratios map template space
                // onto the viewer's size. Example: Width 600 with a 3-column template gives 600 /
                // 300 = 2, and Height 150 with 2 rows gives 150 / 200 = 0.75.
                double thisWRatio = thisControl.Width / (thisTemplate.Columns * 100); //100 Is Underlying Template Column or Row Size
                double thisHRatio = thisControl.Height / (thisTemplate.Rows * 100);
                //Get Current Max ID for this Window
                CurrentMaxID = GetNextID(QTPWindowTag) + 1; //Prepare for First Sub Control ID = CurrentMaxID
                // Add Each Control (recursive for groups)
                if (thisControl.QTChildren != null && thisControl.QTChildren.Count > 0)
                {
                    // Order matters here: the ID counter is prepared before any child, and each
                    // child's parent offsets are set before PrepareSubChild adjusts it with the
                    // ratios and the window tag. Only then is the child built onto the child
                    // canvas, with group children recursing inside that call.
                    foreach (QTPControl thischild in thisControl.QTChildren)
                    {
                        // Prepare Sub Child - Fix Its Top, Left etc
                        // Define Parent Top and Left
                        thischild.ParentTop = thisControl.Top;
                        thischild.ParentLeft = thisControl.Left;
                        // Instead of Left and Top use Parent Left And Top 
                        PrepareSubChild(thischild, thisControl, thisWRatio, thisHRatio, QTPWindowTag);
                        thischild.isHitTest = true; // Always likely to be true as the template will have this set admin-side
                        // Add Child to Parent
                        AddFEFromControl(QTPWindowTag, thisChildCanvas, thischild, TargetTemplate);
                    }
                }
                //Load Macros
                if (thisTemplate.QTPMacroDefs != null && thisTemplate.QTPMacroDefs.Count > 0)
                {
                    NextWindowID.ToString();
                }
                //Load Timers
                if (thisTemplate.QTPTimers != null && thisTemplate.QTPTimers.Count > 0)
                {
                    // Each template timer becomes a DispatcherTimer, which ticks on the UI thread.
                    // Its Tag holds the timer name, and every one of them shares the NewTimer_Tick
                    // handler.
                    foreach (QTPTimer thisTimer in thisTemplate.QTPTimers)
                    {
                        DispatcherTimer thisDispatcherTimer = new DispatcherTimer();
                        thisDispatcherTimer.Tag = thisTimer.Name;
                        thisDispatcherTimer.Tick += NewTimer_Tick;
                        thisDispatcherTimer.Interval = thisTimer.Interval;
                        // AutoStart timers have their ActualRepeatCount reset to 0 before
                        // starting; the others are created stopped and only registered.
                        if (thisTimer.AutoStart)
                        {
                            thisTimer.ActualRepeatCount = 0;
                            thisDispatcherTimer.Start();
                        }
                        // Both lists are created on first use and receive one entry per timer, in
                        // the same order, for every template viewer built.
                        if (DispatcherTimers == null) { DispatcherTimers = new List<DispatcherTimer>(); }
                        DispatcherTimers.Add(thisDispatcherTimer);
                        if (QTPTimers == null) { QTPTimers = new List<QTPTimer>(); }
                        QTPTimers.Add(thisTimer);
                    }
                }
                Binding thisTVBGBinding = CreateBinding(thisControl, "Background", new QTPColorConverter(GetMediaFolder()));
                thisChildCanvas.SetBinding(Border.BackgroundProperty, thisTVBGBinding);
                if (thisControl.Background == null)
                {
                    thisChildCanvas.Background = null; //As CreateBinding Will Return "" from null
                }
            }
            // Builds a DataGrid inside a Border, with one template column for each entry in
            // QTPDataGridHeaders; rows come from SetDataGridDataSource and alternate between two
            // trigger-driven looks.
            if (thisControl.Type.ToUpper() == "DATAGRID")
            {
                Border thisBorder = new Border();
                DataGrid thisDataGrid = new DataGrid();
                // The two LoadingRow handlers are independent: with both flags set, both run for
                // each row as it loads.
                if (thisControl.AutoScrollToLastRow)
                {
                    // Add AutoScroll to Bottom on Row LoadingRow
                    thisDataGrid.LoadingRow += thisDataGrid_LoadingRow;
                }

                if (thisControl.AutoSelectLastRow)
                {
                    // Add AutoSelect of Last Row on Row LoadingRow
                    thisDataGrid.LoadingRow += thisDataGrid_LoadingRowSelect;
                }

                thisDataGrid.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                thisDataGrid.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

                // AlternationCount 2 makes each row's AlternationIndex cycle 0, 1, 0, 1, which is
                // what the two row triggers built further down match on.
                thisDataGrid.AlternationCount = 2; //For Alternating Row Colours

                thisBorder.Background = new SolidColorBrush(Color.FromArgb(1, 128, 128, 128)); //Spoof Background to enable Selection of Frameworkelement

                // Virtualisation realises only the visible rows and columns. Sorting, adding,
                // deleting and row resizing by the user are off, and columns come only from the
                // loop below.
                thisDataGrid.EnableRowVirtualization = true;
                thisDataGrid.EnableColumnVirtualization = true;
                thisDataGrid.SetBinding(DataGrid.GridLinesVisibilityProperty, CreateBinding(thisControl, "GridLines", new GridlinesConverter()));
                thisDataGrid.CanUserSortColumns = false;
                thisDataGrid.AutoGenerateColumns = false;
                thisDataGrid.CanUserAddRows = false;
                thisDataGrid.CanUserDeleteRows = false;
                thisDataGrid.CanUserResizeRows = false;
                thisDataGrid.IsReadOnly = false;

                thisDataGrid.RenderTransformOrigin = new Point(0.5, 0.5);
                System.Windows.Media.RotateTransform rt = new RotateTransform();
                BindingOperations.SetBinding(rt, RotateTransform.AngleProperty, CreateBinding(thisControl, "Angle"));
                thisDataGrid.LayoutTransform = rt;

                thisDataGrid.IsHitTestVisible = true;

                thisFrameworkElement = thisBorder;
                thisBorder.Child = thisDataGrid;

                // DataGrid Needs a gradient background to respond to RMB Gestures
                thisDataGrid.SetBinding(DataGrid.BackgroundProperty, CreateBinding(thisControl, "Background", new QTPColorConverter(GetMediaFolder())));
                // Space DataGrid Elements So any BlankSpace can be Right Click Selected
                thisDataGrid.SetBinding(DataGrid.BorderBrushProperty, CreateBinding(thisControl, "BorderColor", new QTPColorConverter(GetMediaFolder())));
                thisDataGrid.SetBinding(DataGrid.BorderThicknessProperty, CreateBinding(thisControl, "BorderThickness"));

                thisFrameworkElement = thisBorder;

                int thisDGridCellIndex = 0;
                // Headers and cells are paired by position: header i uses QTPDataGridCells[i], so
                // the cell list needs at least as many entries as the header list for the indexing
                // to succeed.
                foreach (QTPControl thisDGridCol1Header in thisControl.QTPDataGridHeaders)
                {
                    DataGridTemplateColumn thisDGridCol1 = new DataGridTemplateColumn();
                    // Width precedence runs as follows: ExpandColumn gives a 1* star column that
                    // shares leftover space, a positive Width gives fixed pixels, and otherwise
                    // the column sizes to its cells. Example: Width 0 without ExpandColumn becomes
                    // SizeToCells.
                    if (thisDGridCol1Header.ExpandColumn)
                    {
                        thisDGridCol1.SetValue(DataGridColumn.WidthProperty, new DataGridLength(1, DataGridLengthUnitType.Star));
                    }
                    else if (thisDGridCol1Header.Width > 0)
                    {
                        thisDGridCol1.SetValue(DataGridColumn.WidthProperty, new DataGridLength(thisDGridCol1Header.Width, DataGridLengthUnitType.Pixel));
                    }
                    else
                    {
                        thisDGridCol1.SetValue(DataGridColumn.WidthProperty, new DataGridLength(1, DataGridLengthUnitType.SizeToCells));
                    }

                    //Add Column Title Textblock Template
                    FrameworkElementFactory thisHeaderFEF = new FrameworkElementFactory(typeof(TextBlock));
                    // The header is a TextBlock template. Padding and the header font settings
                    // come from the grid control, while text, wrapping and alignment come from the
                    // column's header control.
                    thisHeaderFEF.SetBinding(TextBlock.PaddingProperty, CreateBinding(thisControl, "Padding"));
                    thisHeaderFEF.SetBinding(TextBlock.TextProperty, CreateBinding(thisDGridCol1Header, "Text")); // Textblock Text = Control.Text
                    thisHeaderFEF.SetBinding(TextBlock.FontFamilyProperty, CreateBinding(thisControl, "HeaderFontFamily", new QTPFontFamilyConverter()));
                    thisHeaderFEF.SetBinding(TextBlock.FontSizeProperty, CreateBinding(thisControl, "HeaderFontSize"));
                    thisHeaderFEF.SetBinding(TextBlock.FontWeightProperty, CreateBinding(thisControl, "HeaderFontWeight", new QTPFontWeightConverter()));
                    thisHeaderFEF.SetBinding(TextBlock.FontStyleProperty, CreateBinding(thisControl, "HeaderFontStyle", new QTPFontStyleConverter()));
                    thisHeaderFEF.SetBinding(TextBlock.TextWrappingProperty, CreateBinding(thisDGridCol1Header, "WrapDataGridText", new QTPTextWrapConverter()));
                    thisHeaderFEF.SetBinding(TextBlock.TextAlignmentProperty, CreateBinding(thisDGridCol1Header, "TextAlignment", new QTPDGTextAlignmentConverter()));
                    DataTemplate thisHeaderDataTemplate = new DataTemplate();
                    thisHeaderDataTemplate.VisualTree = thisHeaderFEF;
                    thisDGridCol1.HeaderTemplate = thisHeaderDataTemplate;

                    //Add Cells
                    QTPControl thisDGridCell = thisControl.QTPDataGridCells[thisDGridCellIndex];

                    //Add Text Template
                    FrameworkElementFactory thisCellFEF = new FrameworkElementFactory(typeof(Border));
                    // Each cell is a Border holding a TextBlock, and the Border factory is the
                    // root of the cell template.
                    FrameworkElementFactory thisChildFEF = new FrameworkElementFactory(typeof(TextBlock));
                    thisCellFEF.AppendChild(thisChildFEF);

                    // The text binding has no Source, so in each generated cell it resolves
                    // against the row item as DataContext, using the cell control's converted
                    // DataPath.
                    Binding thisDGCellTextBinding = new Binding();
                    thisDGCellTextBinding.Path = new PropertyPath(ConvertBindingPathSpecialCharacters(thisDGridCell.DataPath)); //Row.CurrentItem[Cell.Datapath]
                    thisChildFEF.SetBinding(TextBlock.TextProperty, thisDGCellTextBinding);
                    thisDGCellTextBinding.StringFormat = thisDGridCell.StringFormat;
                    thisChildFEF.SetBinding(TextBlock.PaddingProperty, CreateBinding(thisControl, "Padding"));
                    thisChildFEF.SetBinding(TextBlock.TextAlignmentProperty, CreateBinding(thisDGridCell, "TextAlignment", new QTPDGTextAlignmentConverter()));
                    thisChildFEF.SetBinding(TextBlock.TextWrappingProperty, CreateBinding(thisDGridCell, "WrapDataGridText", new QTPTextWrapConverter()));
                    DataTemplate thisCellDataTemplate = new DataTemplate();
                    thisCellDataTemplate.VisualTree = thisCellFEF;
                    thisDGridCol1.CellTemplate = thisCellDataTemplate;

                    thisDataGrid.Columns.Add(thisDGridCol1);

                    // Set Column Width Bindings 
                    if (thisDGridCol1Header.Width > 0 && !thisDGridCol1Header.ExpandColumn) // and width
                    {
                        // Fixed-width columns also fix the header and cell TextBlock widths to the
                        // header's Width, so wrapping happens at that width.
                        thisHeaderFEF.SetBinding(TextBlock.WidthProperty, CreateBinding(thisDGridCol1Header, "Width"));
                        thisChildFEF.SetBinding(TextBlock.WidthProperty, CreateBinding(thisDGridCol1Header, "Width"));
                        thisDGridCol1.Width = thisDGridCol1Header.Width; //Redundant Code Needed to Make Width work properly
                    }
                    else // For any Column Marked Width = 0 (Star) or when width not supplied, Width is bound to ActualWidth, so it expands if the DG is wider (i.e. full datagrid) or in sync with other columns
                    {
                        // Other columns bind the header TextBlock's width to the column's
                        // ActualWidth, so header text follows the column as star or auto sizing
                        // settles; cell TextBlocks keep an automatic width.
                        Binding thisActualWidthBinding = new Binding();
                        thisActualWidthBinding.Source = thisDGridCol1;
                        thisActualWidthBinding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                        thisActualWidthBinding.Path = new PropertyPath("ActualWidth");
                        thisHeaderFEF.SetBinding(TextBlock.WidthProperty, thisActualWidthBinding);
                    }

                    // Each column gets its own header style: alignment from the header's
                    // TextAlignment through QTPDGHorizontalAlignmentConverter, a transparent
                    // background, HeaderColor text, a black border, and a thickness derived from
                    // GridLines by HeaderGridlinesConverter.
                    Style thisColHeaderStyle = new Style();
                    thisColHeaderStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, CreateBinding(thisDGridCol1Header, "TextAlignment", new QTPDGHorizontalAlignmentConverter())));
                    thisColHeaderStyle.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Colors.Transparent)));
                    thisColHeaderStyle.Setters.Add(new Setter(Control.ForegroundProperty, CreateBinding(thisControl, "HeaderColor", new QTPColorConverter(GetMediaFolder()))));
                    thisColHeaderStyle.Setters.Add(new Setter(Control.BorderBrushProperty, new SolidColorBrush(Colors.Black)));
                    thisColHeaderStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, CreateBinding(thisControl, "GridLines", new HeaderGridlinesConverter())));
                    thisDGridCol1.HeaderStyle = thisColHeaderStyle;

                    // The index advances with every header, keeping header i paired with cell i.
                    thisDGridCellIndex++;
                }

                // The grid is tagged 'windowTag;id;name' only when it has a data source, before
                // SetDataGridDataSource runs. Example: window tag 'Main', Id 7 and Name 'Orders'
                // give 'Main;7;Orders'. This tag sits on the inner grid; the outer Border gets its
                // own tag in the shared section.
                if (thisControl.DataSourceFileName != null && thisControl.DataSourceFileName != "")
                {
                    thisDataGrid.Tag = QTPWindowTag + ";" + thisControl.Id + ";" + thisControl.Name;
                    // To reference information on Grid Control from Collection/View Changed
                    SetDataGridDataSource(thisDataGrid, thisControl.DataSourceFileName);
                }

                //ColumnHeaderStyle
                Style thisColHeaderStyleSpoof = new Style();
                thisColHeaderStyleSpoof.Setters.Add(new Setter(Control.BackgroundProperty, CreateBinding(thisControl, "HeaderBackground", new QTPColorConverter(GetMediaFolder()))));
                thisDataGrid.ColumnHeaderStyle = thisColHeaderStyleSpoof;

                //RowStyle
                Style thisDGridRowStyle = new Style();
                // The trigger for AlternationIndex 0 applies the Row* properties and the trigger
                // for 1 applies the AltRow* ones, all read from the grid control through
                // converters, so even and odd rows differ only as those properties do.
                Trigger thisDGridRowTrigger = new Trigger();
                thisDGridRowTrigger.Property = DataGrid.AlternationIndexProperty;
                thisDGridRowTrigger.Value = 0;

                thisDGridRowTrigger.Setters.Add(new Setter(Control.BackgroundProperty, CreateBinding(thisControl, "RowBackground", new QTPColorConverter(GetMediaFolder()))));
                thisDGridRowTrigger.Setters.Add(new Setter(Control.ForegroundProperty, CreateBinding(thisControl, "RowColor", new QTPColorConverter(GetMediaFolder()))));
                thisDGridRowTrigger.Setters.Add(new Setter(Control.FontFamilyProperty, CreateBinding(thisControl, "RowFontFamily", new QTPFontFamilyConverter())));
                thisDGridRowTrigger.Setters.Add(new Setter(Control.FontSizeProperty, CreateBinding(thisControl, "RowFontSize")));
                thisDGridRowTrigger.Setters.Add(new Setter(Control.FontWeightProperty, CreateBinding(thisControl, "RowFontWeight", new QTPFontWeightConverter())));
                thisDGridRowTrigger.Setters.Add(new Setter(Control.FontStyleProperty, CreateBinding(thisControl, "RowFontStyle", new QTPFontStyleConverter())));


                thisDGridRowStyle.Triggers.Add(thisDGridRowTrigger);

                Trigger thisDGridAltRowTrigger = new Trigger();
                thisDGridAltRowTrigger.Property = DataGrid.AlternationIndexProperty;
                thisDGridAltRowTrigger.Value = 1;

                thisDGridAltRowTrigger.Setters.Add(new Setter(Control.BackgroundProperty, CreateBinding(thisControl, "AltRowBackground", new QTPColorConverter(GetMediaFolder()))));
                thisDGridAltRowTrigger.Setters.Add(new Setter(Control.ForegroundProperty, CreateBinding(thisControl, "AltRowColor", new QTPColorConverter(GetMediaFolder()))));
                thisDGridAltRowTrigger.Setters.Add(new Setter(Control.FontFamilyProperty, CreateBinding(thisControl, "altRowFontFamily", new QTPFontFamilyConverter())));
                thisDGridAltRowTrigger.Setters.Add(new Setter(Control.FontSizeProperty, CreateBinding(thisControl, "altRowFontSize")));
                thisDGridAltRowTrigger.Setters.Add(new Setter(Control.FontWeightProperty, CreateBinding(thisControl, "AltRowFontWeight", new QTPFontWeightConverter())));
                thisDGridAltRowTrigger.Setters.Add(new Setter(Control.FontStyleProperty, CreateBinding(thisControl, "AltRowFontStyle", new QTPFontStyleConverter())));


                thisDGridRowStyle.Triggers.Add(thisDGridAltRowTrigger);

                thisDataGrid.RowStyle = thisDGridRowStyle;
                // Only column headers are shown; row headers are hidden.
                thisDataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;

                if (thisControl.QTPMacroDefs != null && thisControl.QTPMacroDefs.Count > 0)
                {
                    foreach (QTPMacroDef thisMacro in thisControl.QTPMacroDefs)
                    {
                        // Only an Event of exactly 'SelectionChanged', compared case-sensitively,
                        // attaches the grid's SelectedCellsChanged handler.
                        if (thisMacro.Event == "SelectionChanged")
                        {
                            // Local Handlers
                            thisDataGrid.SelectedCellsChanged += thisDataGrid_SelectedCellsChanged;
                        }
                    }
                }

            }
            // A data list is a ListBox whose items are drawn from template files: an item
            // template, an optional selected-item template, and optional conditional templates
            // that ConditionalTemplateSelector picks per row.
            if (thisControl.Type.ToUpper() == "DATALIST")
            {
                ListBox thisCC = new ListBox();
                thisCC.Margin = new Thickness(0);
                // The ScrollingListBox control template is looked up in application resources
                // through MainApp; FindResource throws when the key is absent.
                thisCC.Template = (ControlTemplate)MainApp.FindResource("ScrollingListBox");
                // Loaded and SelectionChanged are always attached here, whereas DATALIST_ORIG
                // attaches SelectionChanged only when a macro asks for it.
                thisCC.Loaded += thisListBox_Loaded;
                thisCC.SelectionChanged += thisListBox_SelectionChanged;
                thisFrameworkElement = thisCC;

                thisCC.RenderTransformOrigin = new Point(0.5, 0.5);
                System.Windows.Media.RotateTransform rt = new RotateTransform();
                BindingOperations.SetBinding(rt, RotateTransform.AngleProperty, CreateBinding(thisControl, "Angle"));
                thisCC.LayoutTransform = rt;

                // The ListBox is also thisFrameworkElement, so this false is later replaced by the
                // shared isQTPHitTest setting.
                thisCC.IsHitTestVisible = false;
                if (thisControl != null && thisControl.SelectionMode != null)
                {
                    // 'SINGLE' and 'DEFAULT' map to Single and 'MULTIPLE' to Multiple, matched
                    // case-insensitively. Any other text leaves the ListBox default, which in WPF
                    // is Single.
                    switch (thisControl.SelectionMode.ToUpper())
                    {
                        case "SINGLE":
                            thisCC.SelectionMode = SelectionMode.Single;
                            break;
                        case "MULTIPLE":
                            thisCC.SelectionMode = SelectionMode.Multiple;
                            break;
                        case "DEFAULT":
                            thisCC.SelectionMode = SelectionMode.Single;
                            break;
                        default:
                            break;
                    }
                }
                Binding thisLBBackgroundBinding = CreateBinding(thisControl, "Background", new QTPColorConverter(GetMediaFolder()));
                thisCC.SetBinding(Border.BackgroundProperty, thisLBBackgroundBinding);

                Binding thisLBBorderBinding = CreateBinding(thisControl, "BorderColor", new QTPColorConverter(GetMediaFolder()));
                thisCC.SetBinding(Border.BorderBrushProperty, thisLBBorderBinding);
                thisCC.SetBinding(Border.BorderThicknessProperty, CreateBinding(thisControl, "BorderThickness"));

                // Three FrameworkElementFactory Templates in play inc: 

                //1) the Standard (No Selected) Item Template 
                FrameworkElementFactory StandardCanvas = new FrameworkElementFactory(typeof(Canvas));

                //2) the "SelectedTemplate" that goes onto the Selected Item - this one is optional!!!
                FrameworkElementFactory SelectedCanvas = new FrameworkElementFactory(typeof(Canvas));

                //3) a conversion of the whole container within a border with corners trimmed to match the item 
                QTPTemplate StandardTemplate = QTPTemplateFromFileName(thisControl.ItemsTemplateFileName);
                // Both template files are loaded up front. A missing selected template is allowed,
                // but a missing standard template ends the method further down without adding the
                // list.
                QTPTemplate SelectedTemplate = QTPTemplateFromFileName(thisControl.SelectedItemsTemplateFileName);
                DataTemplate thisDataTemplateSelected = null;

                // Create SelectedTemplate Childrem
                if (SelectedTemplate != null)
                {
                    thisDataTemplateSelected = new DataTemplate();
                    thisDataTemplateSelected.VisualTree = SelectedCanvas;
                    // Canvas size is 100 units per template column and row, so a 4 x 1 template
                    // gives a 400 by 100 item.
                    SelectedCanvas.SetValue(FrameworkElement.WidthProperty, (double)SelectedTemplate.Columns * 100);
                    SelectedCanvas.SetValue(FrameworkElement.HeightProperty, (double)SelectedTemplate.Rows * 100);

                    // The selected canvas background is bound to the Background of the loaded
                    // template object through QTPColorConverter, not to the list control.
                    Binding thisSelectedBGBinding = new Binding();
                    thisSelectedBGBinding.Source = SelectedTemplate;
                    thisSelectedBGBinding.Converter = new QTPColorConverter(GetMediaFolder());
                    thisSelectedBGBinding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                    thisSelectedBGBinding.Path = new PropertyPath("Background");
                    SelectedCanvas.SetBinding(Canvas.BackgroundProperty, thisSelectedBGBinding);

                    foreach (QTPControl thisControlChild in SelectedTemplate.QTPControls)
                    {
                        // Each template control is passed with the canvas factory to
                        // AddFEFFromControl. A DataTemplate's factory tree is instantiated once
                        // per item, so whatever that call builds is repeated in every selected
                        // item.
                        AddFEFFromControl(SelectedCanvas, thisControlChild);
                    }
                }


                // Then Create StandardTemplate Childrem
                if (StandardTemplate == null) { return; }

                thisControl.DataSourceFileName = thisControl.DataSourceFileName;

                StandardCanvas.SetValue(FrameworkElement.WidthProperty, (double)StandardTemplate.Columns * 100);
                StandardCanvas.SetValue(FrameworkElement.HeightProperty, (double)StandardTemplate.Rows * 100);
                // The item size is stored on the control in the same 100-unit scale; for example,
                // 2 rows give an ItemHeight of 200.
                thisControl.ItemHeight = (double)StandardTemplate.Rows * 100;
                thisControl.ItemWidth = (double)StandardTemplate.Columns * 100;

                Binding thisStandardBGBinding = new Binding();
                thisStandardBGBinding.Source = StandardTemplate;
                thisStandardBGBinding.Converter = new QTPColorConverter(GetMediaFolder());
                thisStandardBGBinding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                thisStandardBGBinding.Path = new PropertyPath("Background");
                StandardCanvas.SetBinding(Canvas.BackgroundProperty, thisStandardBGBinding);

                // The standard canvas is filled the same way as the selected one, so both item
                // looks come from template controls.
                foreach (QTPControl thisControlChild in StandardTemplate.QTPControls)
                {
                    AddFEFFromControl(StandardCanvas, thisControlChild);
                }

                //Tying the Standard Template to the Item Template (for ItemsPanel)
                //This is to prevent Reordering of Children within the Virtualizing Panel - leading to Widths being not Standard on each Row
                ItemsPanelTemplate thisListBoxItemsPanelTemplate = new ItemsPanelTemplate();

                FrameworkElementFactory thisListBoxVirtualizingStackPanel = new FrameworkElementFactory(typeof(VirtualizingStackPanel));
                // Orientation is compared upper-cased: 'Horizontal' stacks items left to right,
                // and any other value stacks them top to bottom.
                if (thisControl.Orientation.ToUpper() == "HORIZONTAL")
                {
                    thisListBoxVirtualizingStackPanel.SetValue(VirtualizingStackPanel.OrientationProperty, Orientation.Horizontal);
                }
                else
                {
                    thisListBoxVirtualizingStackPanel.SetValue(VirtualizingStackPanel.OrientationProperty, Orientation.Vertical);
                }

                thisListBoxItemsPanelTemplate.VisualTree = thisListBoxVirtualizingStackPanel;

                // The ItemsPanel is fixed to this stack panel, so items stay in a single line in
                // source order.
                thisCC.ItemsPanel = thisListBoxItemsPanelTemplate;

                // Create Data Template containing Standard Canvas
                DataTemplate thisDataTemplate = new DataTemplate();
                thisDataTemplate.VisualTree = StandardCanvas;

                // Create Container Style from contents of 'PlainSelectedListBoxItem' Style from Application Resources
                Style thisContainerStyle = null;
                // With a selected template, the container style starts from a copy of the
                // PlainSelectedListBoxItem resource. Saving it with XamlWriter and reading it back
                // with XamlReader yields a new, unsealed Style, so setters and triggers can be
                // added without touching the shared resource. Without a selected template, an
                // empty Style is used instead.
                if (SelectedTemplate != null)
                {
                    Style thisPlainSelectedListBoxItemStyle = (Style)MainApp.FindResource("PlainSelectedListBoxItem");
                    //Create Conainer Style from the xaml resource for this Style
                    string PlainStyleString = System.Windows.Markup.XamlWriter.Save(thisPlainSelectedListBoxItemStyle);
                    StringReader PlainStyleStringReader = new StringReader(PlainStyleString);
                    XmlReader PlainStyleXMLReader = XmlReader.Create(PlainStyleStringReader);
                    thisContainerStyle = (Style)XamlReader.Load(PlainStyleXMLReader);
                }
                else
                {
                    // Create New Style for ContainerStyle
                    thisContainerStyle = new Style();
                }

                // The target type is set after the copy or creation, so either style applies to
                // ListBoxItem containers.
                thisContainerStyle.TargetType = typeof(System.Windows.Controls.ListBoxItem);

                // Data Template Standard Setter
                Setter StandardSetter = new Setter();
                // The setter first targets ContentTemplate but is retargeted to
                // ContentTemplateSelector before it is added. The standard template therefore
                // reaches items only through the selector's StandardTemplate.
                StandardSetter.Property = ListBoxItem.ContentTemplateProperty;
                StandardSetter.Value = thisDataTemplate;
                // Conditional Template Selector to Handle Row Conditions
                ConditionalTemplateSelector thisQTPDataTemplateSelector = new ConditionalTemplateSelector();
                thisQTPDataTemplateSelector.StandardTemplate = thisDataTemplate;

                List<DataControlCondition> thisDataControlConditions = new List<DataControlCondition>();
                DataControlCondition thisDataControlCondition = null;
                // Each condition string has four ';'-separated parts: column, operand, target
                // value and template file, e.g. 'Status;=;Closed;closed.xml'. Any other part count
                // shows a message box and returns, so the list is not added even if earlier
                // conditions were valid.
                if (thisControl.DataListConditions != null && thisControl.DataListConditions.Count > 0)
                {
                    foreach (string str in thisControl.DataListConditions)
                    {
                        string[] thisParams = str.Split(';');
                        if (thisParams.Length != 4)
                        {
                            MessageBox.Show("Error with Condition");
                            return;
                        }
                        thisDataControlCondition = new DataControlCondition();
                        thisDataControlCondition.SourceColumn = thisParams[0];
                        thisDataControlCondition.Opperand = thisParams[1];
                        thisDataControlCondition.TargetValue = thisParams[2];
                        // GetTemplate
                        QTPTemplate thisTemplate = QTPTemplateFromFileName(thisParams[3]);
                        DataTemplate thisConditionalDataTemplate = null;
                        FrameworkElementFactory thisCanvasFEF = new FrameworkElementFactory(typeof(Canvas));
                        // A condition whose template file fails to load is still added to the
                        // list, with a null ConditionalTemplate.
                        if (thisTemplate != null)
                        {
                            thisConditionalDataTemplate = new DataTemplate();
                            thisConditionalDataTemplate.VisualTree = thisCanvasFEF;
                            thisCanvasFEF.SetValue(FrameworkElement.WidthProperty, (double)thisTemplate.Columns * 100);
                            thisCanvasFEF.SetValue(FrameworkElement.HeightProperty, (double)thisTemplate.Rows * 100);

                            Binding thisConditionalBGBinding = new Binding();
                            thisConditionalBGBinding.Source = thisTemplate;
                            thisConditionalBGBinding.Converter = new QTPColorConverter(GetMediaFolder());
                            thisConditionalBGBinding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                            thisConditionalBGBinding.Path = new PropertyPath("Background");
                            thisCanvasFEF.SetBinding(Canvas.BackgroundProperty, thisConditionalBGBinding);

                            foreach (QTPControl thisControlChild in thisTemplate.QTPControls)
                            {
                                AddFEFFromControl(thisCanvasFEF, thisControlChild);
                            }
                        }
                        thisDataControlCondition.ConditionalTemplate = thisConditionalDataTemplate;
                        thisDataControlConditions.Add(thisDataControlCondition);
                    }

                }
                // The selector receives the conditions in the order they are listed on the
                // control.
                thisQTPDataTemplateSelector.DataControlConditions = thisDataControlConditions;

                StandardSetter.Property = ListBoxItem.ContentTemplateSelectorProperty;
                StandardSetter.Value = thisQTPDataTemplateSelector;
                thisContainerStyle.Setters.Add(StandardSetter);

                //Add Trigger if DifferentSelectedTemplate
                if (thisDataTemplateSelected != null)
                {
                    // While an item is selected, this trigger sets ContentTemplate. In WPF a
                    // non-null ContentTemplate takes precedence over ContentTemplateSelector, so
                    // the selected template replaces the conditional or standard one.
                    Trigger thisContainerTrigger = new Trigger();
                    thisContainerTrigger.Property = ListBoxItem.IsSelectedProperty;
                    thisContainerTrigger.Value = true;
                    Setter thisContainerSetter = new Setter();
                    thisContainerSetter.Property = ListBoxItem.ContentTemplateProperty;
                    thisContainerSetter.Value = thisDataTemplateSelected;
                    thisContainerTrigger.Setters.Add(thisContainerSetter);
                    thisContainerStyle.Triggers.Add(thisContainerTrigger);
                }

                // The finished style applies to every item container this ListBox generates.
                thisCC.ItemContainerStyle = thisContainerStyle;

                //7. Bind the List Datasource to the Source in a Similar Way to the Items List
                if (thisControl.DataSourceFileName != null && thisControl.DataSourceFileName != "")
                {
                    // Make Data List Control Selectable by storing data seurce name
                    thisCC.Tag = QTPWindowTag + ";" + thisControl.Id + ";" + thisControl.Name;
                    // To reference information on Grid Control from Collection/View Changed
                    SetDataListDataSource(thisCC, thisControl.DataSourceFileName, thisControl);
                }
                // DefaultRowFilter has the form 'column;operator;value' and needs all three parts
                // non-empty and an ItemsSource that is a DataView. The value is quoted, with any
                // single quotes doubled as DataView filter syntax requires: 'Name;=;O'Brien'
                // becomes Name = 'O''Brien'.
                if (thisControl.DefaultRowFilter != null && thisControl.DefaultRowFilter != "")
                {
                    DataView thisDataView = thisCC.ItemsSource as DataView; //ItemsSource Set in Above Function 
                    string[] thisParams = thisControl.DefaultRowFilter.Split(';');
                    if (thisDataView != null && thisParams.Length >= 3 && thisParams[0] != "" && thisParams[1] != "" && thisParams[2] != "")
                    {
                        thisDataView.RowFilter = thisParams[0] + " " + thisParams[1] + " '" + thisParams[2].Replace("'", "''") + "'";
                    }
                }

                // End DataList Item
            }
            // A simpler list with one item template applied through ItemTemplate and no selected
            // or conditional templates. SelectionChanged is attached only when a SelectionChanged
            // macro exists.
            if (thisControl.Type.ToUpper() == "DATALIST_ORIG")
            {
                ListBox thisCC = new ListBox();
                thisCC.Loaded += thisListBox_Loaded;
                thisFrameworkElement = thisCC;
                thisCC.Template = (ControlTemplate)MainApp.FindResource("ScrollingListBox");

                if (thisControl.QTPMacroDefs != null && thisControl.QTPMacroDefs.Count > 0)
                {
                    foreach (QTPMacroDef thisMacro in thisControl.QTPMacroDefs)
                    {
                        if (thisMacro.Event == "SelectionChanged")
                        {
                            thisCC.SelectionChanged += thisListBox_SelectionChanged;
                        }
                    }
                }

                thisCC.RenderTransformOrigin = new Point(0.5, 0.5);
                System.Windows.Media.RotateTransform rt = new RotateTransform();
                BindingOperations.SetBinding(rt, RotateTransform.AngleProperty, CreateBinding(thisControl, "Angle"));
                thisCC.LayoutTransform = rt;

                thisCC.IsHitTestVisible = false;
                Binding thisLBBackgroundBinding = CreateBinding(thisControl, "Background", new QTPColorConverter(GetMediaFolder()));
                thisCC.SetBinding(Border.BackgroundProperty, thisLBBackgroundBinding);

                Binding thisLBBorderBinding = CreateBinding(thisControl, "BorderColor", new QTPColorConverter(GetMediaFolder()));
                thisCC.SetBinding(Border.BorderBrushProperty, thisLBBorderBinding);
                thisCC.SetBinding(Border.BorderThicknessProperty, CreateBinding(thisControl, "BorderThickness"));

                //*** Data Templating & ItemsPanel templating

                FrameworkElementFactory thisItemsFEF = new FrameworkElementFactory(typeof(Canvas));
                //Create the Item Template
                QTPTemplate thisQTPTemplate = QTPTemplateFromFileName(thisControl.ItemsTemplateFileName);
                // Without an item template, the method returns here and nothing is added to the
                // canvas.
                if (thisQTPTemplate == null) { return; }
                Binding thisListBGBinding = new Binding();
                thisListBGBinding.Source = thisQTPTemplate;
                thisListBGBinding.Converter = new QTPColorConverter(GetMediaFolder());
                thisListBGBinding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                thisListBGBinding.Path = new PropertyPath("Background");
                thisItemsFEF.SetBinding(Canvas.BackgroundProperty, thisListBGBinding);

                thisControl.DataSourceFileName = thisControl.DataSourceFileName;

                thisItemsFEF.SetValue(FrameworkElement.WidthProperty, (double)thisQTPTemplate.Columns * 100);
                thisItemsFEF.SetValue(FrameworkElement.HeightProperty, (double)thisQTPTemplate.Rows * 100);

                foreach (QTPControl thisControlChild in thisQTPTemplate.QTPControls)
                {
                    AddFEFFromControl(thisItemsFEF, thisControlChild);
                }

                //Tying the ItemsTemplate to the ItemsPanel
                //This is to prevent Reordering of Children within the Virtualizing Panel - leading to Widths being not Standard on each Row
                ItemsPanelTemplate thisMyItemsPanelTemplate = new ItemsPanelTemplate();

                FrameworkElementFactory thisMyVirtualizingStackPanel = new FrameworkElementFactory(typeof(VirtualizingStackPanel));
                if (thisControl.Orientation.ToUpper() == "HORIZONTAL")
                {
                    thisMyVirtualizingStackPanel.SetValue(VirtualizingStackPanel.OrientationProperty, Orientation.Horizontal);
                }
                else
                {
                    thisMyVirtualizingStackPanel.SetValue(VirtualizingStackPanel.OrientationProperty, Orientation.Vertical);
                }

                thisMyItemsPanelTemplate.VisualTree = thisMyVirtualizingStackPanel;

                thisCC.ItemsPanel = thisMyItemsPanelTemplate;

                DataTemplate thisDataTemplate = new DataTemplate();
                thisDataTemplate.VisualTree = thisItemsFEF;
                thisCC.ItemTemplate = thisDataTemplate;

                if (thisControl.DataSourceFileName != null && thisControl.DataSourceFileName != "")
                {
                    // Make Data List Control Selectable by storing data seurce name
                    thisCC.Tag = QTPWindowTag + ";" + thisControl.Id + ";" + thisControl.Name;
                    SetDataListDataSource(thisCC, thisControl.DataSourceFileName, thisControl);
                }
            }
            // Works like DATALIST, but items are laid out by a tile panel sized to the template,
            // and MouseEnter and MouseLeave handlers are attached as well.
            if (thisControl.Type.ToUpper() == "DATAVIEW")
            {
                ListBox thisCC = new ListBox();
                thisCC.Margin = new Thickness(0);
                thisCC.Padding = new Thickness(0);
                thisCC.Template = (ControlTemplate)MainApp.FindResource("ScrollingListBox");
                thisCC.Loaded += thisListBox_Loaded;
                thisCC.MouseEnter += thisListBox_MouseEnter;
                thisCC.MouseLeave += thisListBox_MouseLeave;
                thisCC.SelectionChanged += thisListBox_SelectionChanged;
                thisFrameworkElement = thisCC;

                thisCC.RenderTransformOrigin = new Point(0.5, 0.5);
                System.Windows.Media.RotateTransform rt = new RotateTransform();
                BindingOperations.SetBinding(rt, RotateTransform.AngleProperty, CreateBinding(thisControl, "Angle"));
                thisCC.LayoutTransform = rt;

                // As with DATALIST, this is replaced by the shared isQTPHitTest setting, because
                // the ListBox is the outer element.
                thisCC.IsHitTestVisible = false;
                if (thisControl != null && thisControl.SelectionMode != null)
                {
                    switch (thisControl.SelectionMode.ToUpper())
                    {
                        case "SINGLE":
                            thisCC.SelectionMode = SelectionMode.Single;
                            break;
                        case "MULTIPLE":
                            thisCC.SelectionMode = SelectionMode.Multiple;
                            break;
                        case "DEFAULT":
                            thisCC.SelectionMode = SelectionMode.Single;
                            break;
                        default:
                            break;
                    }
                }
                Binding thisLBBackgroundBinding = CreateBinding(thisControl, "Background", new QTPColorConverter(GetMediaFolder()));
                thisCC.SetBinding(Border.BackgroundProperty, thisLBBackgroundBinding);

                Binding thisLBBorderBinding = CreateBinding(thisControl, "BorderColor", new QTPColorConverter(GetMediaFolder()));
                thisCC.SetBinding(Border.BorderBrushProperty, thisLBBorderBinding);
                thisCC.SetBinding(Border.BorderThicknessProperty, CreateBinding(thisControl, "BorderThickness"));

                //*** Data Templating & ItemsPanel templating

                FrameworkElementFactory thisItemsFEF = new FrameworkElementFactory(typeof(Canvas));
                //Added Margin for correct Selection Border position for Touch
                thisItemsFEF.SetValue(FrameworkElement.MarginProperty, new Thickness(-3));
                // Both item canvases get a -3 margin on every side, which lets each canvas extend
                // 3 units beyond its layout slot.
                FrameworkElementFactory thisItemSelectedFEF = new FrameworkElementFactory(typeof(Canvas));
                thisItemSelectedFEF.SetValue(FrameworkElement.MarginProperty, new Thickness(-3));
                //Create the Item Template
                QTPTemplate thisQTPTemplate = QTPTemplateFromFileName(thisControl.ItemsTemplateFileName);
                QTPTemplate thisQTPTemplateSelected = QTPTemplateFromFileName(thisControl.SelectedItemsTemplateFileName);
                DataTemplate thisDataTemplateSelected = null;
                if (thisQTPTemplateSelected != null)
                {
                    thisDataTemplateSelected = new DataTemplate();
                    thisDataTemplateSelected.VisualTree = thisItemSelectedFEF;
                    thisItemSelectedFEF.SetValue(FrameworkElement.WidthProperty, (double)thisQTPTemplateSelected.Columns * 100);
                    thisItemSelectedFEF.SetValue(FrameworkElement.HeightProperty, (double)thisQTPTemplateSelected.Rows * 100);

                    Binding thisSelGridSelBinding = new Binding();
                    thisSelGridSelBinding.Source = thisQTPTemplateSelected;
                    thisSelGridSelBinding.Converter = new QTPColorConverter(GetMediaFolder());
                    thisSelGridSelBinding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                    thisSelGridSelBinding.Path = new PropertyPath("Background");
                    thisItemSelectedFEF.SetBinding(Canvas.BackgroundProperty, thisSelGridSelBinding);

                    foreach (QTPControl thisControlChild in thisQTPTemplateSelected.QTPControls)
                    {
                        AddFEFFromControl(thisItemSelectedFEF, thisControlChild);
                    }
                }

                // A missing item template returns here, possibly after the selected template has
                // already been built, and nothing is added.
                if (thisQTPTemplate == null) { return; }
                thisControl.DataSourceFileName = thisControl.DataSourceFileName;
                Binding thisListBGBinding = new Binding();
                thisListBGBinding.Source = thisQTPTemplate;
                thisListBGBinding.Converter = new QTPColorConverter(GetMediaFolder());
                thisListBGBinding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                thisListBGBinding.Path = new PropertyPath("Background");
                thisItemsFEF.SetBinding(Canvas.BackgroundProperty, thisListBGBinding);

                thisItemsFEF.SetValue(FrameworkElement.WidthProperty, (double)thisQTPTemplate.Columns * 100);
                thisItemsFEF.SetValue(FrameworkElement.HeightProperty, (double)thisQTPTemplate.Rows * 100);

                // The item size is stored on the control in 100-unit scale, as for DATALIST.
                thisControl.ItemHeight = (double)thisQTPTemplate.Rows * 100;
                thisControl.ItemWidth = (double)thisQTPTemplate.Columns * 100;

                foreach (QTPControl thisControlChild in thisQTPTemplate.QTPControls)
                {
                    AddFEFFromControl(thisItemsFEF, thisControlChild);
                }

                //Tying the ItemsTemplate to the ItemsPanel
                //This is to prevent Reordering of Children within the Virtualizing Panel - leading to Widths being not Standard on each Row
                ItemsPanelTemplate thisMyItemsPanelTemplate = new ItemsPanelTemplate();

                // Tile child size is the template size in 100-unit scale, so a 2 x 3 template
                // gives tiles 200 wide and 300 high. 'Horizontal' selects
                // HorizontalVirtualizingTilePanel with its own size properties; any other value
                // selects VirtualizingTilePanel.
                FrameworkElementFactory thisMyVirtualizingTilePanel = new FrameworkElementFactory(typeof(VirtualizingTilePanel));
                if (thisControl.Orientation.ToUpper() == "HORIZONTAL")
                {
                    thisMyVirtualizingTilePanel = new FrameworkElementFactory(typeof(HorizontalVirtualizingTilePanel));
                    thisMyVirtualizingTilePanel.SetValue(HorizontalVirtualizingTilePanel.HorizontalChildWidthProperty, (double)thisQTPTemplate.Columns * 100);
                    thisMyVirtualizingTilePanel.SetValue(HorizontalVirtualizingTilePanel.HorizontalChildHeightProperty, (double)thisQTPTemplate.Rows * 100);
                }
                else
                {
                    thisMyVirtualizingTilePanel = new FrameworkElementFactory(typeof(VirtualizingTilePanel));
                    thisMyVirtualizingTilePanel.SetValue(VirtualizingTilePanel.ChildWidthProperty, (double)thisQTPTemplate.Columns * 100);
                    thisMyVirtualizingTilePanel.SetValue(VirtualizingTilePanel.ChildHeightProperty, (double)thisQTPTemplate.Rows * 100);
                }

                thisMyItemsPanelTemplate.VisualTree = thisMyVirtualizingTilePanel;

                thisCC.ItemsPanel = thisMyItemsPanelTemplate;

                DataTemplate thisDataTemplate = new DataTemplate();
                thisDataTemplate.VisualTree = thisItemsFEF;
                // The item canvas and each conditional canvas are named DataTemplateCanvas, which
                // gives a fixed element name inside each generated item.
                thisItemsFEF.Name = "DataTemplateCanvas";

                // The container style, conditional templates and selected-item trigger are built
                // the same way as for DATALIST above.
                Style thisContainerStyle = null;
                if (thisQTPTemplateSelected != null)
                {
                    Style thisPlainSelectedListBoxItemStyle = (Style)MainApp.FindResource("PlainSelectedListBoxItem");
                    //Create Conainer Style from the xaml resource for this Style
                    string PlainStyleString = System.Windows.Markup.XamlWriter.Save(thisPlainSelectedListBoxItemStyle);
                    StringReader PlainStyleStringReader = new StringReader(PlainStyleString);
                    XmlReader PlainStyleXMLReader = XmlReader.Create(PlainStyleStringReader);
                    thisContainerStyle = (Style)XamlReader.Load(PlainStyleXMLReader);
                }
                else
                {
                    // Create New Style for ContainerStyle
                    thisContainerStyle = new Style();
                }
                thisContainerStyle.TargetType = typeof(System.Windows.Controls.ListBoxItem);
                Setter thisStandardSetter = new Setter();
                thisStandardSetter.Property = ListBoxItem.ContentTemplateProperty;
                thisStandardSetter.Value = thisDataTemplate;
                ConditionalTemplateSelector thisQTPDataTemplateSelector = new ConditionalTemplateSelector();
                thisQTPDataTemplateSelector.StandardTemplate = thisDataTemplate;

                List<DataControlCondition> thisDataControlConditions = new List<DataControlCondition>();
                DataControlCondition thisDataControlCondition = null;
                if (thisControl.DataListConditions != null && thisControl.DataListConditions.Count > 0)
                {
                    foreach (string str in thisControl.DataListConditions)
                    {
                        string[] thisParams = str.Split(';');
                        if (thisParams.Length != 4)
                        {
                            MessageBox.Show("Error with Condition");
                            return;
                        }
                        thisDataControlCondition = new DataControlCondition();
                        thisDataControlCondition.SourceColumn = thisParams[0];
                        thisDataControlCondition.Opperand = thisParams[1];
                        thisDataControlCondition.TargetValue = thisParams[2];
                        // GetTemplate
                        QTPTemplate thisTemplate = QTPTemplateFromFileName(thisParams[3]);
                        DataTemplate thisConditionalDataTemplate = null;
                        FrameworkElementFactory thisCanvasFEF = new FrameworkElementFactory(typeof(Canvas));
                        thisCanvasFEF.Name = "DataTemplateCanvas";
                        if (thisTemplate != null)
                        {
                            thisConditionalDataTemplate = new DataTemplate();
                            thisConditionalDataTemplate.VisualTree = thisCanvasFEF;
                            thisCanvasFEF.SetValue(FrameworkElement.WidthProperty, (double)thisTemplate.Columns * 100);
                            thisCanvasFEF.SetValue(FrameworkElement.HeightProperty, (double)thisTemplate.Rows * 100);

                            Binding thisConditionalBGBinding = new Binding();
                            thisConditionalBGBinding.Source = thisTemplate;
                            thisConditionalBGBinding.Converter = new QTPColorConverter(GetMediaFolder());
                            thisConditionalBGBinding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                            thisConditionalBGBinding.Path = new PropertyPath("Background");
                            thisCanvasFEF.SetBinding(Canvas.BackgroundProperty, thisConditionalBGBinding);

                            foreach (QTPControl thisControlChild in thisTemplate.QTPControls)
                            {
                                AddFEFFromControl(thisCanvasFEF, thisControlChild);
                            }
                        }
                        thisDataControlCondition.ConditionalTemplate = thisConditionalDataTemplate;
                        thisDataControlConditions.Add(thisDataControlCondition);
                    }

                }
                thisQTPDataTemplateSelector.DataControlConditions = thisDataControlConditions;
                thisStandardSetter.Property = ListBoxItem.ContentTemplateSelectorProperty;
                thisStandardSetter.Value = thisQTPDataTemplateSelector;
                thisContainerStyle.Setters.Add(thisStandardSetter);

                if (thisDataTemplateSelected != null)
                {
                    Trigger thisContainerTrigger = new Trigger();
                    thisContainerTrigger.Property = ListBoxItem.IsSelectedProperty;
                    thisContainerTrigger.Value = true;
                    Setter thisContainerSetter = new Setter();
                    thisContainerSetter.Property = ListBoxItem.ContentTemplateProperty;
                    thisContainerSetter.Value = thisDataTemplateSelected;
                    thisContainerTrigger.Setters.Add(thisContainerSetter);
                    thisContainerStyle.Triggers.Add(thisContainerTrigger);
                }
                thisCC.ItemContainerStyle = thisContainerStyle;

                if (thisControl.DataSourceFileName != null && thisControl.DataSourceFileName != "")
                {
                    // Make Data List Control Selectable by storing data seurce name
                    thisCC.Tag = QTPWindowTag + ";" + thisControl.Id + ";" + thisControl.Name;
                    // To reference information on Grid Control from Collection/View Changed
                    SetDataListDataSource(thisCC, thisControl.DataSourceFileName, thisControl);
                }
                // Unlike DATALIST, the string ';=;', whose column and value are empty, is skipped
                // outright. An invalid filter expression is caught and reported through
                // ShowMessage instead of propagating.
                if (thisControl.DefaultRowFilter != null && thisControl.DefaultRowFilter != "" && thisControl.DefaultRowFilter != ";=;")
                {
                    // ItemsSource is read after SetDataListDataSource has run; if it is not a
                    // DataView, no filter is applied.
                    DataView thisDataView = thisCC.ItemsSource as DataView; //ItemsSource Set in Above Function
                    string[] thisParams = thisControl.DefaultRowFilter.Split(';');
                    if (thisParams.Length >= 2 && thisParams[0] != "" && thisParams[1] != "")
                    {
                        try
                        {
                            if (thisDataView != null)
                            {
                                thisDataView.RowFilter = thisParams[0] + " " + thisParams[1] + " '" + thisParams[2].Replace("'", "''") + "'";
                            }
                        }
                        catch (Exception ex)
                        {
                            ShowMessage("Error setting row filter : " + Environment.NewLine + ex.Message);
                        }
                      
                    }
                }

            }

            //Common Properties for all

            thisFrameworkElement.Tag = QTPWindowTag + ";" + thisControl.Id + ";" + thisControl.Name; // So can be addressed in Template Editor Window
            // The outer element's hit testing comes from isQTPHitTest, replacing any value a
            // branch set on that same element; inner visuals keep their own settings.
            thisFrameworkElement.IsHitTestVisible = thisControl.isQTPHitTest;
            // Z order, opacity, Canvas position and size are all bound, so moving or resizing the
            // control object moves the element. Canvas.Top and Canvas.Left take effect only
            // because TargetCanvas is a Canvas.
            thisFrameworkElement.SetBinding(Panel.ZIndexProperty, CreateBinding(thisControl, "ZIndex"));
            thisFrameworkElement.SetBinding(UIElement.OpacityProperty, CreateBinding(thisControl, "Opacity"));
            thisFrameworkElement.SetBinding(Canvas.TopProperty, CreateBinding(thisControl, "Top"));
            thisFrameworkElement.SetBinding(Canvas.LeftProperty, CreateBinding(thisControl, "Left"));
            // OriginalTop and OriginalLeft, and OriginalWidth and OriginalHeight below, record the
            // values at build time; later binding updates do not change them.
            thisControl.OriginalTop = thisControl.Top;
            thisControl.OriginalLeft = thisControl.Left;
            thisFrameworkElement.SetBinding(FrameworkElement.WidthProperty, CreateBinding(thisControl, "Width"));
            thisFrameworkElement.SetBinding(FrameworkElement.HeightProperty, CreateBinding(thisControl, "Height"));
            thisControl.OriginalWidth = thisControl.Width;
            thisControl.OriginalHeight = thisControl.Height;

            // DropShadowConverter turns the control's DropShadow setting into this element's
            // Effect.
            Binding DropshadowBinding = CreateBinding(thisControl, "DropShadow", new DropShadowConverter());
            thisFrameworkElement.SetBinding(UIElement.EffectProperty, DropshadowBinding);

            //Scaler-Clonable Transform
            ScaleTransform thisST = new ScaleTransform(1, 1);
            // The scale starts at identity (1, 1). As a RenderTransform it changes only how the
            // element is drawn, not its layout or Canvas position, and the branches' rotations use
            // LayoutTransform on inner elements, so the two do not compete.
            thisFrameworkElement.RenderTransform = thisST;

            // A drag handle listens for the left-button press in the preview (tunnelling) phase,
            // so it sees the press before any inner element does.
            if (thisControl.isDragHandle)
            {
                thisFrameworkElement.PreviewMouseLeftButtonDown += thisFE_PreviewMouseLeftButtonDown;
            }

            // Only macros whose Event is exactly 'Click', compared case-sensitively, wire the
            // press and touch handlers in this loop.
            if (thisControl.QTPMacroDefs != null && thisControl.QTPMacroDefs.Count > 0)
            {
                foreach (QTPMacroDef thisMacro in thisControl.QTPMacroDefs)
                {
                    // Each handler is removed before it is added, so a drag handle or several Click
                    // macros still leave one subscription and one run for each press.
                    if (thisMacro.Event == "Click")
                    {
                        thisFrameworkElement.PreviewMouseLeftButtonDown -= thisFE_PreviewMouseLeftButtonDown;
                        thisFrameworkElement.PreviewMouseLeftButtonDown += thisFE_PreviewMouseLeftButtonDown; // Wpf simulates Mouse, need both here
                        thisFrameworkElement.PreviewTouchDown -= thisFE_TouchDown;
                        thisFrameworkElement.PreviewTouchDown += thisFE_TouchDown;
                    }
                }
            }

            // The flag is only ever set to true here. Nested controls pass the same
            // TargetTemplate, so a single caps-lock control inside a group or template viewer
            // marks the whole target template.
            if (thisControl.isCapsLock) { TargetTemplate.HasCapsLockKeys = true; }

            // Adding the element to the canvas is the final step, so it is fully configured before
            // it joins the visual tree; every early return above skips this step.
            TargetCanvas.Children.Add(thisFrameworkElement);
        }
    }
}
