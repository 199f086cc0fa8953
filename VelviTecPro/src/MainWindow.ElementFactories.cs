/*
 * Turns control descriptions into WPF element factory trees and hooks up the scroll behaviour of
 * list boxes once they load. AddFEFFromControl picks a branch by the control's Type. Each branch
 * builds a small factory subtree and binds its visual properties to the control's properties
 * through CreateBinding. Shared position, size, opacity and effect bindings are then added, and
 * the result is appended to the parent factory. Group and template viewer controls call the method
 * again for each child, so nesting follows the control tree, and every date/time control is
 * collected in DateTimeControls. thisListBox_Loaded reads a semicolon-separated Tag from the
 * loaded list box, sets scroll orientation from the named controls and can jump to the end of the
 * content.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Runtime;
using System.Management;


namespace VelviTecPro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : QTPWindow
    {
        /// <summary>
        /// Adds the factory for one control, and for a group or template viewer its whole subtree,
        /// to TargetCanvas. Type is upper-cased before each comparison, so matching ignores case,
        /// and each type check is a separate if against the same value. A TOOLBOX, a data control
        /// type, a template viewer that fails to load, or an unknown type returns before anything
        /// is appended. Type must be non-null, because ToUpper is called on it directly.
        /// </summary>
        private void AddFEFFromControl(FrameworkElementFactory TargetCanvas,
                                RalteVia.QTPControl thisControl)
        {
            // Stays null unless a type branch below builds an element, and the check after the
            // branches reads null as "no element for this type".
            FrameworkElementFactory fe = null;
            // A toolbox produces no element and no message.
            if (thisControl.Type.ToUpper() == "TOOLBOX")
            { return; }

            // A plain border: its fill and edge colours go through the colour converter, which is
            // given the media folder, while thickness and corner radius are bound without a
            // converter.
            if (thisControl.Type.ToUpper() == "BORDER")
            {
                FrameworkElementFactory QTPBorder =
                                            new FrameworkElementFactory(typeof(Border));

                fe = QTPBorder;

                // Background
                Binding BackgroundBinding = CreateBinding(thisControl, "Background",
                                new RalteVia.QTPColorConverter(GetMediaFolder()));
                QTPBorder.SetBinding(Border.BackgroundProperty, BackgroundBinding);

                //BorderColor
                Binding BorderColorBinding = CreateBinding(thisControl, "BorderColor",
                                new RalteVia.QTPColorConverter(GetMediaFolder()));
                QTPBorder.SetBinding(Border.BorderBrushProperty, BorderColorBinding);

                //BorderThickness
                QTPBorder.SetBinding(Border.BorderThicknessProperty,
                                    CreateBinding(thisControl, "BorderThickness", null));

                //RoundedCorners
                QTPBorder.SetBinding(Border.CornerRadiusProperty,
                                    CreateBinding(thisControl, "CornerRadius", null));
            }

            // Text is laid out in one of two ways chosen by IsPlainText; both a border and a
            // viewbox are created, but only the one that branch picks becomes the root.
            if (thisControl.Type.ToUpper() == "TEXT")
            {
                FrameworkElementFactory QTPBorder =
                                            new FrameworkElementFactory(typeof(Border));
                FrameworkElementFactory QTPViewbox =
                                            new FrameworkElementFactory(typeof(Viewbox));

                FrameworkElementFactory QTPText =
                                            new FrameworkElementFactory(typeof(TextBlock));

                // Not plain text: the TextBlock gets a fixed width of 100 inside a Viewbox, so the
                // Viewbox scales the text block as a whole to the control's size, and vertical
                // alignment is bound on the Viewbox rather than on the text.
                if (!thisControl.IsPlainText)
                {
                    QTPViewbox.AppendChild(QTPText);

                    fe = QTPViewbox;
                    // Set the Text and default alignment

                    QTPText.SetValue(TextBlock.WidthProperty, 100.0);

                    // Text Align Vertical
                    Binding TextAlignVBinding = CreateBinding(thisControl, "TextvAlignment", null);
                    QTPViewbox.SetBinding(Viewbox.VerticalAlignmentProperty, TextAlignVBinding);
                }
                else
                {
                    // Plain text: the TextBlock sits in a Border at its natural size, and vertical
                    // alignment is set to Center and then bound on the TextBlock itself.
                    QTPBorder.AppendChild(QTPText);

                    // Set the Text and default alignment
                    QTPText.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);

                    fe = QTPBorder;

                    // Text Align Vertical
                    Binding TextAlignVBinding = CreateBinding(thisControl, "TextvAlignment", null);

                    QTPText.SetBinding(TextBlock.VerticalAlignmentProperty, TextAlignVBinding);
                }

                QTPText.SetValue(TextBlock.RenderTransformOriginProperty, new Point(.5, .5));
                // The angle binding is attached to the transform object itself, and the transform
                // is then stored on the factory as the LayoutTransform value, so layout sizes the
                // rotated bounds.
                RotateTransform r = new RotateTransform();

                BindingOperations.SetBinding(r, RotateTransform.AngleProperty,
                                    CreateBinding(thisControl,
                                                    "Angle", null));

                QTPText.SetValue(TextBlock.LayoutTransformProperty, r);


                // A non-empty DataSourceFileName selects the data-source path; otherwise the Text
                // property is bound through CreateBinding. The file name is passed through
                // ConvertProgramFolder both when opening the source and when it becomes a binding
                // source.
                if (thisControl.DataSourceFileName != null 
                        && thisControl.DataSourceFileName != "")
                {
                    // this control has a Datasource
                    RalteVia.DataSources.GenericDataSource 
                                                ds = OpenDataSource(ConvertProgramFolder(thisControl.DataSourceFileName));

                    // SCS and CALC sources are handled the same way: the binding source is the
                    // file's entry at index "1", and DataPath, after special characters are
                    // converted, selects the value inside it.
                    if (ds != null && ds.Type.ToUpper() == "SCS")
                    {
                        // Need to get the Data from the scs file

                        Binding Bind = new Binding();
                        // Set the source to the start of the datafile, index 1
                        SetBindingSource(Bind, ConvertProgramFolder(thisControl.DataSourceFileName), "1");

                        // The binding path is built only after the source has been set, and
                        // StringFormat is taken from the control unchanged.
                        Bind.Path = new PropertyPath(ConvertBindingPathSpecialCharacters(thisControl.DataPath));
                        Bind.StringFormat = thisControl.StringFormat;

                        QTPText.SetBinding(TextBlock.TextProperty, Bind);
                    }
                    else if (ds != null && ds.Type.ToUpper() == "CALC")
                    {
                        // Need to get the Data from the calc file
                        Binding Bind = new Binding();
                        // Set the source to the start of the datafile, index 1
                        SetBindingSource(Bind, ConvertProgramFolder(thisControl.DataSourceFileName), "1");

                        Bind.Path = new PropertyPath(ConvertBindingPathSpecialCharacters(thisControl.DataPath));
                        Bind.StringFormat = thisControl.StringFormat;

                        QTPText.SetBinding(TextBlock.TextProperty, Bind);
                    }
                    else if (thisControl.DataPath.ToUpper().Contains(".QTPDS") )
                    {
                        // This is a builder parameter - not a standard binding path

                        List<object> paramList = new List<object>();

                        // Add to the paramleter list the ProcessSourceControlBuilderParameters
                        paramList.Add(new RalteVia.DataSources.ProcessSourceControlBuilderParametersDelegate(ProcessSourceControlBuilderParameters));

                        // Add to the paramleter list the GetCalculationDatasourceDelegate
                        paramList.Add(new RalteVia.DataSources.ProcessGetCalculationDatasourceDelegate(GetCalculationDataSource));

                        // Add the Current Control to the param list
                        paramList.Add(thisControl);

                        // With RelativeSource.Self and no Path, the binding's value is the
                        // TextBlock element itself, so ListItemIndexConverter receives the element
                        // plus a three-item list in fixed order: the builder delegate, the
                        // calculation data-source delegate, and this control.
                        Binding Bind = new Binding();
                        
                        // Set the relative sorce to self
                        Bind.RelativeSource = System.Windows.Data.RelativeSource.Self;

                        // Set the update trigger to Property Changed

                        Bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                        // Set the Converter
                        Bind.Converter = new RalteVia.ListItemIndexConverter();

                        // Apply the Param List
                        Bind.ConverterParameter = paramList;

                        Bind.StringFormat = thisControl.StringFormat;

                        // A DataPath that contains ".QTPDS" in any letter case takes this
                        // converter route instead of a normal property path.
                        QTPText.SetBinding(TextBlock.TextProperty, Bind);
                    }
                    else
                    {
                        // Set up the binding object
                        Binding Bind = new Binding(ConvertBindingPathSpecialCharacters(thisControl.DataPath));
                        // Neither a known source type nor a ".QTPDS" path: the plain binding has
                        // no explicit source, so WPF resolves the converted DataPath against the
                        // element's DataContext.
                        Bind.StringFormat = thisControl.StringFormat;

                        QTPText.SetBinding(TextBlock.TextProperty, Bind);
                    }
                }
                else
                {
                    // bind Text to path or data path with empty Text as default

                    QTPText.SetBinding(TextBlock.TextProperty,
                                        CreateBinding(thisControl, "Text", null));
                }

                // Font Family
                Binding FontFamilyBinding = CreateBinding(thisControl, "QTPFontFamily",
                                new RalteVia.QTPFontFamilyConverter());

                // Font family, colour, size, weight, style, alignment and wrapping are each bound
                // separately, and those that need one go through a dedicated converter; they are
                // applied in both layout variants.
                QTPText.SetBinding(TextBlock.FontFamilyProperty, FontFamilyBinding);

                // Font Color
                Binding ColorBinding = CreateBinding(thisControl, "FontColor",
                                new RalteVia.QTPColorConverter(GetMediaFolder()));

                QTPText.SetBinding(TextBlock.ForegroundProperty, ColorBinding);

                // Font Size
                QTPText.SetBinding(TextBlock.FontSizeProperty,
                                    CreateBinding(thisControl, "FontSize", null));

                // Font Weight
                Binding FontWeightBinding = CreateBinding(thisControl, "FontWeight",
                                new RalteVia.QTPFontWeightConverter());
                QTPText.SetBinding(TextBlock.FontWeightProperty, FontWeightBinding);

                // Font Style
                Binding FontStyleBinding = CreateBinding(thisControl, "FontStyle",
                                new RalteVia.QTPFontStyleConverter());
                QTPText.SetBinding(TextBlock.FontStyleProperty, FontStyleBinding);

                // Text Align Horizontal
                Binding TextAlignBinding = CreateBinding(thisControl, "TextAlignment", null);

                // Horizontal alignment is bound on the TextBlock in both variants, while vertical
                // alignment was bound earlier on whichever element that variant chose.
                QTPText.SetBinding(TextBlock.TextAlignmentProperty, TextAlignBinding);

                // Text Wrap ?
                Binding TextWrapBinding = CreateBinding(thisControl, "TextWrapping",
                                new RalteVia.QTPTextWrapConverter());
                // Trimming is fixed to character ellipsis and is not bound, so text that overflows
                // without wrapping ends in "…".
                QTPText.SetBinding(TextBlock.TextWrappingProperty, TextWrapBinding);

                // Set the truncation
                QTPText.SetValue(TextBlock.TextTrimmingProperty,
                                    TextTrimming.CharacterEllipsis);
            }

            // Header text uses the TextPath shape inside a Viewbox inside a Border, so the text is
            // drawn as geometry that can have both a fill and an outline stroke.
            if (thisControl.Type.ToUpper() == "HEADERTEXT")
            {
                FrameworkElementFactory QTPBorder = new FrameworkElementFactory(typeof(Border));
                FrameworkElementFactory QTPViewbox = new FrameworkElementFactory(typeof(Viewbox));

                FrameworkElementFactory QTPTextPath =
                                            new FrameworkElementFactory(typeof(RalteVia.TextPath));

                // The transform-origin and layout-transform properties are inherited UIElement and
                // FrameworkElement properties, so the Shape and TextBlock owner names here still
                // address the TextPath.
                QTPTextPath.SetValue(Shape.RenderTransformOriginProperty, new Point(.5, .5));
                RotateTransform r = new RotateTransform();

                BindingOperations.SetBinding(r, RotateTransform.AngleProperty,
                                    CreateBinding(thisControl,
                                                    "Angle", null));

                // The rotation is applied as a layout transform, so the Viewbox scales the rotated
                // bounds.
                QTPTextPath.SetValue(TextBlock.LayoutTransformProperty, r);

                // Stop flicker on the transparent background
                QTPBorder.SetValue(Border.BackgroundProperty,
                                            new SolidColorBrush(Color.FromArgb(1, 128, 128, 128)));

                // The nesting order is Border, then Viewbox, then TextPath, and the Border is the
                // element placed on the canvas.
                QTPViewbox.AppendChild(QTPTextPath);
                QTPBorder.AppendChild(QTPViewbox);

                // The near-transparent fill set above has alpha 1 of 255: it looks invisible but
                // is still a real brush on the Border.
                fe = QTPBorder;
                // Text comes from DataPath when it is non-empty, either through the ".QTPDS"
                // converter route or as a plain path; otherwise it comes from the control's Text
                // through CreateBinding.
                if (thisControl.DataPath != null && thisControl.DataPath != "")
                {
                    // If the text path has QTPDS then it uses datasources - need to have a builder
                    if (thisControl.DataPath.ToUpper().Contains(".QTPDS"))
                    {
                        // This is a builder parameter - not a standard binding path

                        List<object> paramList = new List<object>();

                        // Add to the paramleter list the ProcessSourceControlBuilderParameters
                        paramList.Add(new RalteVia.DataSources.ProcessSourceControlBuilderParametersDelegate(ProcessSourceControlBuilderParameters));

                        // Add to the paramleter list the GetCalculationDatasourceDelegate
                        paramList.Add(new RalteVia.DataSources.ProcessGetCalculationDatasourceDelegate(GetCalculationDataSource));

                        // Add the Current Control to the param list
                        paramList.Add(thisControl);

                        // Same self-bound converter setup as for text controls: the converter gets
                        // the TextPath element and the list holding the two delegates and the
                        // control, in that order.
                        Binding Bind = new Binding();
                        // Set the relative sorce to self
                        Bind.RelativeSource = System.Windows.Data.RelativeSource.Self;

                        // Set the update trigger to Property Changed

                        Bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                        // Set the Converter
                        Bind.Converter = new RalteVia.ListItemIndexConverter();

                        // Apply the Param List
                        Bind.ConverterParameter = paramList;

                        Bind.StringFormat = thisControl.StringFormat;
                        QTPTextPath.SetBinding(RalteVia.TextPath.TextProperty, Bind);
                    }
                    else
                    {
                        // A plain DataPath binding with special characters converted, resolved
                        // against the element's DataContext.
                        Binding Bind = new Binding(ConvertBindingPathSpecialCharacters(thisControl.DataPath));
                        QTPTextPath.SetBinding(RalteVia.TextPath.TextProperty, Bind);
                        Bind.StringFormat = thisControl.StringFormat;
                    }
                }
                else
                {
                    QTPTextPath.SetBinding(RalteVia.TextPath.TextProperty,
                                CreateBinding(thisControl, "Text", null));
                }

                // Font Family
                Binding FontFamilyBinding = CreateBinding(thisControl, "QTPFontFamily",
                                                new RalteVia.QTPFontFamilyConverter());
                // FontColor becomes the glyph fill, and FontStrokeColor and FontStrokeThickness
                // draw the outline around each glyph.
                QTPTextPath.SetBinding(RalteVia.TextPath.FontFamilyProperty, FontFamilyBinding);

                // Font Color
                Binding ColorBinding = CreateBinding(thisControl, "FontColor",
                                new RalteVia.QTPColorConverter(GetMediaFolder()));
                QTPTextPath.SetBinding(RalteVia.TextPath.FillProperty, ColorBinding);


                // Stroke Color
                Binding StrokeColorBinding = CreateBinding(thisControl, "FontStrokeColor",
                                new RalteVia.QTPColorConverter(GetMediaFolder()));
                QTPTextPath.SetBinding(RalteVia.TextPath.StrokeProperty, StrokeColorBinding);

                // Stroke Thickness
                QTPTextPath.SetBinding(RalteVia.TextPath.StrokeThicknessProperty,
                                    CreateBinding(thisControl, "FontStrokeThickness", null));

                // Font Weight
                Binding FontWeightBinding = CreateBinding(thisControl, "FontWeight",
                                new RalteVia.QTPFontWeightConverter());
                QTPTextPath.SetBinding(RalteVia.TextPath.FontWeightProperty, FontWeightBinding);

                // Font Style
                Binding FontStyleBinding = CreateBinding(thisControl, "FontStyle",
                                new RalteVia.QTPFontStyleConverter());
                QTPTextPath.SetBinding(RalteVia.TextPath.FontStyleProperty, FontStyleBinding);

                // TextBlock.VerticalAlignmentProperty is the shared FrameworkElement property, so
                // this centres the TextPath vertically within the Viewbox.
                QTPTextPath.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            }


            // A group is a Canvas holding an element for each child, built by calling this method
            // again with the Canvas as the target.
            if (thisControl.Type.ToUpper() == "GROUP")
            {
                // The group canvas also gets the alpha-1 grey background, so the whole group area
                // carries a brush and not only the children's shapes.
                FrameworkElementFactory QTPCanvas =
                                            new FrameworkElementFactory(typeof(Canvas));

                // Stop flicker on the transparent background
                QTPCanvas.SetValue(Panel.BackgroundProperty,
                                            new SolidColorBrush(Color.FromArgb(1, 128, 128, 128)));

                // Add all proxy controls of children to the canvas

                foreach (RalteVia.QTPControl QC in thisControl.QTChildren)
                {
                    // Ensure that child objects are not hittestvisible - 
                    // the parent group will handle mouse actions
                    QC.isHitTest = false;

                    // Create a representation of this control
                    AddFEFFromControl(QTPCanvas, QC);
                }

                // Force the group to adopt the width and height of the control
                try
                {
                    // Sizes the canvas to the control; any exception here is swallowed. The common
                    // Width and Height bindings applied later also target this element.
                    QTPCanvas.SetValue(Canvas.WidthProperty, thisControl.Width);
                    QTPCanvas.SetValue(Canvas.HeightProperty, thisControl.Height);
                }
                catch (Exception)
                {
                }

                // Children are added before fe is set; an unknown child type only shows a message,
                // and the group is still created.
                fe = QTPCanvas;
            }

            // An image is an Image inside a Border, with the alpha-1 background, a bound rotation,
            // a bound stretch mode and fixed centring.
            if (thisControl.Type.ToUpper() == "IMAGE")
            {
                FrameworkElementFactory QTPBorder =
                                            new FrameworkElementFactory(typeof(Border));

                FrameworkElementFactory QTPImage =
                                            new FrameworkElementFactory(typeof(Image));

                fe = QTPBorder;

                QTPBorder.AppendChild(QTPImage);

                // Stop flicker on the transparent background
                QTPBorder.SetValue(Border.BackgroundProperty,
                                            new SolidColorBrush(Color.FromArgb(1, 128, 128, 128)));

                // The image is rotated with a layout transform, so the rotated bounds are what get
                // centred and stretched inside the Border.
                QTPImage.SetValue(Image.RenderTransformOriginProperty, new Point(.5, .5));
                RotateTransform r = new RotateTransform();

                BindingOperations.SetBinding(r, RotateTransform.AngleProperty,
                                    CreateBinding(thisControl,
                                                    "Angle", null));

                QTPImage.SetValue(Image.LayoutTransformProperty, r);

                Binding bind = null;

                // With no DataPath, the source comes from the control's ImageSource through
                // QTPImageSourceConverter, which is given the control and the media folder.
                if (thisControl.DataPath == null || thisControl.DataPath == "")
                {
                    // SOURCE

                    bind = CreateBinding(thisControl, "ImageSource",
                                    new RalteVia.QTPImageSourceConverter(thisControl, GetMediaFolder()));
                    bind.StringFormat = thisControl.StringFormat;
                    QTPImage.SetBinding(Image.SourceProperty, bind);
                }
                else
                {
                    // If the text path has QTPDS then it uses datasources - need to have a builder
                    if (thisControl.DataPath.ToUpper().Contains(".QTPDS"))
                    {
                        // This is a builder parameter - not a standard binding path

                        List<object> paramList = new List<object>();

                        // Add to the paramleter list the ProcessSourceControlBuilderParameters
                        paramList.Add(new RalteVia.DataSources.ProcessSourceControlBuilderParametersDelegate(ProcessSourceControlBuilderParameters));

                        // Add to the paramleter list the GetCalculationDatasourceDelegate
                        paramList.Add(new RalteVia.DataSources.ProcessGetCalculationDatasourceDelegate(GetCalculationDataSource));

                        // Add the Current Control to the param list
                        paramList.Add(thisControl);

                        // A ".QTPDS" image path uses the self-bound converter route, so
                        // ListItemIndexConverter gets the Image element and the delegate/control
                        // list.
                        Binding Bind = new Binding();
                        // Set the relative source to self
                        Bind.RelativeSource = System.Windows.Data.RelativeSource.Self;

                        // Set the update trigger to Property Changed
                        Bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                        // Set the Converter
                        Bind.Converter = new RalteVia.ListItemIndexConverter();

                        // Apply the Param List
                        Bind.ConverterParameter = paramList;

                        Bind.StringFormat = thisControl.StringFormat;
                        QTPImage.SetBinding(Image.SourceProperty, Bind);
                    }
                    else
                    {
                        // Set up the binding object
                        Binding Bind = new Binding(ConvertBindingPathSpecialCharacters(thisControl.DataPath));

                        // A plain DataPath value is still passed through the image source
                        // converter, with the same control and media folder as the no-path case.
                        Bind.Converter = new RalteVia.QTPImageSourceConverter(thisControl, GetMediaFolder());
                        Bind.StringFormat = thisControl.StringFormat;
                        QTPImage.SetBinding(Image.SourceProperty, Bind);
                    }
                }

                // STRETCH
                Binding stretchBind = CreateBinding(thisControl, "ImageStretch",
                                new RalteVia.QTPImageStretchConverter());
                // Stretch is bound through its own converter, and the centring set next decides
                // where the image sits when it does not fill the Border.
                QTPImage.SetBinding(Image.StretchProperty, stretchBind);

                // Okay images centered horizontally and vertically
                QTPImage.SetValue(Image.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                QTPImage.SetValue(Image.VerticalAlignmentProperty, VerticalAlignment.Center);
            }

            // A date/time display uses Border, Viewbox and TextPath, with the text formatted from
            // the control's DateTimeFormat.
            if (thisControl.Type.ToUpper() == "DATETIME")
            {
                FrameworkElementFactory QTPBorder =
                                            new FrameworkElementFactory(typeof(Border));

                fe = QTPBorder;

                FrameworkElementFactory QTPViewbox =
                                            new FrameworkElementFactory(typeof(Viewbox));

                FrameworkElementFactory QTPTextpath =
                                            new FrameworkElementFactory(typeof(RalteVia.TextPath));

                // Stop flicker on the transparent background
                QTPBorder.SetValue(Border.BackgroundProperty,
                                            new SolidColorBrush(Color.FromArgb(1, 128, 128, 128)));

                QTPTextpath.SetValue(Shape.RenderTransformOriginProperty, new Point(.5, .5));
                RotateTransform r = new RotateTransform();

                BindingOperations.SetBinding(r, RotateTransform.AngleProperty,
                                    CreateBinding(thisControl,
                                                    "Angle", null));

                QTPTextpath.SetValue(TextBlock.LayoutTransformProperty, r);

                // Both inner elements are excluded from hit testing, so mouse input lands on the
                // Border and its near-transparent background.
                QTPTextpath.SetValue(Shape.IsHitTestVisibleProperty, false);

                QTPViewbox.SetValue(UIElement.IsHitTestVisibleProperty, false);

                QTPViewbox.AppendChild(QTPTextpath);
                QTPBorder.AppendChild(QTPViewbox);

                // Use a datetimeformatconverter to set text
                Binding Bind = CreateBinding(thisControl, "DateTimeFormat",
                                                    new RalteVia.DateTimeFormatConverter());
                // The converter parameter joins the offset and the offset type with a semicolon;
                // for example, an offset of 5 with offset type "X" gives "5;X".
                Bind.ConverterParameter = thisControl.DateTimeOffset.ToString() + ";" + thisControl.DateTimeOffsetType;
                // Only the format string is bound; the offset and offset type are fixed into the
                // parameter when the element is built.
                QTPTextpath.SetBinding(RalteVia.TextPath.TextProperty, Bind);

                // Font Family
                Binding FontFamilyBinding = CreateBinding(thisControl, "QTPFontFamily",
                                                    new RalteVia.QTPFontFamilyConverter());
                QTPTextpath.SetBinding(RalteVia.TextPath.FontFamilyProperty, FontFamilyBinding);

                // Font Color
                Binding ColorBinding = CreateBinding(thisControl, "FontColor",
                                new RalteVia.QTPColorConverter(GetMediaFolder()));
                QTPTextpath.SetBinding(RalteVia.TextPath.FillProperty, ColorBinding);

                // Stroke Color
                Binding StrokeColorBinding = CreateBinding(thisControl, "FontStrokeColor",
                                new RalteVia.QTPColorConverter(GetMediaFolder()));
                QTPTextpath.SetBinding(RalteVia.TextPath.StrokeProperty, StrokeColorBinding);

                // Stroke Thickness
                QTPTextpath.SetBinding(RalteVia.TextPath.StrokeThicknessProperty,
                                                    CreateBinding(thisControl, "FontStrokeThickness", null));

                // Font Weight
                Binding FontWeightBinding = CreateBinding(thisControl, "FontWeight",
                                                    new RalteVia.QTPFontWeightConverter());
                QTPTextpath.SetBinding(RalteVia.TextPath.FontWeightProperty, FontWeightBinding);

                // Font Style
                Binding FontStyleBinding = CreateBinding(thisControl, "FontStyle",
                                                    new RalteVia.QTPFontStyleConverter());
                QTPTextpath.SetBinding(RalteVia.TextPath.FontStyleProperty, FontStyleBinding);

                QTPTextpath.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);

                // The list is created on first use, and every date/time control built is appended
                // with no check for one already present.
                if (DateTimeControls == null)
                {
                    DateTimeControls = new List<RalteVia.QTPControl>();
                }

                DateTimeControls.Add(thisControl);
            }

            // A template viewer loads another template and lays out that template's controls,
            // scaled, on a canvas of this control's size.
            if (thisControl.Type.ToUpper() == "TEMPLATEVIEWER")
            {
                FrameworkElementFactory QTPCanvas =
                                            new FrameworkElementFactory(typeof(Canvas));

                // Create a new pagebuilder to get the Page from the resolved file bame
                RalteVia.QTPTemplate thisPG = null;


                // A missing source or a template that fails to load shows a message and returns,
                // so nothing is added for this control.
                if (thisControl.TemplateViewerSource != null &&
                        thisControl.TemplateViewerSource != "")
                {
                    // Get the template
                    thisPG = QTPTemplateFromFileName
                            (ConvertTemplateFolder(thisControl.TemplateViewerSource));
                }
                else
                {
                    ShowMessage("No Template Viewer Source");
                    return;
                }

                if (thisPG == null)
                {
                    ShowMessage("Error opening Template Viewer Source");
                    return;
                }

                // The control's children are replaced by the loaded template's controls before
                // they are scaled and built.
                thisControl.QTChildren = thisPG.QTPControls;

                // Force the group to adopt the width and height of the control
                QTPCanvas.SetValue(Canvas.WidthProperty, thisControl.Width);
                QTPCanvas.SetValue(Canvas.HeightProperty, thisControl.Height);

                // calculate the ratio of width/height and apply it to 
                // the template children top and left and width and height
                double Xratio = thisControl.Width / (thisPG.Columns * 100);
                // Each template column or row counts as 100 units; for example, a width of 400
                // over 8 columns gives Xratio = 400 / 800 = 0.5, halving horizontal positions and
                // sizes.
                double Yratio = thisControl.Height / (thisPG.Rows * 100);

                if (thisControl.QTChildren != null
                        && thisControl.QTChildren.Count > 0)
                {
                    // Add all proxy controls of children to the canvas
                    foreach (RalteVia.QTPControl QC in thisControl.QTChildren)
                    {
                        // Each child records this control's position as ParentTop and ParentLeft
                        // before PrepareSubChild scales it with the ratios at depth "1".
                        QC.ParentTop = thisControl.Top;
                        QC.ParentLeft = thisControl.Left;

                        // Make Relative depth 1. The parent control
                        // is already at 0;
                        PrepareSubChild(QC, thisControl, Xratio, Yratio, "1");

                        // Template children stay hit-testable, unlike group children, and each one
                        // is built by calling this method again on the canvas.
                        QC.isHitTest = true;

                        AddFEFFromControl(QTPCanvas, QC);
                    }
                }

                // Background

                Binding ColorBinding = CreateBinding(thisControl, "Background",
                                new RalteVia.QTPColorConverter(GetMediaFolder()));

                // The background binding is attached after the children are added; WPF still draws
                // a panel's background behind its children.
                fe = QTPCanvas;

                fe.SetBinding(Panel.BackgroundProperty, ColorBinding);
            }

            // A data grid, list or view here only shows a message and returns, so data controls
            // cannot be placed inside other data controls.
            if (thisControl.Type.ToUpper() == "DATAGRID")
            {
                ShowMessage("Sorry, you can't use a Data control (Data Grid)" +
                                                " inside another Data control");
                return;
            }

            if (thisControl.Type.ToUpper() == "DATALIST")
            {
                ShowMessage("Sorry, you can't use a Data control (Data List)" +
                                                " inside another Data control");
                return;
            }

            if (thisControl.Type.ToUpper() == "DATAVIEW")
            {
                ShowMessage("Sorry, you can't use a Data control (Data View)" +
                                                " inside another Data control");
                return;
            }

            // No element was built. The "CUSTOMCONTROL" type is skipped without a message, and any
            // other unmatched type reports its Type name.
            if (fe == null)
            {
                if (thisControl.Type.ToUpper() != "CUSTOMCONTROL")
                {
                    ShowMessage("Error Creating Control Type : " + thisControl.Type);
                }

                // Nothing is appended in this case, so TargetCanvas is left unchanged.
                return;
            }

            // Do Binding

            // Enabled/Disabled
            fe.SetBinding(Border.IsEnabledProperty,
                                    CreateBinding(thisControl, "isEnabled", null));

            // ZIndex
            fe.SetBinding(Panel.ZIndexProperty,
                                    CreateBinding(thisControl, "ZIndex", null));

            // Opacity
            fe.SetBinding(Panel.OpacityProperty,
                                    CreateBinding(thisControl, "Opacity", null));

            // Top
            fe.SetBinding(Canvas.TopProperty,
                                    CreateBinding(thisControl, "Top", null));
            // The common bindings go on whatever root element the branch built. IsEnabled and
            // Opacity are UIElement properties, so the Border and Panel owner names make no
            // difference. Each Original value records the control's value at build time, right
            // after that property is bound.
            thisControl.OriginalTop = thisControl.Top;

            // Left
            fe.SetBinding(Canvas.LeftProperty,
                                    CreateBinding(thisControl, "Left", null));
            thisControl.OriginalLeft = thisControl.Left;

            // Width
            fe.SetBinding(FrameworkElement.WidthProperty,
                                    CreateBinding(thisControl, "Width", null));
            thisControl.OriginalWidth = thisControl.Width;

            // Height
            fe.SetBinding(FrameworkElement.HeightProperty,
                                    CreateBinding(thisControl, "Height", null));
            thisControl.OriginalHeight = thisControl.Height;

            // DropShadow
            Binding DropShadowBinding = CreateBinding(thisControl, "DropShadow",
                                new RalteVia.DropShadowConverter());
            // DropShadowConverter turns the DropShadow setting into the element's Effect. The
            // element is appended to the target only after all bindings are set.
            fe.SetBinding(Panel.EffectProperty, DropShadowBinding);

            // Add the Element to the target canvas

            TargetCanvas.AppendChild(fe);
        }

        /// <summary>
        /// Runs when a list box finishes loading, the point at which its template's AniScrollViewer
        /// exists in the visual tree.
        /// </summary>
        private void thisListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The Tag holds semicolon-separated fields: field 0 names the window and field 2, when
            // present, names the controls that set scrolling. For example, "W;S;A" looks up window
            // "W" and controls named "A".
            ListBox lb = sender as ListBox;

            // A list box whose template has no AniScrollViewer is left as it is.
            AniScrollViewer sv = FindVisualChild<AniScrollViewer>(lb);
            if (sv == null)
            {
                // it doesn't scroll if there is nothing to scroll into
                return;
            }

            // From the Tag, get the window
            // this is done as we cannot search the listbox for the window
            // as the listbox isn't loaded at the time of drawing it

            QTPWindow thisQTPW = FindQTPWindowByTag(lb.Tag.ToString().Split(';')[0]);

            // If there is a 3rd parameter it is an Autoscroll control name
            if (lb.Tag.ToString().Split(';').Length >= 3)
            {
                // A Tag with fewer than three fields skips all scroll setup, keeping the scroll
                // viewer's defaults.
                List<RalteVia.QTPControl> thisTSC =
                                    FindQTPControlsByName(lb.Tag.ToString().Split(';')[2]);

                if (thisTSC != null)
                {
                    // The settings are applied to this list box's viewer once per matching
                    // control, so when several share the name, the last one's orientation remains.
                    foreach (RalteVia.QTPControl QC in thisTSC)
                    {
                        if (QC == null)
                        {
                            ShowMessage("Cannot find Source Control : " + lb.Tag.ToString().Split(';')[1]);
                            continue;
                        }

                        // Scrollbars
                        if (QC.Orientation == null)
                        {
                            // A control with no Orientation gets vertical-only scrolling, and the
                            // handler returns at once, skipping autoscroll and any remaining
                            // controls.
                            sv.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                            sv.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                            sv.PanningMode = PanningMode.VerticalOnly;
                            return;
                        }

                        // Orientation is compared case-insensitively. Hidden keeps scrolling in
                        // that direction with no visible bar, Disabled turns scrolling off in the
                        // other direction, and PanningMode limits touch panning to match.
                        if (QC.Orientation.ToUpper() == "HORIZONTAL")
                        {
                            sv.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                            sv.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                            sv.PanningMode = PanningMode.HorizontalOnly;
                        }
                        else
                        {
                            sv.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                            sv.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                            sv.PanningMode = PanningMode.VerticalOnly;
                        }

                        // Autoscroll
                        if (QC.AutoScroll)
                        {
                            if (thisQTPW == null)
                                ShowMessage("Cannot find Window");

                            if (QC == null)
                                ShowMessage("Cannot find Source Control");

                            // Each element found by the control's name is cast to ListBox, and
                            // that cast throws if the element is some other type.
                            List<FrameworkElement> thisLB = FindElementByName(QC.Name);

                            foreach (FrameworkElement FE in thisLB)
                            {
                                AniScrollViewer thisSV = FindVisualChild<AniScrollViewer>((ListBox)FE);

                                // An element without a scroll viewer stops the whole handler, so
                                // elements after it in the list are not scrolled.
                                if (thisSV == null)
                                {
                                    return;
                                }

                                // Scrolls to the far end: the largest offset is extent minus
                                // viewport. For example, an extent height of 1200 with a 300
                                // viewport gives 900.
                                ScrollToPosition((thisSV.ExtentWidth - thisSV.ViewportWidth),
                                                    (thisSV.ExtentHeight - thisSV.ViewportHeight),
                                                    (ListBox)FE,
                                                    QC);
                            }
                        }
                    }
                }
            }
        }
    }
}
