/*
 * Shows a label, a value text and a unit in a grid, laid out according to the kind of definition
 * the control receives. Initialize runs after construction. It applies the localized labels, hides
 * the unit when ShowUnit is false, picks a layout style from the definition's type, applies
 * margins and that layout, and subscribes to language changes so the labels are reapplied. Dispose
 * removes that subscription and releases the three named text blocks.
 */
using System.Windows;
using System.Windows.Controls;
using uFdiUIP.Core.Localization;

// {GeMS:BEGIN:Usings}
// {GeMS:END:Usings}

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Interaction logic for LabelControl.xaml
    /// </summary>
    public partial class LabelControl : DataControl
    {
        public LabelControl()
        {
            // {GeMS:BEGIN:LabelControl-Constructor}
            InitializeComponent();
            // {GeMS:END:LabelControl-Constructor}
        }

        public override void Initialize()
        {
            // {GeMS:BEGIN:LabelControl-Initialize}
            // Always call parent Initialize method first!
            base.Initialize();

            // A missing definition stops setup here, before any layout, event subscription or
            // DataContext assignment takes place.
            if (Definition == null)
            {
                _Log.Error("LabelControl:: Initialize : Failed to initialize. Definition is Null");
                return;
            }

            // Set labels
            ApplyLabels();

            // When ShowUnit is true, the unit keeps its current visibility. ApplyControlState
            // leaves the unit's visibility as set here.
            txtblk_Unit.Visibility = Definition.ShowUnit ? txtblk_Unit.Visibility : Visibility.Collapsed;

            // Define Properties
            SetDefinitionType();

            // Set control margin
            SetMargin(Definition);

            // Set control state
            ApplyControlState();

            //Set label width
            txtblk_Label.Width = Definition.Width != -1 ? Definition.Width : txtblk_Label.Width;

            // Register Device Event Handler
            if (Device.ResourceProvider != null)
            {
                // The provider holds a reference to this control through the handler until Dispose
                // removes it.
                Device.ResourceProvider.LanguageChanged += OnLanguageChanged;
            }

            // Bindings then resolve against the control's own properties.
            DataContext = this;
            // {GeMS:END:LabelControl-Initialize}
        }

        private void OnLanguageChanged(string culture)
        {
            // {GeMS:BEGIN:LabelControl-OnLanguageChanged}
            ApplyLabels();
            // {GeMS:END:LabelControl-OnLanguageChanged}
        }

        private void SetDefinitionType()
        {
            // If the definition matches none of the three types, ControlType keeps whatever value
            // it already had.
            if (Definition is LabelDefinition)
            {
                ControlType = ControlStyle.Plain;
                LabelDefinition def = Definition as LabelDefinition;
                // For plain labels, the margin is set a second time, here with the definition
                // typed as LabelDefinition, after the general call in Initialize.
                SetMargin(def);
            }
            else if (Definition is LineLabelDefinition)
            {
                ControlType = ControlStyle.Line;
            }
            else if (Definition is WaveLabelDefinition)
            {
                ControlType = ControlStyle.Wave;
            }
        }

        protected override void ApplyControlState()
        {
            // Any other ControlType value leaves the grid positions as they already are.
            switch (ControlType)
            {
                case ControlStyle.Line:
                    SetLineStyle();
                    break;
                case ControlStyle.Wave:
                    SetWaveStyle();
                    break;
                case ControlStyle.Plain:
                    SetPlainStyle();
                    break;
            }
        }

        private void SetWaveStyle()
        {
            // Wave layout puts the label alone on row 0 across all three columns, with the text in
            // column 0 and the unit in column 1 of row 1 beneath it.
            Grid.SetRow(txtblk_Label, 0);
            Grid.SetColumn(txtblk_Label, 0);
            Grid.SetColumnSpan(txtblk_Label, 3);

            Grid.SetColumn(txtblk_Text, 0);
            Grid.SetRow(txtblk_Text, 1);
            Grid.SetColumn(txtblk_Unit, 1);
            Grid.SetRow(txtblk_Unit, 1);
        }

        private void SetLineStyle()
        {
            // Line layout keeps everything on row 0, with the text in column 1 and the unit in
            // column 2. The label's cell is not changed.
            Grid.SetColumn(txtblk_Text, 1);
            Grid.SetRow(txtblk_Text, 0);
            Grid.SetColumn(txtblk_Unit, 2);
            Grid.SetRow(txtblk_Unit, 0);
        }

        private void SetPlainStyle()
        {
            // Plain style moves nothing in the grid. It only makes the label and text visible and
            // leaves the unit's visibility as Initialize set it.
            txtblk_Label.Visibility = txtblk_Text.Visibility = Visibility.Visible;
        }

        protected override void Dispose(bool disposable)
        {
            // {GeMS:BEGIN:LabelControl-Dispose}
            if (disposable)
            {
                // Unregister from localization event
                if (Device.ResourceProvider != null)
                {
                    Device.ResourceProvider.LanguageChanged -= OnLanguageChanged;
                }

                // Set reference to null
                UnregisterName(nameof(txtblk_Label));
                // Each name is unregistered before its field is nulled, so the name scope drops
                // its reference as well.
                txtblk_Label = null;

                UnregisterName(nameof(txtblk_Text));
                txtblk_Text = null;

                UnregisterName(nameof(txtblk_Unit));
                txtblk_Unit = null;
            }

            // Always call parent dispose method as last!
            base.Dispose(disposable);
            // {GeMS:END:LabelControl-Dispose}
        }
    }
}
