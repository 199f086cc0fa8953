/*
 * Holds every editable setting for one on-screen element as a plain property bag that other code
 * reads and writes: position and size, colours and fonts, text, image, video and web sources, date
 * and time formatting, data grid styling and scrolling behaviour. Most setters store the value and
 * then raise PropertyChanged with the property's name, so a bound view or editor can refresh; a
 * handful store the value without any event. Many appearance setters are gated by a matching
 * CanMod flag, and when that flag is false the assignment is dropped with no error and no event.
 * Because of that, code that fills an instance from saved data must assign each value before it
 * lowers the flag that guards it. The child lists let controls nest inside one another, and all of
 * them start out null.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;

namespace RalteVia
{
    /// <summary>
    /// Only holds values and draws nothing itself. Implementing INotifyPropertyChanged lets a WPF
    /// binding or any other listener watch edits as they happen.
    /// </summary>
    public class QTPControl : INotifyPropertyChanged, System.IDisposable
    {
        #region IDisposable Members
        /// <summary>
        /// Sets the disposed flag and nothing else. The disposing argument does not change what
        /// happens, and PropertyChanged subscribers, child lists and the stored gradients are all
        /// left as they are.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            this.isDisposed = true;
        }
        public QTPControl()
        {
            Dispose(false);
        }
        bool isDisposed;
        /// <summary>
        /// Public entry point. It marks the instance as disposed through the protected overload,
        /// then asks the garbage collector not to run finalization for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public interface IDisposable
        {
            void Dispose();
        }
        #endregion 
        /// <summary>
        /// Defaults to true. The setter stores the value without raising PropertyChanged, so a view
        /// bound to isHitTest is not told when it changes.
        /// </summary>
        bool _isHitTest = true;
        /// <summary>
        /// DefaultValueAttribute is only metadata for designers and serializers and never sets
        /// anything. The real starting value comes from the field initializer above, so the two
        /// have to be kept equal by hand, here and on every property below.
        /// </summary>
        [DefaultValue(true)]
        public bool isHitTest
        {
            get { return _isHitTest; }
            set
            {
                _isHitTest = value;
            }
        }

        /// <summary>
        /// Unlike isHitTest, this flag does announce its changes. The event name is spelled with
        /// the same lower-case first letter as the property, which a binding needs in order to
        /// match it.
        /// </summary>
        bool _isQTPHitTest = true;
        [DefaultValue(true)]
        public bool isQTPHitTest
        {
            get { return _isQTPHitTest; }
            set
            {
                _isQTPHitTest = value;
                OnPropertyChanged("isQTPHitTest");
            }
        }

        /// <summary>
        /// Defaults to false and changes silently, the same way isHitTest does.
        /// </summary>
        bool _isDragHandle = false;
        [DefaultValue(false)]
        public bool isDragHandle
        {
            get { return _isDragHandle; }
            set
            {
                _isDragHandle = value;
            }
        }
        /// <summary>
        /// Defaults to true. Every assignment raises "isEnabled", even when the new value equals
        /// the current one.
        /// </summary>
        bool _isEnabled = true;
        /// <summary>
        /// 是否被允许的控件啊
        /// </summary>
        [DefaultValue(true)]
        public bool isEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("isEnabled");
            }
        }

		/// <summary>
		/// Defaults to false. It notifies on each set and blocks none of the other setters; the
		/// CanMod flags are the only gates in this class.
		/// </summary>
		bool _isFrozen = false;
		[DefaultValue(false)]
		public bool isFrozen
		{
			get { return _isFrozen; }
			set
			{
				_isFrozen = value;
				OnPropertyChanged("isFrozen");
			}
		}

        bool _isPlainText = false;
        [DefaultValue(false)]
        public bool IsPlainText
        {
            get { return _isPlainText; }
            set
            {
                _isPlainText = value;
                OnPropertyChanged("IsPlainText");
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null. The setter does accept null, so readers
        /// cannot assume a non-null value after the first assignment.
        /// </summary>
        string _dataSourceFileName = "";
        [DefaultValue("")]
        public string DataSourceFileName
        {
            get { return _dataSourceFileName; }
            set
            {
                _dataSourceFileName = value;
                OnPropertyChanged("DataSourceFileName");
            }
        }

        /// <summary>
        /// Same pattern as DataSourceFileName: empty by default, no check on the path text, and one
        /// notification per set.
        /// </summary>
        string _itemsTemplateFileName = "";
        [DefaultValue("")]
        public string ItemsTemplateFileName
        {
            get { return _itemsTemplateFileName; }
            set
            {
                _itemsTemplateFileName = value;
                OnPropertyChanged("ItemsTemplateFileName");
            }
        }
        /// <summary>
        /// The field name uses a lower-case i, but the event carries the property's spelling,
        /// "SelectedItemsTemplateFileName".
        /// </summary>
        string _selecteditemsTemplateFileName = "";
        [DefaultValue("")]
        public string SelectedItemsTemplateFileName
        {
            get { return _selecteditemsTemplateFileName; }
            set
            {
                _selecteditemsTemplateFileName = value;
                OnPropertyChanged("SelectedItemsTemplateFileName");
            }
        }

        /// <summary>
        /// Plain notifying flag, false by default. Nothing here links it to AutoSelectLastRow, so
        /// either one can be true without the other.
        /// </summary>
        bool _AutoScrollToLastRow = false;
        [DefaultValue(false)]
        public bool AutoScrollToLastRow
        {
            get { return _AutoScrollToLastRow; }
            set
            {
                _AutoScrollToLastRow = value;
                OnPropertyChanged("AutoScrollToLastRow");
            }
        }

        /// <summary>
        /// Independent of AutoScrollToLastRow. Setting one never changes the other.
        /// </summary>
        bool _AutoSelectLastRow = false;
        [DefaultValue(false)]
        public bool AutoSelectLastRow
        {
            get { return _AutoSelectLastRow; }
            set
            {
                _AutoSelectLastRow = value;
                OnPropertyChanged("AutoSelectLastRow");
            }
        }

        /// <summary>
        /// Notifying flag, off by default.
        /// </summary>
        bool _PlayClickSound = false;
        [DefaultValue(false)]
        public bool PlayClickSound
        {
            get { return _PlayClickSound; }
            set
            {
                _PlayClickSound = value;
                OnPropertyChanged("PlayClickSound");
            }
        }

        /// <summary>
        /// Starts null, and the setter keeps the very list object it is given, so the caller and
        /// this control share it. Assigning a list raises no event, and adding items to it raises
        /// none either, because List&lt;T&gt; has no change notification.
        /// </summary>
        List<string> _DataListConditions = null;
        [DefaultValue(null)]
        public List<string> DataListConditions
        {
            get { return _DataListConditions; }
            set
            {
                _DataListConditions = value;
            }
        }

        /// <summary>
        /// Empty by default. The path text is stored exactly as given, with no parsing or
        /// validation.
        /// </summary>
        string _dataPath = "";
        [DefaultValue("")]
        public string DataPath
        {
            get { return _dataPath; }
            set
            {
                _dataPath = value;
                OnPropertyChanged("DataPath");
            }
        }
        /// <summary>
        /// The active filter text, kept apart from DefaultRowFilter. Setting one never copies it
        /// into the other.
        /// </summary>
        string _rowFilter = "";
        [DefaultValue("")]
        public string RowFilter
        {
            get { return _rowFilter; }
            set
            {
                _rowFilter = value;
                OnPropertyChanged("RowFilter");
            }
        }
        /// <summary>
        /// The format text is stored as-is. An invalid pattern is not caught here; it would only
        /// show up in whatever code applies it.
        /// </summary>
        string _stringFormat = "";
        [DefaultValue("")]
        public string StringFormat
        {
            get { return _stringFormat; }
            set
            {
                _stringFormat = value;
                OnPropertyChanged("StringFormat");
            }
        }
        /// <summary>
        /// Held as free text rather than an enum. Any string, including an empty one, is accepted
        /// without a check.
        /// </summary>
        string _orientation = "";
        [DefaultValue("")]
        public string Orientation
        {
            get { return _orientation; }
            set
            {
                _orientation = value;
                OnPropertyChanged("Orientation");
            }}
        /// <summary>
        /// Stored separately from RowFilter and notifies under its own name.
        /// </summary>
        string _defaultRowFilter = "";
        [DefaultValue("")]
        public string DefaultRowFilter
        {
            get { return _defaultRowFilter; }
            set
            {
                _defaultRowFilter = value;
                OnPropertyChanged("DefaultRowFilter");
            }
        }

        /// <summary>
        /// None of these lists has an initializer, so each one is null until assigned, and
        /// replacing a list raises no event. Callers must check for null before they enumerate.
        /// </summary>
        public List<QTPControl> QTChildren { get; set; }
		public List<QTPControl> SubChildren { get; set; }
		public List<QTPMacroDef> QTPMacroDefs { get; set; }
        public List<QTPControl> QTPDataGridHeaders { get; set; }
        public List<QTPControl> QTPDataGridCells { get; set; }

        /// <summary>
        /// Free-text mode, empty by default, with no check against a fixed set of values.
        /// </summary>
        string _selectionMode = "";
        [DefaultValue("")]
        public string SelectionMode
        {
            get { return _selectionMode; }
            set
            {
                _selectionMode = value;
                OnPropertyChanged("SelectionMode");
            }
        }
        /// <summary>
        /// Starts at 0, and any double is stored, including negative values or NaN.
        /// </summary>
        double _ItemWidth = 0;
        [DefaultValue(0)]
        public Double ItemWidth
        {
            get { return _ItemWidth; }
            set
            {
                _ItemWidth = value;
                OnPropertyChanged("ItemWidth");
            }
        }
        /// <summary>
        /// Same behaviour as ItemWidth: 0 by default, no range check, and a notification on each
        /// set.
        /// </summary>
        double _ItemHeight = 0;
        [DefaultValue(0)]
        public Double ItemHeight
        {
            get { return _ItemHeight; }
            set
            {
                _ItemHeight = value;
                OnPropertyChanged("ItemHeight");
            }
        }
        /// <summary>
        /// Notifying flag, false by default. It does not itself enable or disable the other scroll
        /// settings below.
        /// </summary>
        bool _autoScroll = false;
        [DefaultValue(false)]
        public bool AutoScroll
        {
            get { return _autoScroll; }
            set
            {
                _autoScroll = value;
                OnPropertyChanged("AutoScroll");
            }
        }
        /// <summary>
        /// Notifying flag, false by default.
        /// </summary>
        bool _autoReverse = false;
        [DefaultValue(false)]
        public bool AutoReverse
        {
            get { return _autoReverse; }
            set
            {
                _autoReverse = value;
                OnPropertyChanged("AutoReverse");
            }
        }
        /// <summary>
        /// Notifying flag, false by default.
        /// </summary>
        bool _repeatForever = false;
        [DefaultValue(false)]
        public bool RepeatForever
        {
            get { return _repeatForever; }
            set
            {
                _repeatForever = value;
                OnPropertyChanged("RepeatForever");
            }
        }

        /// <summary>
        /// Uses decimal rather than double. No range check is made, so 0 and negative values are
        /// stored as given.
        /// </summary>
        decimal _scrollDelay = 0;
        [DefaultValue(0)]
        public decimal ScrollDelay
        {
            get { return _scrollDelay; }
            set
            {
                _scrollDelay = value;
                OnPropertyChanged("ScrollDelay");
            }
        }
        /// <summary>
        /// A decimal count, 0 by default. Fractional values such as 2.5 are accepted as they are.
        /// </summary>
        decimal _scrollCount = 0;
        [DefaultValue(0)]
        public decimal ScrollCount
        {
            get { return _scrollCount; }
            set
            {
                _scrollCount = value;
                OnPropertyChanged("ScrollCount");
            }
        }

        /// <summary>
        /// Notifying flag, false by default.
        /// </summary>
        bool _scrollSpeedPerItem = false;
        [DefaultValue(false)]
        public bool ScrollSpeedPerItem
        {
            get { return _scrollSpeedPerItem; }
            set
            {
                _scrollSpeedPerItem = value;
                OnPropertyChanged("ScrollSpeedPerItem");
            }
        }

        /// <summary>
        /// Decimal, 0 by default, stored without any limit.
        /// </summary>
        decimal _scrollPauseDelay = 0;
        [DefaultValue(0)]
        public decimal ScrollPauseDelay
        {
            get { return _scrollPauseDelay; }
            set
            {
                _scrollPauseDelay = value;
                OnPropertyChanged("ScrollPauseDelay");
            }
        }

        /// <summary>
        /// Notifying flag, false by default.
        /// </summary>
        bool _pagedScrolling = false;
        [DefaultValue(false)]
        public bool PagedScrolling
        {
            get { return _pagedScrolling; }
            set
            {
                _pagedScrolling = value;
                OnPropertyChanged("PagedScrolling");
            }
        }

        /// <summary>
        /// The vertical and horizontal reverse flags are stored separately, and setting one leaves
        /// the other untouched.
        /// </summary>
        bool _isScrollVReversed = false;
        [DefaultValue(false)]
        public bool IsScrollVReversed
        {
            get { return _isScrollVReversed; }
            set
            {
                _isScrollVReversed = value;
                OnPropertyChanged("IsScrollVReversed");
            }
        }
        /// <summary>
        /// Horizontal counterpart of IsScrollVReversed, false by default.
        /// </summary>
        bool _isScrollHReversed = false;
        [DefaultValue(false)]
        public bool IsScrollHReversed
        {
            get { return _isScrollHReversed; }
            set
            {
                _isScrollHReversed = value;
                OnPropertyChanged("IsScrollHReversed");
            }
        }
        /// <summary>
        /// The six grid gradients below start as null and have no CanMod guard. Unlike Background
        /// and BorderColor, they can always be replaced.
        /// </summary>
        private QTPGradient _headerBackground;
        public QTPGradient HeaderBackground
        {
            get{ return _headerBackground;}
            set
            {
                _headerBackground = value;
                OnPropertyChanged("HeaderBackground");
            }
        }

        private QTPGradient _rowBackground;
        public QTPGradient RowBackground
        {
            get { return _rowBackground; }
            set
            {
                _rowBackground = value;
                OnPropertyChanged("RowBackground");
            }
        }
        /// <summary>
        /// The field is spelled _altrow, but the event uses the property name "AltRowBackground".
        /// </summary>
        private QTPGradient _altrowBackground;
        public QTPGradient AltRowBackground
        {
            get { return _altrowBackground; }
            set
            {
                _altrowBackground = value;
                OnPropertyChanged("AltRowBackground");
            }
        }
        /// <summary>
        /// Null until assigned, and it notifies on each set.
        /// </summary>
        private QTPGradient _headerColor;
        public QTPGradient HeaderColor
        {
            get { return _headerColor; }
            set
            {
                _headerColor = value;
                OnPropertyChanged("HeaderColor");
            }
        }

        private QTPGradient _rowColor;
        public QTPGradient RowColor
        {
            get { return _rowColor; }
            set
            {
                _rowColor = value;
                OnPropertyChanged("RowColor");
            }
        }
        /// <summary>
        /// Null until assigned, and it notifies on each set.
        /// </summary>
        private QTPGradient _altrowColor;
        public QTPGradient AltRowColor
        {
            get { return _altrowColor; }
            set
            {
                _altrowColor = value;
                OnPropertyChanged("AltRowColor");
            }
        }

        /// <summary>
        /// Font weights and styles are stored as upper-case text, "NORMAL" by default. Nothing here
        /// converts them to real font values or checks the spelling.
        /// </summary>
        string _headerFontWeight = "NORMAL";
        [DefaultValue("NORMAL")]
        public string HeaderFontWeight
        {
            get { return _headerFontWeight; }
            set
            {
                _headerFontWeight = value;
                OnPropertyChanged("HeaderFontWeight");
            }}

        /// <summary>
        /// Same default and behaviour as HeaderFontWeight.
        /// </summary>
        string _rowFontWeight = "NORMAL";
        [DefaultValue("NORMAL")]
        public string RowFontWeight
        {
            get { return _rowFontWeight; }
            set
            {
                _rowFontWeight = value;
                OnPropertyChanged("RowFontWeight");
            }
        }

        /// <summary>
        /// Alternate-row weight, "NORMAL" by default and notifying.
        /// </summary>
        string _altrowFontWeight = "NORMAL";
        [DefaultValue("NORMAL")]
        public string AltRowFontWeight
        {
            get { return _altrowFontWeight; }
            set
            {
                _altrowFontWeight = value;
                OnPropertyChanged("AltRowFontWeight");
            }
        }
        /// <summary>
        /// Stored as text with "NORMAL" as the default. Other values are not checked here.
        /// </summary>
        string _headerFontStyle = "NORMAL";
        [DefaultValue("NORMAL")]
        public string HeaderFontStyle
        {
            get { return _headerFontStyle; }
            set
            {
                _headerFontStyle = value;
                OnPropertyChanged("HeaderFontStyle");
            }
        }
        /// <summary>
        /// Same default and behaviour as HeaderFontStyle.
        /// </summary>
        string _rowFontStyle = "NORMAL";
        [DefaultValue("NORMAL")]
        public string RowFontStyle
        {
            get { return _rowFontStyle; }
            set
            {
                _rowFontStyle = value;
                OnPropertyChanged("RowFontStyle");
            }
        }

        /// <summary>
        /// Alternate-row style, "NORMAL" by default and notifying.
        /// </summary>
        string _altrowFontStyle = "NORMAL";
        [DefaultValue("NORMAL")]
        public string AltRowFontStyle
        {
            get { return _altrowFontStyle; }
            set
            {
                _altrowFontStyle = value;
                OnPropertyChanged("AltRowFontStyle");
            }
        }
        /// <summary>
        /// Defaults to "All" in mixed case. That differs from the upper-case font strings, so code
        /// comparing these texts must match the case used here.
        /// </summary>
        string _gridlines = "All";
        [DefaultValue("All")]
        public string GridLines
        {
            get { return _gridlines; }
            set
            {
                _gridlines = value;
                OnPropertyChanged("GridLines");
            }
        }
      
        /// <summary>
        /// Defaults to 2. Any int is accepted, including 0 or a negative number, with no check made
        /// here.
        /// </summary>
        int _alternationCount = 2;
        [DefaultValue(2)]
        public int AlternationCount
        {
            get { return _alternationCount; }
            set
            {
                _alternationCount = value;
                OnPropertyChanged("AlternationCount");
            }
        }

        /// <summary>
        /// Header, row and alternate-row font families all default to "Arial" and are stored
        /// independently of one another.
        /// </summary>
        string _headerFontFamily = "Arial";
        [DefaultValue("Arial")]
        public string HeaderFontFamily
        {
            get { return _headerFontFamily; }
            set
            {
                _headerFontFamily = value;
                OnPropertyChanged("HeaderFontFamily");
            }
        }
        string _rowFontFamily = "Arial";
        [DefaultValue("Arial")]
        public string RowFontFamily
        {
            get { return _rowFontFamily; }
            set
            {
                _rowFontFamily = value;
                OnPropertyChanged("RowFontFamily");
            }
        }
        /// <summary>
        /// The property name starts with a lower-case a, and the event string repeats that exact
        /// spelling, "altRowFontFamily". Changing the case in one place but not the other would
        /// stop bindings from updating.
        /// </summary>
        string _altrowFontFamily = "Arial";
        [DefaultValue("Arial")]
        public string altRowFontFamily
        {
            get { return _altrowFontFamily; }
            set
            {
                _altrowFontFamily = value;
                OnPropertyChanged("altRowFontFamily");
            }
        }

        /// <summary>
        /// Header, row and alternate-row sizes each default to 29. A change to one does not carry
        /// over to the others.
        /// </summary>
        double _headerfontSize = 29;
        [DefaultValue(29)]
        public double HeaderFontSize
        {
            get { return _headerfontSize; }
            set
            {
                _headerfontSize = value;
                OnPropertyChanged("HeaderFontSize");
            }}
        /// <summary>
        /// Row size, 29 by default, notifying.
        /// </summary>
        double _rowfontSize = 29;
        [DefaultValue(29)]
        public double RowFontSize
        {
            get { return _rowfontSize; }
            set
            {
                _rowfontSize = value;
                OnPropertyChanged("RowFontSize");
            }}
        /// <summary>
        /// Lower-case name again. The event string "altRowFontSize" must stay identical to the
        /// property name.
        /// </summary>
        double _altrowfontSize = 29;
        [DefaultValue(29)]
        public double altRowFontSize
        {
            get { return _altrowfontSize; }
            set
            {
                _altrowfontSize = value;
                OnPropertyChanged("altRowFontSize");
            }
        }

        /// <summary>
        /// An auto-property with no initializer and no notification. It is null until some code
        /// sets it.
        /// </summary>
        public string SortDir { get; set; }

        /// <summary>
        /// The four grid layout flags below all default to true and notify individually.
        /// </summary>
        bool _wrapDataGridText = true;
        [DefaultValue(true)]
        public bool WrapDataGridText
        {
            get { return _wrapDataGridText; }
            set
            {
                _wrapDataGridText = value;
                OnPropertyChanged("WrapDataGridText");
            }
        }
        bool _expandColumn = true;
        [DefaultValue(true)]
        public bool ExpandColumn
        {
            get { return _expandColumn; }
            set
            {
                _expandColumn = value;
                OnPropertyChanged("ExpandColumn");
            }
        }
        /// <summary>
        /// Notifying flag, true by default.
        /// </summary>
        bool _fitHeader = true;
        [DefaultValue(true)]
        public bool FitHeader
        {
            get { return _fitHeader; }
            set
            {
                _fitHeader = value;
                OnPropertyChanged("FitHeader");
            }
        }
        /// <summary>
        /// Notifying flag, true by default.
        /// </summary>
        bool _fitCells = true;
        [DefaultValue(true)]
        public bool FitCells
        {
            get { return _fitCells; }
            set
            {
                _fitCells = value;
                OnPropertyChanged("FitCells");
            }}

        /// <summary>
        /// Id and Type are plain auto-properties. Changing either raises no PropertyChanged event.
        /// </summary>
        public int Id { get; set; }
		public String Type { get; set; }     
        /// <summary>
        /// A private auto-property used as the backing store for Name instead of a field. It
        /// behaves the same way and is never read directly outside Name.
        /// </summary>
        private String _name { get; set; }
		public String Name
		{
            get { return _name; }
			set
			{
                _name = value;
				OnPropertyChanged("Name");
			}
		}
        /// <summary>
        /// The private backing stores for Top and Left. Both start at 0.0 because doubles default
        /// to 0.
        /// </summary>
        private Double _top { get; set; }
        private Double _left { get; set; }

        /// <summary>
        /// The parent offsets below are stored without notification. A view that bound to them
        /// would not see later changes.
        /// </summary>
        double _ParentTop = 0;
        [DefaultValue(0)]
        public Double ParentTop
        {
            get { return _ParentTop; }
            set { _ParentTop = value; }
        }
        double _ParentLeft = 0;
        [DefaultValue(0)]
        public Double ParentLeft
        {
            get { return _ParentLeft; }
            set { _ParentLeft = value; }
        }

        /// <summary>
        /// The parent window position and size values follow the same silent pattern, each starting
        /// at 0.
        /// </summary>
        double _ParentWindowTop = 0;
        [DefaultValue(0)]
        public Double ParentWindowTop
        {
            get { return _ParentWindowTop; }
            set { _ParentWindowTop = value; }
        }
        double _ParentWindowLeft = 0;
        [DefaultValue(0)]
        public Double ParentWindowLeft
        {
            get { return _ParentWindowLeft; }
            set { _ParentWindowLeft = value; }
        }
        /// <summary>
        /// Silent setter, 0 by default.
        /// </summary>
        double _ParentWindowWidthX = 0;
        [DefaultValue(0)]
        public Double ParentWindowWidthX
        {
            get { return _ParentWindowWidthX; }
            set { _ParentWindowWidthX = value; }
        }
        /// <summary>
        /// Silent setter, 0 by default.
        /// </summary>
        double _ParentWindowHeightX = 0;
        [DefaultValue(0)]
        public Double ParentWindowHeightX
        {
            get { return _ParentWindowHeightX; }
            set { _ParentWindowHeightX = value; }
        }
        
        /// <summary>
        /// OriginalTop and OriginalLeft raise no event, while OriginalWidth and OriginalHeight
        /// further down do.
        /// </summary>
        public Double OriginalTop { get; set; }
        public Double OriginalLeft { get; set; }
        
		/// <summary>
		/// Backing stores for Width and Height, both 0.0 until assigned.
		/// </summary>
		private Double _width { get; set; }
        private Double _height { get; set; }

        /// <summary>
        /// Backing stores for OriginalWidth and OriginalHeight.
        /// </summary>
        private Double _originalWidth { get; set; }
        private Double _originalHeight { get; set; }
        /// <summary>
        /// Uses long rather than int and starts at 1.
        /// </summary>
        private long _zIndex = 1;
        [DefaultValue(1)]
        public long ZIndex
        {
            get { return _zIndex; }
            set
            {
                // When CanModZIndex is false the new value is dropped without an error and without
                // an event. For example, with the flag off, setting ZIndex to 5 leaves it at 1.
                if(CanModZIndex)
                {
                    _zIndex = value;
                    OnPropertyChanged("ZIndex");
                }
            }
        }
        /// <summary>
        /// A single double rather than a Thickness, 1 by default. It has no CanMod guard, so it can
        /// always be changed.
        /// </summary>
        private Double _margin= 1;
        [DefaultValue(1)]
        public Double Margin
        {
            get { return _margin; }
            set
            {
                    _margin=value;
                    OnPropertyChanged("Margin");
            }
        }
        /// <summary>
        /// Unguarded single double, 0 by default.
        /// </summary>
        private Double _padding=0;
        [DefaultValue(0)]
        public Double Padding
        {
            get { return _padding; }
            set
            {
                _padding=value;
                OnPropertyChanged("Padding");
            }
        }
        /// <summary>
        /// Starts at 1. The value is not clamped, so 1.5 or -0.2 is stored exactly as given.
        /// </summary>
        private Double _opacity=1;
        [DefaultValue(1)]
        public Double Opacity
        {
            get { return _opacity; }
            set
            {
                // With CanModOpacity off, both the store and the notification are skipped, so
                // listeners never see an attempt that was rejected.
                if (CanModOpacity)
                {
                    _opacity = value;
                    OnPropertyChanged("Opacity");
                }
            }
        }

		/// <summary>
		/// Not normalized, so 370 stays 370 rather than turning into 10. The value is kept only
		/// when CanModAngle is true.
		/// </summary>
		private double _angle = 0.0;
        [DefaultValue(0)]
        public Double Angle
		{
			get { return _angle; }
			set
			{
				if (CanModAngle)
				{
					_angle = value;
					OnPropertyChanged("Angle");
				}
			}
		}
        /// <summary>
        /// Top, Left, Width and Height are never guarded and always notify, so position and size
        /// stay editable even when every CanMod flag is off.
        /// </summary>
        public Double Top
		{
            get { return _top; }
			set
			{
                _top = value;
				OnPropertyChanged("Top");
			}
		}

        public Double Left
		{
            get { return _left; }
			set
			{
                _left = value;
				OnPropertyChanged("Left");
			}
		}
        /// <summary>
        /// There is no check for negative values or NaN. Whatever double is assigned is kept.
        /// </summary>
        public Double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                OnPropertyChanged("Width");
            }
        }

        /// <summary>
        /// Same behaviour as Width.
        /// </summary>
        public Double Height
        {
            get { return _height; }
             set
             {
                 _height = value;
                 OnPropertyChanged("Height");
            }
        }
        /// <summary>
        /// Stored separately from Width. Changing Width never updates OriginalWidth, nor the other
        /// way around.
        /// </summary>
        public Double OriginalWidth
        {
            get { return _originalWidth; }
            set
            {
                _originalWidth = value;
                OnPropertyChanged("OriginalWidth");
            }
        }
        /// <summary>
        /// Stored separately from Height, and notifying.
        /// </summary>
        public Double OriginalHeight
        {
            get { return _originalHeight; }
            set
            {
                _originalHeight = value;
                OnPropertyChanged("OriginalHeight");
            }
        }

        /// <summary>
        /// Null until assigned. A value passes through only while CanModBackground is true.
        /// </summary>
        private QTPGradient _background;
        public QTPGradient Background
        {
            get { return _background; }
            set
            {
                if (CanModBackground)
                {
                    _background=value;
                    OnPropertyChanged("Background");
                }
            }
        }
        /// <summary>
        /// Guarded by CanModBorderColor and null by default.
        /// </summary>
        private QTPGradient _borderColor;
        public QTPGradient BorderColor
        {
            get { return _borderColor; }
            set
            {
                if (CanModBorderColor)
                {
                    _borderColor=value;
                    OnPropertyChanged("BorderColor");
                }
            }
        }

        /// <summary>
        /// Starts as Thickness(1.0), which is 1 on all four sides. Thickness is a struct, so the
        /// getter returns a copy, and changing a side on that copy does not change the stored
        /// value.
        /// </summary>
        private Thickness _borderThickness = new Thickness(1.0);
        public Thickness BorderThickness
        {
            get { return _borderThickness; }
            set
            {
                if (CanModBorderThickness)
                {
                    _borderThickness = value;
                    OnPropertyChanged("BorderThickness");
                }
            }
        }

        /// <summary>
        /// Starts as CornerRadius(2.0), which is 2 on every corner. This is also a struct, so only
        /// a full reassignment through the setter takes effect.
        /// </summary>
        private CornerRadius _cornerRadius = new CornerRadius(2.0);
        public CornerRadius CornerRadius
        {
            get { return _cornerRadius; }
            set
            {
                // Reads the backing field directly instead of the CanModCornerRadius property.
                // Both give the same value, because that property's getter only returns this
                // field.
                if (_canModCornerRadius)
                {
                    _cornerRadius = value;
                    OnPropertyChanged("CornerRadius");
                }
            }
        }

        /// <summary>
        /// Null until assigned. The guard reads _canModDropShadow directly, which is the same value
        /// CanModDropShadow returns.
        /// </summary>
        QTPDropShadow _dropShadow;
        public QTPDropShadow DropShadow
        {
            get { return _dropShadow; }
            set
            {
                if (_canModDropShadow)
                {
                    _dropShadow = value;
                    OnPropertyChanged("DropShadow");
                }
            }
        }


		/// <summary>
		/// Starts as "QTP" rather than empty. Once CanModText is false, any later assignment is
		/// ignored.
		/// </summary>
		string _text = "QTP";
        [DefaultValue("QTP")]
        public string Text
		{
			get { return _text; }
			set
			{
				// Worked order: if CanModText is set to false and Text is then set to "Hello",
				// Text still reads "QTP". Setting Text first and lowering the flag afterwards
				// keeps "Hello".
				if (CanModText)
				{
					_text = value;
					OnPropertyChanged("Text");
				}
			}
        }
        /// <summary>
        /// Guarded by CanModQTPFontFamily, "Arial" by default.
        /// </summary>
        string _qtpfontFamily = "Arial";
        [DefaultValue("Arial")]
        public string QTPFontFamily
        {
            get { return _qtpfontFamily; }
            set
            {
                if (CanModQTPFontFamily)
                {
                    _qtpfontFamily = value;
                    OnPropertyChanged("QTPFontFamily");
                }
            }
        }

        /// <summary>
        /// Starts at 29 and is guarded by CanModFontSize. No minimum is checked, so 0 or a negative
        /// size is stored.
        /// </summary>
        double _fontSize = 29;
        [DefaultValue(29.0)]
        public Double FontSize
        {
            get { return _fontSize; }
            set
            {
                if (CanModFontSize)
                {
                    _fontSize = value;
                    OnPropertyChanged("FontSize");
                }
            }
        }
        
        /// <summary>
        /// Null until assigned, and guarded by CanModFontColor.
        /// </summary>
        private QTPGradient _fontColor;
        [DefaultValue(null)]
        public QTPGradient FontColor
        {
            get { return _fontColor; }
            set
            {
                if (CanModFontColor)
                {
                    _fontColor=value;
                    OnPropertyChanged("FontColor");
                }
            }
        }
        /// <summary>
        /// Guarded by CanModFontStrokeColor, null by default.
        /// </summary>
        private QTPGradient _fontStrokeColor;
        [DefaultValue(null)]
        public QTPGradient FontStrokeColor
        {
            get { return _fontStrokeColor; }
            set
            {
                if (CanModFontStrokeColor)
                {
                    _fontStrokeColor=value;
                    OnPropertyChanged("FontStrokeColor");
                }
            }
        }
        /// <summary>
        /// Starts at 0.2. Any double is accepted while CanModFontStrokeThickness is true.
        /// </summary>
        double _fontStrokeThickness = 0.2;
        [DefaultValue(0.2)]
        public Double FontStrokeThickness
        {
            get { return _fontStrokeThickness; }
            set
            {
                if (CanModFontStrokeThickness)
                {
                    _fontStrokeThickness = value;
                    OnPropertyChanged("FontStrokeThickness");
                }
            }
        }

        /// <summary>
        /// Upper-case "NORMAL" by default, guarded by CanModFontWeight. The text is not checked
        /// here.
        /// </summary>
        string _fontWeight = "NORMAL";
        [DefaultValue("NORMAL")]
        public string FontWeight
        {
            get { return _fontWeight; }
            set
            {
                if (CanModFontWeight)
                {
                    _fontWeight = value;
                    OnPropertyChanged("FontWeight");
                }
            }
        }

        /// <summary>
        /// Guarded by CanModFontStyle, "NORMAL" by default.
        /// </summary>
        string _fontStyle = "NORMAL";
        [DefaultValue("NORMAL")]
        public string FontStyle
        {
            get { return _fontStyle; }
            set
            {
                if (CanModFontStyle)
                {
                    _fontStyle = value;
                    OnPropertyChanged("FontStyle");
                }
            }
        }

        /// <summary>
        /// Both alignments default to "Center" in mixed case. They are stored as text and not
        /// converted here.
        /// </summary>
        string _textAlignment = "Center";
        [DefaultValue("Center")]
        public string TextAlignment
        {
            get { return _textAlignment; }
            set
            {
                if (CanModTextAlignment)
                {
                    _textAlignment = value;
                    OnPropertyChanged("TextAlignment");
                }
            }
        }

        /// <summary>
        /// Vertical alignment text, guarded by CanModTextvAlignment.
        /// </summary>
        string _textvAlignment = "Center";
        [DefaultValue("Center")]
        public string TextvAlignment
        {
            get { return _textvAlignment; }
            set
            {
                if (CanModTextvAlignment)
                {
                    _textvAlignment = value;
                    OnPropertyChanged("TextvAlignment");
                }
            }
        }

        /// <summary>
        /// A bool rather than a wrapping enum, false by default, guarded by CanModTextWrapping.
        /// </summary>
        bool _textWrapping = false;
        [DefaultValue(false)]
        public bool TextWrapping
        {
            get { return _textWrapping; }
            set
            {
                if (CanModTextWrapping)
                {
                    _textWrapping = value;
                    OnPropertyChanged("TextWrapping");
                }
            }
        }

        /// <summary>
        /// Empty by default. Only the path text is stored, and nothing is loaded or checked here.
        /// </summary>
        string _imageSource = "";
        [DefaultValue("")]
        public string ImageSource
        {
            get { return _imageSource; }
            set
            {
                if (CanModImageSource)
                {
                    _imageSource = value;
                    OnPropertyChanged("ImageSource");
                }
            }
        }

        /// <summary>
        /// ImageWidthActual and ImageHeightActual change silently and have no guard, so other code
        /// can record measured sizes even when every CanMod flag is off.
        /// </summary>
        double _imageWidthActual = 0;
        [DefaultValue(0)]
        public double ImageWidthActual
        {
            get { return _imageWidthActual; }
            set
            {
                _imageWidthActual = value;
            }
        }

        /// <summary>
        /// Silent setter, 0 by default.
        /// </summary>
        double _imageHeightActual = 0;
        [DefaultValue(0)]
        public double ImageHeightActual
        {
            get { return _imageHeightActual; }
            set
            {
                _imageHeightActual = value;
            }
        }

        /// <summary>
        /// Upper-case "UNIFORM" by default, guarded by CanModImageStretch.
        /// </summary>
        string _imageStretch = "UNIFORM";
        [DefaultValue("UNIFORM")]
        public string ImageStretch
        {
            get { return _imageStretch; }
            set
            {
                if (CanModImageStretch)
                {
                    _imageStretch = value;
                    OnPropertyChanged("ImageStretch");
                }
            }
        }
        /// <summary>
        /// Guarded by CanModVideoSource, empty by default.
        /// </summary>
        string _videoSource = "";
        [DefaultValue("")]
        public string VideoSource
        {
            get { return _videoSource; }
            set
            {
                if (CanModVideoSource)
                {
                    _videoSource = value;
                    OnPropertyChanged("VideoSource");
                }
            }
        }
        /// <summary>
        /// Unlike ImageSource and VideoSource, this source has no guard and always notifies.
        /// </summary>
        string _templateViewerSource = "";
        [DefaultValue("")]
        public string TemplateViewerSource
        {
            get { return _templateViewerSource; }
            set
            {
                _templateViewerSource = value;
                OnPropertyChanged("TemplateViewerSource");
            }
        }

        /// <summary>
        /// Defaults to true. It is stored apart from WebBrowserURL and WebBrowserHTML, and setting
        /// it does not clear either of them.
        /// </summary>
        bool _isURLSource = true;
        [DefaultValue(true)]
        public bool isURLSource
        {
            get { return _isURLSource; }
            set
            {
                _isURLSource = value;
                OnPropertyChanged("isURLSource");
            }
        }

        /// <summary>
        /// Unguarded text, empty by default.
        /// </summary>
        string _webbrowserURL = "";
        [DefaultValue("")]
        public string WebBrowserURL
        {
            get { return _webbrowserURL; }
            set
            {
                _webbrowserURL = value;
                OnPropertyChanged("WebBrowserURL");
            }
        }

        /// <summary>
        /// Holds raw markup text as given. It is stored independently of WebBrowserURL.
        /// </summary>
        string _webbrowserHTML = "";
        [DefaultValue("")]
        public string WebBrowserHTML
        {
            get { return _webbrowserHTML; }
            set
            {
                _webbrowserHTML = value;
                OnPropertyChanged("WebBrowserHTML");
            }
        }

        /// <summary>
        /// Colour kept as free text rather than as a gradient like the other colours, with no
        /// parsing done here.
        /// </summary>
        string _webbrowserBackgroundColor = "";
        [DefaultValue("")]
        public string WebbrowserBackgroundColor
        {
            get { return _webbrowserBackgroundColor; }
            set
            {
                _webbrowserBackgroundColor = value;
                OnPropertyChanged("WebbrowserBackgroundColor");
            }
        }

        /// <summary>
        /// Notifying flag, false by default. The lower-case name is repeated exactly in the event
        /// string.
        /// </summary>
        bool _disableScrollBars = false;
        [DefaultValue(false)]
        public bool disableScrollBars
        {
            get { return _disableScrollBars; }
            set
            {
                _disableScrollBars = value;
                OnPropertyChanged("disableScrollBars");
            }
        }


        /// <summary>
        /// Unguarded player address text, empty by default.
        /// </summary>
        string _vlcPlayerURL = "";
        [DefaultValue("")]
        public string VLCPlayerURL
        {
            get { return _vlcPlayerURL; }
            set
            {
                _vlcPlayerURL = value;
                OnPropertyChanged("VLCPlayerURL");
            }
        }
        /// <summary>
        /// Empty by default and guarded by CanModDateTimeFormat. The pattern is not checked until
        /// some other code uses it.
        /// </summary>
        string _datetimeFormat = "";
        [DefaultValue("")]
        public string DateTimeFormat
        {
            get { return _datetimeFormat; }
            set
            {
                if (CanModDateTimeFormat)
                {
                    _datetimeFormat = value;
                    OnPropertyChanged("DateTimeFormat");
                }
            }
        }

        /// <summary>
        /// A decimal offset, 0 by default. It has no guard and no range check, so negative values
        /// are stored.
        /// </summary>
        decimal _datetimeOffset = 0;
        [DefaultValue(0)]
        public decimal DateTimeOffset
        {
            get { return _datetimeOffset; }
            set
            {
                _datetimeOffset = value;
                OnPropertyChanged("DateTimeOffset");
            }
        }

        /// <summary>
        /// Unguarded free text, empty by default.
        /// </summary>
        string _datetimeOffsetType = "";
        [DefaultValue("")]
        public string DateTimeOffsetType
        {
            get { return _datetimeOffsetType; }
            set
            {
                _datetimeOffsetType = value;
                OnPropertyChanged("DateTimeOffsetType");
            }
        }

        /// <summary>
        /// The property name uses a lower-case t in "time", and the event string repeats
        /// "DatetimeType" exactly.
        /// </summary>
        string _datetimeType = "";
        [DefaultValue("")]
        public string DatetimeType
        {
            get { return _datetimeType; }
            set
            {
                _datetimeType = value;
                OnPropertyChanged("DatetimeType");
            }
        }
        /// <summary>
        /// Guarded by CanModCustomControlSourceFileName, empty by default.
        /// </summary>
        string _customControlSourceFileName = "";
        [DefaultValue("")]
        public string CustomControlSourceFileName
        {
            get { return _customControlSourceFileName; }
            set
            {

                if (CanModCustomControlSourceFileName)
                {
                    _customControlSourceFileName = value;
                    OnPropertyChanged("CustomControlSourceFileName");
                }
            }
        }

        /// <summary>
        /// Every CanMod flag starts true. Lowering one does not reset the value it guards, and
        /// raising it again does not bring back assignments that were dropped while it was false.
        /// </summary>
        bool _canModCornerRadius = true;
        [DefaultValue(true)]
        public bool CanModCornerRadius
        {
            get { return _canModCornerRadius; }
            set
            {
                _canModCornerRadius = value;
                OnPropertyChanged("CanModCornerRadius");
            }
        }

        /// <summary>
        /// Guards BorderThickness.
        /// </summary>
        bool _canModBorderThickness = true;
        [DefaultValue(true)]
        public bool CanModBorderThickness
        {
            get { return _canModBorderThickness; }
            set
            {
                _canModBorderThickness = value;
                OnPropertyChanged("CanModBorderThickness");
            }
        }

        /// <summary>
        /// Guards Background.
        /// </summary>
        bool _canModBackground = true;
        [DefaultValue(true)]
        public bool CanModBackground
        {
            get { return _canModBackground; }
            set
            {
                _canModBackground = value;
                OnPropertyChanged("CanModBackground");
            }
        }

        /// <summary>
        /// Guards BorderColor.
        /// </summary>
        bool _canModBorderColor = true;
        [DefaultValue(true)]
        public bool CanModBorderColor
        {
            get { return _canModBorderColor; }
            set
            {
                _canModBorderColor = value;
                OnPropertyChanged("CanModBorderColor");
            }
        }

        /// <summary>
        /// Guards DropShadow. That setter reads the field directly, so both routes see the same
        /// value.
        /// </summary>
        bool _canModDropShadow = true;
        [DefaultValue(true)]
        public bool CanModDropShadow
        {
            get { return _canModDropShadow; }
            set
            {
                _canModDropShadow = value;
                OnPropertyChanged("CanModDropShadow");
            }
        }

        /// <summary>
        /// Guards ZIndex. The flags themselves are never guarded and can always be changed.
        /// </summary>
        bool _canModZIndex = true;
        [DefaultValue(true)]
        public bool CanModZIndex
        {
            get { return _canModZIndex; }
            set
            {
                _canModZIndex = value;
                OnPropertyChanged("CanModZIndex");
            }
        }

        /// <summary>
        /// Guards Opacity.
        /// </summary>
        bool _canModOpacity = true;
        [DefaultValue(true)]
        public bool CanModOpacity
        {
            get { return _canModOpacity; }
            set
            {
                _canModOpacity = value;
                OnPropertyChanged("CanModOpacity");
            }
        }

        /// <summary>
        /// Guards Angle.
        /// </summary>
        bool _canModAngle = true;
        [DefaultValue(true)]
        public bool CanModAngle
        {
            get { return _canModAngle; }
            set
            {
                _canModAngle = value;
                OnPropertyChanged("CanModAngle");
            }
        }

        /// <summary>
        /// Guards Text, which then keeps "QTP" or whatever value it had last.
        /// </summary>
        bool _canModText = true;
        [DefaultValue(true)]
        public bool CanModText
        {
            get { return _canModText; }
            set
            {
                _canModText = value;
                OnPropertyChanged("CanModText");
            }
        }

        /// <summary>
        /// Guards FontColor.
        /// </summary>
        bool _canModFontColor = true;
        [DefaultValue(true)]
        public bool CanModFontColor
        {
            get { return _canModFontColor; }
            set
            {
                _canModFontColor = value;
                OnPropertyChanged("CanModFontColor");
            }
        }

        /// <summary>
        /// Guards FontStrokeColor.
        /// </summary>
        bool _canModFontStrokeColor = true;
        [DefaultValue(true)]
        public bool CanModFontStrokeColor
        {
            get { return _canModFontStrokeColor; }
            set
            {
                _canModFontStrokeColor = value;
                OnPropertyChanged("CanModFontStrokeColor");
            }
        }

        /// <summary>
        /// Guards FontStrokeThickness.
        /// </summary>
        bool _canModFontStrokeThickness = true;
        [DefaultValue(true)]
        public bool CanModFontStrokeThickness
        {
            get { return _canModFontStrokeThickness; }
            set
            {
                _canModFontStrokeThickness = value;
                OnPropertyChanged("CanModFontStrokeThickness");
            }
        }

        /// <summary>
        /// Guards QTPFontFamily.
        /// </summary>
        bool _canModQTPFontFamily = true;
        [DefaultValue(true)]
        public bool CanModQTPFontFamily
        {
            get { return _canModQTPFontFamily; }
            set
            {
                _canModQTPFontFamily = value;
                OnPropertyChanged("CanModQTPFontFamily");
            }
        }

        /// <summary>
        /// Guards FontSize.
        /// </summary>
        bool _canModFontSize = true;
        [DefaultValue(true)]
        public bool CanModFontSize
        {
            get { return _canModFontSize; }
            set
            {
                _canModFontSize = value;
                OnPropertyChanged("CanModFontSize");
            }
        }

        /// <summary>
        /// Guards FontWeight.
        /// </summary>
        bool _canModFontWeight = true;
        [DefaultValue(true)]
        public bool CanModFontWeight
        {
            get { return _canModFontWeight; }
            set
            {
                _canModFontWeight = value;
                OnPropertyChanged("CanModFontWeight");
            }
        }

        /// <summary>
        /// Guards FontStyle.
        /// </summary>
        bool _canModFontStyle = true;
        [DefaultValue(true)]
        public bool CanModFontStyle
        {
            get { return _canModFontStyle; }
            set
            {
                _canModFontStyle = value;
                OnPropertyChanged("CanModFontStyle");
            }
        }

        /// <summary>
        /// Guards TextAlignment.
        /// </summary>
        bool _canModTextAlignment = true;
        [DefaultValue(true)]
        public bool CanModTextAlignment
        {
            get { return _canModTextAlignment; }
            set
            {
                _canModTextAlignment = value;
                OnPropertyChanged("CanModTextAlignment");
            }
        }

        /// <summary>
        /// Guards TextvAlignment.
        /// </summary>
        bool _canModTextvAlignment = true;
        [DefaultValue(true)]
        public bool CanModTextvAlignment
        {
            get { return _canModTextvAlignment; }
            set
            {
                _canModTextvAlignment = value;
                OnPropertyChanged("CanModTextvAlignment");
            }
        }

        /// <summary>
        /// Guards TextWrapping.
        /// </summary>
        bool _canModTextWrapping = true;
        [DefaultValue(true)]
        public bool CanModTextWrapping
        {
            get { return _canModTextWrapping; }
            set
            {
                _canModTextWrapping = value;
                OnPropertyChanged("CanModTextWrapping");
            }
        }

        /// <summary>
        /// Guards ImageSource but not ImageWidthActual or ImageHeightActual.
        /// </summary>
        bool _canModImageSource = true;
        [DefaultValue(true)]
        public bool CanModImageSource
        {
            get { return _canModImageSource; }
            set
            {
                _canModImageSource = value;
                OnPropertyChanged("CanModImageSource");
            }
        }

        /// <summary>
        /// Guards ImageStretch.
        /// </summary>
        bool _canModImageStretch = true;
        [DefaultValue(true)]
        public bool CanModImageStretch
        {
            get { return _canModImageStretch; }
            set
            {
                _canModImageStretch = value;
                OnPropertyChanged("CanModImageStretch");
            }
        }

        /// <summary>
        /// Guards VideoSource, but not TemplateViewerSource or any of the web sources.
        /// </summary>
        bool _canModVideoSource = true;
        [DefaultValue(true)]
        public bool CanModVideoSource
        {
            get { return _canModVideoSource; }
            set
            {
                _canModVideoSource = value;
                OnPropertyChanged("CanModVideoSource");
            }
        }

        /// <summary>
        /// Guards DateTimeFormat only. The offset and type properties stay editable.
        /// </summary>
        bool _canModDateTimeFormat = true;
        [DefaultValue(true)]
        public bool CanModDateTimeFormat
        {
            get { return _canModDateTimeFormat; }
            set
            {
                _canModDateTimeFormat = value;
                OnPropertyChanged("CanModDateTimeFormat");
            }
        }

        /// <summary>
        /// Guards CustomControlSourceFileName.
        /// </summary>
        bool _canModCustomControlSourceFileName = true;
        [DefaultValue(true)]
        public bool CanModCustomControlSourceFileName
        {
            get { return _canModCustomControlSourceFileName; }
            set
            {
                _canModCustomControlSourceFileName = value;
                OnPropertyChanged("CanModCustomControlSourceFileName");
            }
        }

        /// <summary>
        /// Has no initializer, so it starts false, which matches its DefaultValue metadata. It
        /// notifies on each set.
        /// </summary>
        private bool _isCapsLock;
        [DefaultValue(false)]
        public bool isCapsLock
        {
            get { return _isCapsLock; }
            set
            {
                _isCapsLock = value;
                OnPropertyChanged("isCapsLock");
            }
        }
        
        #region INotifyPropertyChanged 成员

		/// <summary>
		/// Subscribers run synchronously inside the setter that raised the event, on whatever
		/// thread made the assignment.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Called only after the backing field has been written. If a handler throws, the exception
		/// leaves the setter, but the new value stays stored.
		/// </summary>
		private void OnPropertyChanged(string propName)
		{
			// Without subscribers the event is null, and this check skips the call so no
			// NullReferenceException is thrown.
			if (this.PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

        #endregion
    }
}
