/*
 * Declares configuration definition classes for controls, layouts, widgets, tables, tabs, method
 * pages and alerts. Each class extends a shared base such as ControlDefinition, LayoutDefinition,
 * WidgetDefinition or ConfigurationElement and adds properties tagged with a
 * ConfigXMLFieldAttribute key string. Defaults are assigned in constructors, and each constructor
 * runs after its base constructor, so a subclass value replaces any value its base set, as the
 * LineControlDefinition family shows. RowDefinition and ColumnDefinition form a nested pair: a row
 * reads its child elements back as a typed column list.
 */
using System;
using System.Collections.Generic;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Configuration;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Adds no members to ControlDefinition; GroupBoxLayoutDefinition builds on it to preset its
    /// size and position.
    /// </summary>
    [System.Serializable]
    public class ContainerDefinition : ControlDefinition
    {
        public ContainerDefinition() : base() { }
    }

    /// <summary>
    /// A widget definition whose constructor gives BackColor a fixed string and whose MinutesToShow
    /// starts at 10.
    /// </summary>
    [System.Serializable]
    public class GraphControlDefinition : WidgetDefinition
    {
        /// <summary>
        /// Backing value for MinutesToShow; the setter stores any int unchanged, so zero or
        /// negative values are kept exactly as given.
        /// </summary>
        private int _MinutesToShow = 10;
        /// <summary>
        /// The BackColor assignment runs after the WidgetDefinition constructor, so it replaces any
        /// value the base constructor set.
        /// </summary>
        public GraphControlDefinition() : base() { BackColor = "FF0000FF"; }
        /// <summary>
        /// Tagged with the key "minutesToShow"; ChartControlDefinition uses the same key and the
        /// same default of 10.
        /// </summary>
        [ConfigXMLFieldAttribute("minutesToShow")]
        public int MinutesToShow { get { return _MinutesToShow; } set { _MinutesToShow = value; } }
    }

    /************The below classes define the control containers ************/
    [System.Serializable]
    public class SpaceControlDefinition : ControlDefinition
    {
        public SpaceControlDefinition() : base() { }
    }

    [System.Serializable]
    public class ChartItemDefinition : ControlDefinition
    {
        public ChartItemDefinition() : base() { }
    }
    //PropertyGrid
    [System.Serializable]
    public class PropertyGridDefinition : LayoutDefinition
    {
        public PropertyGridDefinition() : base() { }
    }

    //Grid
    [System.Serializable]
    public class GridDefinition : LayoutDefinition
    {
        /// <summary>
        /// The constructor presets nothing, so ColumnCount stays at the int default of 0 until it
        /// is assigned.
        /// </summary>
        public GridDefinition() : base() { }
        [ConfigXMLFieldAttribute("columnCount")]
        public int ColumnCount { get; set; }
    }

    //StackLayout

    [System.Serializable]
    public class StackLayoutDefinition : LayoutDefinition
    {
        /// <summary>
        /// Preset to a vertical, top-left arrangement; WrapLayoutDefinition uses the same alignment
        /// values but a horizontal Orientation.
        /// </summary>
        public StackLayoutDefinition() : base()
        {
            Orientation = "Vertical";
            VerticalAlignment = "Top";
            HorizontalAlignment = "Left";
        }
        /// <summary>
        /// Orientation and both alignment properties are plain strings, so any text is stored as
        /// given.
        /// </summary>
        [ConfigXMLFieldAttribute("orientation")]
        public string Orientation { get; set; }
        [ConfigXMLFieldAttribute("verticalAlignment")]
        public string VerticalAlignment { get; set; }
        [ConfigXMLFieldAttribute("horizontalAlignment")]
        public string HorizontalAlignment { get; set; }
    }
    //WrapLayout
    [System.Serializable]
    public class WrapLayoutDefinition : LayoutDefinition
    {
        /// <summary>
        /// Preset to "Horizontal" with top-left alignment; StackLayoutDefinition differs only in
        /// its vertical default Orientation.
        /// </summary>
        public WrapLayoutDefinition() : base()
        {
            Orientation = "Horizontal";
            VerticalAlignment = "Top";
            HorizontalAlignment = "Left";
        }
        [ConfigXMLFieldAttribute("orientation")]
        public string Orientation { get; set; }
        [ConfigXMLFieldAttribute("verticalAlignment")]
        public string VerticalAlignment { get; set; }
        [ConfigXMLFieldAttribute("horizontalAlignment")]
        public string HorizontalAlignment { get; set; }
    }

    //Group/Border Layout

    [System.Serializable]
    public class GroupLayoutDefinition : LayoutDefinition
    {
        /// <summary>
        /// TypeOf is preset to "DPIBorder", and every instance carries that value until it is
        /// reassigned.
        /// </summary>
        public GroupLayoutDefinition() : base() { TypeOf = "DPIBorder"; }
    }
    [Serializable]
    public class BorderLayoutDefinition : LayoutDefinition
    {
        /// <summary>
        /// TypeOf is preset to "GroupLayout" here, a different string from the one the class above
        /// sets.
        /// </summary>
        public BorderLayoutDefinition() : base() { TypeOf = "GroupLayout"; }
    }

    /*GroupBox*/
    [System.Serializable]
    public class GroupControlDefinition : LayoutDefinition
    {
        /// <summary>
        /// UnitLabel starts as an empty string instead of null, so reading it before assignment
        /// returns "" and never null.
        /// </summary>
        public GroupControlDefinition() : base() { UnitLabel = string.Empty; }
        [ConfigXMLFieldAttribute("unitLabel")]
        public string UnitLabel { get; set; }
    }

    /*Dock Layout*/
    [System.Serializable]
    public class DockLayoutDefinition : LayoutDefinition
    {
        /// <summary>
        /// Keyed "isLastChildFill"; the constructor below turns the bool default of false into
        /// true.
        /// </summary>
        [ConfigXMLFieldAttribute("isLastChildFill")]
        public bool IsLastChildFill { get; set; }
        /// <summary>
        /// Without this assignment a new dock layout would report IsLastChildFill as false.
        /// </summary>
        public DockLayoutDefinition() : base() { IsLastChildFill = true; }

    }

    //-----------------------------------------------------------------------------------------------
    // Definintion for Date
    //----------------------------------------------------------------------------------------------

    [System.Serializable]
    public class DateDefinition : ControlDefinition
    {
        public DateDefinition() : base() { TypeOf = "Date"; }
    }

    //-----------------------------------------------------------------------------------------------
    // Definintions for  Text and LabeledValue controls
    //----------------------------------------------------------------------------------------------

    [System.Serializable]
    public class TextDefinition : ControlDefinition
    {
        /// <summary>
        /// TextDefinition and ValueTextDefinition both preset TypeOf to "Text", so TypeOf alone
        /// does not tell the two apart.
        /// </summary>
        public TextDefinition() : base() { TypeOf = "Text"; }
    }

    /// <summary>
    /// Class definition for ValueText Control
    /// </summary>
    [System.Serializable]
    public class ValueTextDefinition : ControlDefinition
    {
        public ValueTextDefinition() : base() { TypeOf = "Text"; }
    }



    ///--------------------WaveControls-----------------------------

    [System.Serializable]
    public class WaveControlDefinition : ControlDefinition
    {
        /// <summary>
        /// Base for the wave family; it adds no members, and each subclass sets its own ShowUnit or
        /// TypeOf on top of it.
        /// </summary>
        public WaveControlDefinition() : base() { }
    }


    // Definition for WaveLabel
    [System.Serializable]
    public class WaveLabelDefinition : WaveControlDefinition
    {
        /// <summary>
        /// Turns ShowUnit on and leaves TypeOf as the base constructors set it.
        /// </summary>
        public WaveLabelDefinition() : base() { ShowUnit = true; }
    }


    // Definition for WaveText

    [System.Serializable]
    public class WaveTextDefinition : WaveControlDefinition
    {
        /// <summary>
        /// Sets TypeOf to "Text", the same value TextDefinition uses, and turns ShowUnit on.
        /// </summary>
        public WaveTextDefinition() : base() { TypeOf = "Text"; ShowUnit = true; }
    }

    // Definition for WaveSelect

    [System.Serializable]
    public class WaveSelectDefinition : WaveControlDefinition
    {
        /// <summary>
        /// Presets TypeOf to "WaveSelect" and leaves ShowUnit unchanged.
        /// </summary>
        public WaveSelectDefinition() : base() { TypeOf = "WaveSelect"; }
    }

    // Definition for PV Wave Text

    [System.Serializable]
    public class PVWaveTextDefinition : WaveControlDefinition
    {
        /// <summary>
        /// Same preset as WaveLabelDefinition: ShowUnit on, TypeOf untouched.
        /// </summary>
        public PVWaveTextDefinition() : base() { ShowUnit = true; }
    }


    //Line controls 
    [System.Serializable]
    public class LineControlDefinition : ControlDefinition
    {
        /// <summary>
        /// Sets TypeOf to "LineControl"; every subclass below inherits this value, because the base
        /// constructor runs before the subclass body.
        /// </summary>
        public LineControlDefinition()
            : base()
        {
            TypeOf = "LineControl";
        }

    }

    /// <summary>
    /// Class definition for LineLabelControl
    /// </summary>
    [System.Serializable]
    public class LineLabelDefinition : LineControlDefinition
    {
        /// <summary>
        /// Runs after LineControlDefinition's constructor, so TypeOf changes from "LineControl" to
        /// "LineLabel" and ShowUnit is turned on.
        /// </summary>
        public LineLabelDefinition() : base() { ShowUnit = true; TypeOf = "LineLabel"; }
    }

    /// <summary>
    /// Class definition for LineDateControl
    /// </summary>
    [System.Serializable]
    public class LineDateDefinition : LineControlDefinition
    {
        /// <summary>
        /// Sets ShowUnit to false explicitly and replaces the inherited TypeOf with "LineDate".
        /// </summary>
        public LineDateDefinition() : base() { ShowUnit = false; TypeOf = "LineDate"; }
    }



    [System.Serializable]
    public class LineTextDefinition : LineControlDefinition
    {
        /// <summary>
        /// Keeps the inherited TypeOf of "LineControl" and only turns ShowUnit on.
        /// </summary>
        public LineTextDefinition() : base() { ShowUnit = true; }
    }

    /// <summary>
    /// Derives from SelectDefinition, not LineControlDefinition, so it never receives the
    /// "LineControl" TypeOf preset that the other Line classes inherit.
    /// </summary>
    [System.Serializable]
    public class LineSelectDefinition : SelectDefinition
    {
        [ConfigXMLFieldAttribute("labelMargin")]
        public string LabelMargin { get; set; }
        [ConfigXMLFieldAttribute("fontWeight")]
        public string FontWeight { get; set; }
        /// <summary>
        /// IsEditable is not set in the constructor, so it starts as false.
        /// </summary>
        [ConfigXMLFieldAttribute("isEditable")]
        public bool IsEditable { get; set; }
        public LineSelectDefinition() : base() { }
    }

    /// <summary>
    /// LineListDefinition and LineListBoxDefinition add nothing, so both keep TypeOf "LineControl"
    /// from their base.
    /// </summary>
    [System.Serializable]
    public class LineListDefinition : LineControlDefinition
    {
        public LineListDefinition() : base() { }
    }

    [System.Serializable]
    public class LineListBoxDefinition : LineControlDefinition
    {
        public LineListBoxDefinition() : base() { }
    }

    /// <summary>
    /// SelectDefinition adds no members; LineSelectDefinition is the class that extends it with
    /// label and font settings.
    /// </summary>
    [System.Serializable]
    public class SelectDefinition : ControlDefinition
    {
        public SelectDefinition() : base() { }
    }


    [System.Serializable]
    public class ListBoxDefinition : ControlDefinition
    {
        public ListBoxDefinition() : base() { }
    }

    [System.Serializable]
    public class ListDefinition : ControlDefinition
    {
        public ListDefinition() : base() { }
    }

    [System.Serializable]
    public class LabelDefinition : ControlDefinition
    {
        public LabelDefinition() : base() { }
    }

    [System.Serializable]
    public class CheckBoxDefinition : ControlDefinition
    {
        public CheckBoxDefinition() : base() { }
    }


    // Definition for Radio Button

    [System.Serializable]
    public class RadioButtonDefinition : ControlDefinition
    {
        /// <summary>
        /// Backing value for ImageSource; it stays null until the property is set.
        /// </summary>
        private string _ImageSource;
        public RadioButtonDefinition() : base() { }
        [ConfigXMLFieldAttribute("imageSource")]
        public string ImageSource { get { return _ImageSource; } set { _ImageSource = value; } }
        [ConfigXMLFieldAttribute("imageMargin")]
        public string ImageMargin { get; set; }
        /// <summary>
        /// The key "radiobuttonMargin" is all lowercase after "radio", unlike the camel-case
        /// property name.
        /// </summary>
        [ConfigXMLFieldAttribute("radiobuttonMargin")]
        public string RadiobuttonMargin { get; set; }
    }

    [System.Serializable]
    public class ButtonDefinition : ControlDefinition
    {
        /// <summary>
        /// Backing fields for the button settings; _ActionType and _HorizontalAlignment get values
        /// in the constructor and _Action stays null.
        /// </summary>
        private string _ActionType;
        private string _Action;
        private string _HorizontalAlignment;
        private string _tag;
        /// <summary>
        /// MinWidth and MinHeight start at 0, and their setters accept any int.
        /// </summary>
        private int _minwidth = 0;
        private int _minheight = 0;
        /// <summary>
        /// Presets ActionType to "Event" and HorizontalAlignment to "Stretch", while Action is left
        /// null so that its getter falls back to the name.
        /// </summary>
        public ButtonDefinition() : base() { _ActionType = "Event"; _HorizontalAlignment = "Stretch"; }
        [ConfigXMLFieldAttribute("action")]
        public string Action
        {
            // Returns the inherited Name when no action has been set. For example, with Name
            // "Apply" and no action assigned, Action reads "Apply". An empty string is not null,
            // so setting Action to "" returns "" and not the name, while setting it back to null
            // restores the fallback.
            get
            {
                if (_Action == null)
                    return base.Name;
                else
                    return _Action;
            }
            set { _Action = value; }
        }
        [ConfigXMLFieldAttribute("actionType")]
        public string ActionType { get { return _ActionType; } set { _ActionType = value; } }
        [ConfigXMLFieldAttribute("horizontalAlignment")]
        public string HorizontalAlignment { get { return _HorizontalAlignment; } set { _HorizontalAlignment = value; } }

        [ConfigXMLFieldAttribute("minwidth")]
        public int MinWidth { get { return _minwidth; } set { _minwidth = value; } }
        [ConfigXMLFieldAttribute("minheight")]
        public int MinHeight { get { return _minheight; } set { _minheight = value; } }
        [ConfigXMLFieldAttribute("style")]
        public string Style { get; set; }
        /// <summary>
        /// Tag is keyed "tag" and starts as null.
        /// </summary>
        [ConfigXMLFieldAttribute("tag")]
        public string Tag { get { return _tag; } set { _tag = value; } }

    }



    [System.Serializable]
    public class StaticTextBlockDefinition : ControlDefinition
    {
        private string _FontWeight;
        private int _FontSize;
        private string _FieldWidth;
        /// <summary>
        /// Only FontWeight gets a default ("Normal"); FontSize stays 0 and _FieldWidth stays null
        /// until assigned.
        /// </summary>
        public StaticTextBlockDefinition() : base() { _FontWeight = "Normal"; }
        [ConfigXMLFieldAttribute("fontWeight")]
        public string FontWeight { get { return _FontWeight; } set { _FontWeight = value; } }
        [ConfigXMLFieldAttribute("fontSize")]
        public int FontSize { get { return _FontSize; } set { _FontSize = value; } }
        /// <summary>
        /// The getter replaces both null and empty with "600". Setting FieldWidth to "" therefore
        /// still reads "600", and only a non-empty string such as "450" is returned as stored.
        /// </summary>
        [ConfigXMLFieldAttribute("fieldWidth")]
        public string FieldWidth { get { if (string.IsNullOrEmpty(_FieldWidth)) return "600"; else return _FieldWidth; } set { _FieldWidth = value; } }

        /// <summary>
        /// TextWrapping has no default and reads null until assigned.
        /// </summary>
        [ConfigXMLFieldAttribute("textWrapping")]
        public string TextWrapping { get; set; }
    }

    [System.Serializable]
    public class ProgressBarDefinition : ControlDefinition
    {
        /// <summary>
        /// Minimum and Maximum both start at 0; they are stored independently as given.
        /// </summary>
        [ConfigXMLFieldAttribute("minimum")]
        public int Minimum { get; set; }
        [ConfigXMLFieldAttribute("maximum")]
        public int Maximum { get; set; }
        /// <summary>
        /// Foreground is a plain string with no default.
        /// </summary>
        [ConfigXMLFieldAttribute("foreground")]
        public string Foreground { get; set; }

        public ProgressBarDefinition()
            : base() { }
    }

    [System.Serializable]
    public class ImageDefinition : ControlDefinition
    {
        /// <summary>
        /// Sets the inherited NavigationEvent to false for every new image definition.
        /// </summary>
        public ImageDefinition() : base() { NavigationEvent = false; }
        [ConfigXMLFieldAttribute("imageSource")]
        public string ImageSource { get; set; }
    }

    [System.Serializable]
    public class ImageStateDefinition : ControlDefinition
    {
        [ConfigXMLFieldAttribute("defaultState")]
        public string DefaultState { get; set; }
        [ConfigXMLFieldAttribute("windowType")]
        public string WindowType { get; set; }
        /// <summary>
        /// Presets DefaultState to "Active" and sets the inherited Type member, not TypeOf as the
        /// other classes do, to "image".
        /// </summary>
        public ImageStateDefinition() : base()
        {
            DefaultState = "Active";
            Type = "image";
        }
    }

    [System.Serializable]
    public class PDQControlDefinition : ControlDefinition
    {
        public PDQControlDefinition() : base() { }
    }
    [System.Serializable]
    public class GroupBoxLayoutDefinition : ContainerDefinition
    {
        /// <summary>
        /// Writes the inherited members _Height, _Width, _left and _top directly, giving a new
        /// group box 200 height, 1000 width and 0 for left and top.
        /// </summary>
        public GroupBoxLayoutDefinition()
            : base()
        {
            _Height = 200;
            _Width = 1000;
            _left = 0;
            _top = 0;
        }
    }

    /// <summary>
    /// A configuration element for one grid row; its columns are its own child elements, read back
    /// through Columns.
    /// </summary>
    [System.Serializable]
    public class RowDefinition : ConfigurationElement
    {
        #region Properties
        //used to set visiblity of rows in the grid control.
        private string _enableIf = string.Empty;
        /// <summary>
        /// The initializer's -1 runs before the constructor body, which then stores 500, so a new
        /// row reports Height 500 and never -1 unless the value is set later.
        /// </summary>
        protected int _Height = -1;



        /// <summary>
        /// Builds a new list on each read, so adding to or removing from the returned list does not
        /// change Children.
        /// </summary>
        public List<ColumnDefinition> Columns
        {
            get
            {
                List<ColumnDefinition> elements = new List<ColumnDefinition>();
                // Keeps the order in which Children enumerates its elements, so column order
                // follows child order.
                foreach (IConfigurationElement element in Children)
                {
                    // A direct cast: any child that is not a ColumnDefinition throws
                    // InvalidCastException and no list is returned.
                    ColumnDefinition item = (ColumnDefinition)element;
                    elements.Add(item);
                }
                return elements;
            }
        }


        [ConfigXMLFieldAttribute("enableIf")]
        public string EnableIf { get { return _enableIf; } set { _enableIf = value; } }

        /// <summary>
        /// Keyed "height"; the setter stores any int, including values below zero.
        /// </summary>
        [ConfigXMLFieldAttribute("height")]
        public int Height { get { return _Height; } set { _Height = value; } }
        #endregion

        public RowDefinition() : base() { _Height = 500; }
    }

    [System.Serializable]
    public class ColumnDefinition : ConfigurationElement
    {
        [ConfigXMLFieldAttribute("width")]
        public int Width { get; set; }
        /// <summary>
        /// Each new column starts 800 wide, a value the "width" key can replace.
        /// </summary>
        public ColumnDefinition() : base() { Width = 800; }
    }

    /// <summary>
    /// Adds no members to WidgetDefinition.
    /// </summary>
    [System.Serializable]
    public class AlertWidgetDefinition : WidgetDefinition
    {
        public AlertWidgetDefinition() : base() { }
    }

    [System.Serializable]
    public class GridControlDefinition : ControlDefinition
    {
        /// <summary>
        /// Presets the same inherited members as GroupBoxLayoutDefinition, with 800 width in place
        /// of 1000; height 200, left 0 and top 0 are the same.
        /// </summary>
        public GridControlDefinition()
            : base()
        {

            _Height = 200;
            _Width = 800;
            _left = 0;
            _top = 0;
        }
    }
    /// <summary>
    /// Builds on WaveControlDefinition with no additions, so it inherits whatever the wave base
    /// sets.
    /// </summary>
    [System.Serializable]
    public class TextBlockDefinition : WaveControlDefinition
    {
        public TextBlockDefinition() : base() { }
    }


    [System.Serializable]
    public class PVAssignmentDefinition : ControlDefinition
    {
        [ConfigXMLFieldAttribute("controltype")]
        public string ControlType { get; set; }
        /// <summary>
        /// In this class HorizontalAlignment is a bool that starts false, unlike the string
        /// alignment properties elsewhere in the file.
        /// </summary>
        private bool _horizontalAlignment = false;
        [ConfigXMLFieldAttribute("horizontalAlignment")]
        public bool HorizontalAlignment { get { return _horizontalAlignment; } set { _horizontalAlignment = value; } }
        /// <summary>
        /// ConstantItemName and ControlType have no defaults and read null until assigned.
        /// </summary>
        [ConfigXMLFieldAttribute("constantItemName")]
        public string ConstantItemName { get; set; }
        public PVAssignmentDefinition() : base() { }
    }

    /// <summary>
    /// Class definition for WaveListBox Control
    /// </summary>
    [System.Serializable]
    public class WaveListBoxDefinition : WaveControlDefinition
    {
        /// <summary>
        /// WaveListBoxDefinition and WaveOptionSetDefinition add nothing beyond their wave base.
        /// </summary>
        public WaveListBoxDefinition() : base() { }
    }

    /// <summary>
    /// Class definition for WaveOptionSetBase Control
    /// </summary>
    [System.Serializable]
    public class WaveOptionSetDefinition : WaveControlDefinition
    {
        public WaveOptionSetDefinition() : base() { }
    }

    /// <summary>
    /// A configuration element with no members of its own.
    /// </summary>
    [System.Serializable]
    public class SubscribeItemDefinition : ConfigurationElement
    {
        public SubscribeItemDefinition() : base() { }
    }

    [System.Serializable]
    public class AlertGroupDefinition : WidgetDefinition
    {
        /// <summary>
        /// Holds two image-source strings for the active and inactive states; neither has a
        /// default.
        /// </summary>
        [ConfigXMLFieldAttribute("activeImageSource")]
        public string ActiveImageSource { get; set; }
        [ConfigXMLFieldAttribute("inActiveImageSource")]
        public string InActiveImageSource { get; set; }
        public AlertGroupDefinition() : base() { }
    }

    [System.Serializable]
    public class GaugeControlDefinition : ControlDefinition
    {
        /// <summary>
        /// The property is named GaugeType while its key is spelled "guageType", so the key string
        /// must match that spelling.
        /// </summary>
        [ConfigXMLFieldAttribute("guageType")]
        public string GaugeType { get; set; }
        /// <summary>
        /// The limit and range values are stored as strings, so this class does no numeric parsing
        /// or ordering of them.
        /// </summary>
        [ConfigXMLFieldAttribute("lowerLimit")]
        public string LowerLimit { get; set; }
        [ConfigXMLFieldAttribute("upperLimit")]
        public string UpperLimit { get; set; }
        [ConfigXMLFieldAttribute("optimalLow")]
        public string OptimalRangeLow { get; set; }
        [ConfigXMLFieldAttribute("optimalHigh")]
        public string OptimalRangeHigh { get; set; }
        /// <summary>
        /// The four radius values are ints that start at 0 when not assigned.
        /// </summary>
        [ConfigXMLFieldAttribute("radius")]
        public int Radius { get; set; }
        [ConfigXMLFieldAttribute("scaleRadius")]
        public int ScaleRadius { get; set; }
        [ConfigXMLFieldAttribute("scaleLabelRadius")]
        public int ScaleLabelRadius { get; set; }
        [ConfigXMLFieldAttribute("rangeIndicatorRadius")]
        public int RangeIndicatorRadius { get; set; }
        /// <summary>
        /// Each Lo/Hi source pairs with a matching color property below, one pair for each limit,
        /// fail and warm level on each side.
        /// </summary>
        [ConfigXMLFieldAttribute("loLimitSource")]
        public string LoLimitSource { get; set; }
        [ConfigXMLFieldAttribute("loFailSource")]
        public string LoFailSource { get; set; }
        [ConfigXMLFieldAttribute("loWarmSource")]
        public string LoWarmSource { get; set; }
        [ConfigXMLFieldAttribute("hiLimitSource")]
        public string HiLimitSource { get; set; }
        [ConfigXMLFieldAttribute("hiFailSource")]
        public string HiFailSource { get; set; }
        [ConfigXMLFieldAttribute("hiWarmSource")]
        public string HiWarmSource { get; set; }
        [ConfigXMLFieldAttribute("loLimitColor")]
        public string LoLimitColor { get; set; }
        [ConfigXMLFieldAttribute("loFailColor")]
        public string LoFailColor { get; set; }
        [ConfigXMLFieldAttribute("loWarmColor")]
        public string LoWarmColor { get; set; }
        [ConfigXMLFieldAttribute("hiWarmColor")]
        public string HiWarmColor { get; set; }
        [ConfigXMLFieldAttribute("hiFailColor")]
        public string HiFailColor { get; set; }
        [ConfigXMLFieldAttribute("hiLimitColor")]
        public string HiLimitColor { get; set; }
        public GaugeControlDefinition() : base() { }
    }

    /// <summary>
    /// Class definition for Table control
    /// </summary>
    [System.Serializable]
    public class TableLayoutDefinition : ControlDefinition
    {
        [ConfigXMLFieldAttribute("canUserReorderColumns")]
        public bool CanUserReorderColumns { get; set; }
        /// <summary>
        /// CanUserReorderColumns is set to false explicitly, the same value a bool has by default.
        /// </summary>
        public TableLayoutDefinition()
            : base()
        {
            CanUserReorderColumns = false;
        }
    }

    /// <summary>
    /// Class definition for TableHeader control
    /// </summary>
    [System.Serializable]
    public class TableHeaderDefinition : ControlDefinition
    {
        /// <summary>
        /// Name is preset to "Header"; a later assignment to Name replaces it.
        /// </summary>
        public TableHeaderDefinition()
            : base()
        {
            Name = "Header";
        }
    }

    /// <summary>
    /// Class definition for TableBodyDefinition control
    /// </summary>
    [System.Serializable]
    public class TableBodyDefinition : ControlDefinition
    {
        /// <summary>
        /// Name is preset to "Body", the same value TabBodyDefinition uses.
        /// </summary>
        public TableBodyDefinition()
            : base()
        {
            Name = "Body";
        }
    }

    /// <summary>
    /// Class definition for Column control
    /// </summary>
    [System.Serializable]
    public class TableColumnDefinition : ControlDefinition
    {
        /// <summary>
        /// Style and WidthType are plain strings with no defaults.
        /// </summary>
        [ConfigXMLFieldAttribute("style")]
        public string Style { get; set; }
        [ConfigXMLFieldAttribute("widthType")]
        public string WidthType { get; set; }
        public TableColumnDefinition() : base() { }
    }

    /// <summary>
    /// Class definition for Row control
    /// </summary>
    [System.Serializable]
    public class TableRowDefinition : ControlDefinition
    {
        public TableRowDefinition() : base() { }
    }

    [System.Serializable]
    public class TabWidgetDefinition : WidgetDefinition
    {
        public TabWidgetDefinition()
            : base() { }
    }

    [System.Serializable]
    public class TabControlDefinition : ControlDefinition
    {
        public TabControlDefinition()
            : base() { }
    }

    [System.Serializable]
    public class TabItemDefinition : ControlDefinition
    {

        [ConfigXMLFieldAttribute("headerTemplateStyle")]
        public bool HeaderTemplateStyle { get; set; }
        /// <summary>
        /// HeaderTemplateStyle is a bool, set to false in the constructor.
        /// </summary>
        public TabItemDefinition()
            : base() { HeaderTemplateStyle = false; }
    }

    /// <summary>
    /// Class definition for TabHeader control
    /// </summary>
    [System.Serializable]
    public class TabHeaderDefinition : ControlDefinition
    {
        /// <summary>
        /// Name is preset to "Header", as in TableHeaderDefinition.
        /// </summary>
        public TabHeaderDefinition()
            : base()
        {
            Name = "Header";
        }
    }

    /// <summary>
    /// Class definition for TabBody control
    /// </summary>
    [System.Serializable]
    public class TabBodyDefinition : ControlDefinition
    {
        public TabBodyDefinition()
            : base()
        {
            Name = "Body";
        }
    }
    /// <summary>
    /// A chart definition with the same 10-minute MinutesToShow default as GraphControlDefinition
    /// but a different fixed BackColor string; it derives from ControlDefinition, not
    /// WidgetDefinition.
    /// </summary>
    [System.Serializable]
    public class ChartControlDefinition : ControlDefinition
    {
        private int _MinutesToShow = 10;
        public ChartControlDefinition()
            : base()
        {
            // Runs after the ControlDefinition constructor, so this string replaces any BackColor
            // the base set.
            BackColor = "000000FF";
        }

        /// <summary>
        /// ChartLimit, LowerLimit, UpperLimit and Color are strings with no defaults.
        /// </summary>
        [ConfigXMLFieldAttribute("chartLimit")]
        public string ChartLimit { get; set; }
        [ConfigXMLFieldAttribute("minutesToShow")]
        public int MinutesToShow { get { return _MinutesToShow; } set { _MinutesToShow = value; } }

        [ConfigXMLFieldAttribute("lowerLimit")]
        public string LowerLimit { get; set; }
        [ConfigXMLFieldAttribute("upperLimit")]
        public string UpperLimit { get; set; }
        [ConfigXMLFieldAttribute("color")]
        public string Color { get; set; }
    }

    [System.Serializable]
    public class DataPointDefinition : ControlDefinition
    {
        public DataPointDefinition() : base() { }
    }
    /// <summary>
    /// Enumeration, Property and ListType are plain strings that read null until assigned.
    /// </summary>
    [System.Serializable]
    public class SelectFromListDefinition : ControlDefinition
    {
        [ConfigXMLFieldAttribute("enumeration")]
        public string Enumeration { get; set; }
        [ConfigXMLFieldAttribute("property")]
        public string Property { get; set; }
        [ConfigXMLFieldAttribute("listType")]
        public string ListType { get; set; }
        public SelectFromListDefinition()
            : base() { }

    }

    [System.Serializable]
    public class ImageStateInfoDefinition : ControlDefinition
    {
        [ConfigXMLFieldAttribute("imageSource")]
        public string ImageSource { get; set; }
        [ConfigXMLFieldAttribute("description")]
        public string Description { get; set; }
        /// <summary>
        /// Backing fields start as empty margin, "Bold" weight and no hyperlink.
        /// </summary>
        private string _Margin = string.Empty;
        private string _FontWeight = "Bold";
        private bool _IsHyperlink = false;
        [ConfigXMLFieldAttribute("margin")]
        public string Margin { get { if(string.IsNullOrEmpty(_Margin)){ return "5,0,3,0"; }else { return _Margin; } } set { _Margin = value; } }
        /// <summary>
        /// This property maps to the "fontWeight" attribute; it defaults to
        /// "Bold", unlike the "Normal" default of the static text block.
        /// </summary>
        [ConfigXMLFieldAttribute("fontWeight")]
        public string FontWeight { get { return _FontWeight; } set { _FontWeight = value; } }
        /// <summary>
        /// IsHyperlink starts false through its backing field.
        /// </summary>
        [ConfigXMLFieldAttribute("isHyperlink")]
        public bool IsHyperlink { get { return _IsHyperlink; } set { _IsHyperlink = value; } }
        public ImageStateInfoDefinition() : base() { }
    }

    [System.Serializable]
    public class MethodWidgetDefinition : WidgetDefinition
    {
        /// <summary>
        /// DefaultMethodPage and AbortMethodType are strings with no defaults.
        /// </summary>
        [ConfigXMLFieldAttribute("defaultMethodPage")]
        public string DefaultMethodPage { get; set; }

        [ConfigXMLFieldAttribute("abortMethodType")]
        public string AbortMethodType { get; set; }
        public MethodWidgetDefinition() : base() { }

    }

    [System.Serializable]
    public class MethodPageDefinition : ConfigurationElement
    {
        /// <summary>
        /// Links a method page to its neighbours by the names in NextPage and PreviousPage; the
        /// three flags start false.
        /// </summary>
        [ConfigXMLFieldAttribute("nextPage")]
        public string NextPage { get; set; }
        [ConfigXMLFieldAttribute("previousPage")]
        public string PreviousPage { get; set; }
        [ConfigXMLFieldAttribute("isLast")]
        public bool IsLast { get; set; }
        [ConfigXMLFieldAttribute("isCancelPage")]
        public bool IsCancelPage { get; set; }
        [ConfigXMLFieldAttribute("isConditionPage")]
        public bool IsConditionPage { get; set; }
        public MethodPageDefinition() : base() { }

    }

    /// <summary>
    /// A configuration element with no members of its own.
    /// </summary>
    [System.Serializable]
    public class MethodPagesDefinition : ConfigurationElement
    {
        public MethodPagesDefinition() : base() { }
    }

    [System.Serializable]
    public class AlertLinkDefinition : ConfigurationElement
    {
        /// <summary>
        /// The property is named WidgetLink but its key is "link".
        /// </summary>
        [ConfigXMLFieldAttribute("link")]
        public string WidgetLink { get; set; }
        [ConfigXMLFieldAttribute("description")]
        public string Description { get; set; }
        public AlertLinkDefinition() : base() { }
    }

    [System.Serializable]
    public class AlertConditionsDefinition : ConfigurationElement
    {
        public AlertConditionsDefinition() : base() { }
    }

    /// <summary>
    /// Builds on AlertDefinition instead of ConfigurationElement and adds no members.
    /// </summary>
    [System.Serializable]
    public class AlertConditionDefinition : AlertDefinition
    {
        public AlertConditionDefinition() : base() { }
    }


}
