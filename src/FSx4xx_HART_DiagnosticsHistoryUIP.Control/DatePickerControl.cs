namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    using System.Reflection;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// DatePicker Control
    /// </summary>
    public class DatePickerControl : DatePicker
    {
        /// <summary>
        /// reference to the TextBox contained within this DatePickerControl
        /// </summary>
        public DatePickerTextBox TextBox;

        /// <summary>
        ///  Update on Render
        /// </summary>
        ///  <param name="drawingContext">drawingContext</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // DatePicker keeps its text box in the private field "_textBox"; if reflection finds
            // no such field, TextBox stays null.
            FieldInfo textBoxFieldInfo = typeof(DatePicker).GetField("_textBox", BindingFlags.Instance | BindingFlags.NonPublic);

            if (textBoxFieldInfo != null)
            {
                // This runs on every render, so TextBox is null until the first render.
                this.TextBox = (DatePickerTextBox)textBoxFieldInfo.GetValue(this);

                // Watermark is not public on DatePickerTextBox and has to be set through
                // reflection.
                PropertyInfo watermarkPropertyInfo = typeof(DatePickerTextBox).GetProperty("Watermark", BindingFlags.Instance | BindingFlags.NonPublic);
                if (watermarkPropertyInfo != null)
                {
                    /* This to avoid displaying default text "mm/dd/yyyy" */
                    watermarkPropertyInfo.SetValue(this.TextBox, string.Empty, null);
                }
            }
        }
    }
}
