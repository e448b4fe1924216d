// Stand-in for the maker's control and enumeration definitions (namespace uFdiUIP.Core.Common): the elements of a
// package's UI and device configuration that the controls are built from.
namespace uFdiUIP.Core.Common
{
    using System;
    using System.Linq;
    using uFdiUIP.Core.Configuration;

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel,
        CANCEL = Cancel,
        Yes,
        YES = Yes,
        No,
        NO = No
    }

    public enum MessageButtons
    {
        OK,
        YESNO,
        YesNoCancel
    }

    public enum MessageType
    {
        Information,
        INFORMATION = Information,
        Question,
        QUESTION = Question,
        Warning,
        Exclamation,
        Error,
        ERROR = Error
    }

    /// <summary>A control of a widget: which control (TypeOf, the control dictionary key), its data item, label and layout.</summary>
    [Serializable]
    public class ControlDefinition : ConfigurationElement
    {
        protected int _Height = -1;
        protected int _Width = -1;
        protected int _left;
        protected int _top;

        public ControlDefinition()
        {
            Enabled = true;
            Visible = true;
            MinWidth = -1;
            MaxWidth = -1;
            MinHeight = -1;
        }

        [ConfigXMLField("typeOf")]
        public string TypeOf { get; set; }

        [ConfigXMLField("labelItem")]
        public string LabelItem { get; set; }

        [ConfigXMLField("prefixLabel")]
        public string PrefixLabel { get; set; }

        [ConfigXMLField("description")]
        public string Description { get; set; }

        [ConfigXMLField("dataItem")]
        public string DataItem { get; set; }

        [ConfigXMLField("value")]
        public string Value { get; set; }

        [ConfigXMLField("unitItem")]
        public string UnitItem { get; set; }

        [ConfigXMLField("showUnit")]
        public bool ShowUnit { get; set; }

        [ConfigXMLField("includeIf")]
        public string IncludeIf { get; set; }

        [ConfigXMLField("enableIf")]
        public string EnableIf { get; set; }

        [ConfigXMLField("access")]
        public string Access { get; set; }

        [ConfigXMLField("enabled")]
        public bool Enabled { get; set; }

        [ConfigXMLField("visible")]
        public bool Visible { get; set; }

        [ConfigXMLField("width")]
        public int Width { get { return _Width; } set { _Width = value; } }

        [ConfigXMLField("height")]
        public int Height { get { return _Height; } set { _Height = value; } }

        [ConfigXMLField("left")]
        public int Left { get { return _left; } set { _left = value; } }

        [ConfigXMLField("top")]
        public int Top { get { return _top; } set { _top = value; } }

        [ConfigXMLField("minWidth")]
        public int MinWidth { get; set; }

        [ConfigXMLField("maxWidth")]
        public int MaxWidth { get; set; }

        [ConfigXMLField("minHeight")]
        public int MinHeight { get; set; }

        [ConfigXMLField("margin")]
        public string Margin { get; set; }

        [ConfigXMLField("horizontalAlignment")]
        public string HorizontalAlignment { get; set; }

        [ConfigXMLField("verticalAlignment")]
        public string VerticalAlignment { get; set; }

        [ConfigXMLField("background")]
        public string Background { get; set; }

        [ConfigXMLField("backColor")]
        public string BackColor { get; set; }

        [ConfigXMLField("dock")]
        public string Dock { get; set; }

        [ConfigXMLField("displayFormat")]
        public string DisplayFormat { get; set; }

        [ConfigXMLField("formatter")]
        public string Formatter { get; set; }

        [ConfigXMLField("isDefault")]
        public bool IsDefault { get; set; }

        [ConfigXMLField("isDynamic")]
        public bool IsDynamic { get; set; }

        [ConfigXMLField("autoWrite")]
        public bool AutoWrite { get; set; }

        [ConfigXMLField("navigationEvent")]
        public bool NavigationEvent { get; set; }

        /// <summary>Grid layout: empty columns before the control, columns it spans, empty columns after it, and whether it ends its row.</summary>
        [ConfigXMLField("prepend")]
        public int Prepend { get; set; }

        [ConfigXMLField("span")]
        public int Span { get; set; } = 1;

        [ConfigXMLField("append")]
        public int Append { get; set; }

        [ConfigXMLField("isLast")]
        public bool IsLast { get; set; }
    }

    /// <summary>A control that lays out child controls.</summary>
    [Serializable]
    public class LayoutDefinition : ControlDefinition
    {
    }

    /// <summary>One entry of an enumeration: its value, label and what it may show or open.</summary>
    [Serializable]
    public class EnumItemDefinition : ConfigurationElement
    {
        [ConfigXMLField("value")]
        public string Value { get; set; }

        [ConfigXMLField("prefixLabel")]
        public string PrefixLabel { get; set; }

        [ConfigXMLField("delimiter")]
        public string Delimiter { get; set; }

        [ConfigXMLField("includeIf")]
        public string IncludeIf { get; set; }

        [ConfigXMLField("imageSource")]
        public string ImageSource { get; set; }

        [ConfigXMLField("navigationWidget")]
        public string NavigationWidget { get; set; }

        [ConfigXMLField("specialEnumName")]
        public string SpecialEnumName { get; set; }
    }

    /// <summary>An enumeration of the device configuration; its children are EnumItemDefinitions.</summary>
    [Serializable]
    public class EnumerationDefinition : ConfigurationElement
    {
        [ConfigXMLField("rememberableItem")]
        public string RememberableItem { get; set; }

        public EnumItemDefinition GetItemMatchingValue(string value)
        {
            return Children.OfType<EnumItemDefinition>().FirstOrDefault(i => i.Value == value);
        }

        public EnumItemDefinition GetItemMatchingName(string name)
        {
            return Children.OfType<EnumItemDefinition>().FirstOrDefault(i => i.Name == name);
        }
    }
}
