/*
 * Holds a header, a group name and the name-value parameters shown under them.
 */
using System.Collections.ObjectModel;

namespace VT5_HART_PrintUIP
{
    public class ParameterGroup
    {
        public string Header { get; set; }
        public string Group { get; set; }
        public ObservableCollection<PrintParameter> PrintParameters { get; set; }
    }
}
