using System;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Delegate CloseEventDelegate which is associated with closing the dialog.
    /// </summary>
    public delegate void CloseEventDelegate();

    /// <summary>
    /// Delegate CloseOverlayEventHandler which is associated with close overlay event.
    /// </summary>
    /// <param sender="sender">Object of localenum indicating which overlay to close.</param>
    public delegate void CloseOverlayEventHandler(Object sender);

    /// <summary>
    /// Delegate OverlayFinishMethodEventHandler which is associated with finish widget.
    /// </summary>
    /// <param sender="sender">Object of localenum.</param>
    public delegate void OverlayFinishMethodEventHandler(Object sender, uFdiUIP.Core.UI.IMethodPage currentPage);
    /// <summary>
    /// Delegate for closing a method overlay; the argument is passed through untyped.
    /// </summary>
    public delegate void CloseMethodOverlayEventHandler(Object sender);

    /// <summary>
    /// Delegate SelectionChangedDelegate which is associated with Tab Selection change event.
    /// </summary>
    /// <param name="sender">Instance of selectedchangedsender as sender.</param>
    /// <param name="e">Instance of selectionchangedeventargs.</param>
    public delegate void SelectionChangedDelegate(object sender, System.Windows.Controls.SelectionChangedEventArgs e);

    /// <summary>
    /// This enum lists the ways that a label can be aligned horizontally and vertically, 
    /// denoted as <align, valign> tuples in element schema.
    /// </summary>
    public struct Alignments
    {
        /// <summary>
        /// The text is centered or centered-justified between Left and Right horizontal margins and between Bottom and Top vertical margins. 
        /// Attempts to center the text exactly in the middle of its container. 
        /// If there is a boundary, the text will not clip to the boundary after centering. 
        /// The text <i>will</i> clip if there are more lines of text than can fit in the vertical boundary.
        /// </summary>
        public const string Center = "center";

        /// <summary>
        /// The text is aligned along the left margin of the container. 
        /// </summary>
        public const string Left = "left";

        /// <summary>
        /// The text is aligned along the right margin of the container. 
        /// </summary>
        public const string Right = "right";

        /// <summary>
        /// The text is resized to fit horizontally and vertically within the container. Attempts to retain the aspect ratio.
        /// </summary>
        public const string Stretch = "stretch";

        /// <summary>
        /// The text is aligned along the bottom margin of the container.
        /// </summary>
        public const string Bottom = "bottom";

        /// <summary>
        /// The text is aligned along the top margin of the container.
        /// </summary>
        public const string Top = "top";


        /// <summary>
        /// Justifies the text between the horizontal boundaries of the given container.
        /// </summary>
        public const string Justify = "justify";
    }


    /// <summary>
    /// Border styles for classic-looking controls; None is zero and is the default value.
    /// </summary>
    public enum ClassicBorderStyle
    {
        None,
        Raised,
        RaisedPressed,
        RaisedFocused,
        Sunken,
        Etched,
        HorizontalLine,
        VerticalLine,
        TabRight,
        TabTop,
        TabLeft,
        TabBottom,
        ThinRaised,
        ThinPressed,
        AltRaised,
        AltPressed,
        RadioButton
    }

    /// <summary>
    /// Direction of one spin step on a spin control.
    /// </summary>
    public enum SpinDirection
    {
        Increase,
        Decrease
    }

    /// <summary>
    /// Display styles for a control.
    /// </summary>
    public enum ControlStyle
    {
        Wave,
        Line,
        TextUnit,
        Plain
    };

    /// <summary>
    /// Font weight names kept as strings, matching WPF FontWeight names so they can be converted by
    /// name.
    /// </summary>
    public struct FontWeights
    {
        public const string Normal = "Normal";
        public const string SemiBold = "SemiBold";
        public const string Bold = "Bold";
    };

    /// <summary>
    /// Image state names; Method is lower case unlike the others, so string comparisons against it
    /// must match that case.
    /// </summary>
    public struct ImageStateConstants
    {
        public const string Good = "Good";
        public const string Polled = "Polled";
        public const string Burst = "Burst";
        public const string Method = "method";
    };

    /// <summary>
    /// This struct defines the images for the widgets
    /// </summary>
    public struct Images
    {
        /// <summary>
        /// The Bad image.
        /// </summary>
        public const string Bad = "Bad.gif";

        /// <summary>
        /// The Degraded image.
        /// </summary>
        public const string Degraded = "Degraded.gif";

        /// <summary>
        /// The Simulated image.
        /// </summary>
        public const string Simulated = "Simulated.gif";

        /// <summary>
        /// The Good image.
        /// </summary>
        public const string Good = "Good.gif";
    };


    /// <summary>
    /// This struct defines the different orientation Types for the widgets
    /// </summary>
    public struct OrientationType
    {
        /// <summary>
        /// The Vertical.
        /// </summary>
        public const string Vertical = "Vertical";

        /// <summary>
        /// The Horizontal.
        /// </summary>
        public const string Horizontal = "Horizontal";
    };

    /// <summary>
    /// This struct defines the different Storage Types for the widgets
    /// </summary>
    public struct StorageType
    {
        /// <summary>
        /// The Static.
        /// </summary>
        public const string Static = "Static";

        /// <summary>
        /// The Dynamic.
        /// </summary>
        public const string Dynamic = "Dynamic";
    };

    /// <summary>
    /// This struct defines the Allowed Text Alignments
    /// </summary>
    public struct TextAlignments
    {
        /// <summary>
        /// The Left text alignment.
        /// </summary>
        public const string Left = "Left";

        /// <summary>
        /// The Right text alignment.
        /// </summary>
        public const string Right = "Right";
    };

    /// <summary>
    /// This struct defines the Allowed Variable Limits Types
    /// </summary>
    public struct VariableLimitsType
    {
        /// <summary>
        /// The Dynamic limit type, which will continuously update.
        /// </summary>
        public const string Dynamic = "Dynamic";

        /// <summary>
        /// The Static limit type.
        /// </summary>
        public const string Static = "Static";
    };

    /// <summary>
    /// Flags so both directions can be allowed at once: Increase | Decrease is 3, and None (0)
    /// blocks spinning.
    /// </summary>
    [Flags]
    public enum ValidSpinDirections
    {
        None = 0x00,
        Increase = 0x01,
        Decrease = 0x02
    }

    /// <summary>
    /// Parts a date or time string can be split into when formatting or editing; Other covers
    /// separators and literal text.
    /// </summary>
    public enum DateTimePart
    {
        Day,
        DayName,
        AmPmDesignator,
        Millisecond,
        Hour12,
        Hour24,
        Minute,
        Month,
        MonthName,
        Other,
        Period,
        TimeZone,
        Second,
        Year
    }
    /// <summary>
    /// Standard .NET date and time format kinds; Custom means a caller-supplied pattern is used
    /// instead.
    /// </summary>
    public enum DateTimeFormat
    {
        Custom,
        FullDateTime,
        LongDate,
        LongTime,
        MonthDay,
        RFC1123,
        ShortDate,
        ShortTime,
        SortableDateTime,
        UniversalSortableDateTime,
        YearMonth
    }
}
