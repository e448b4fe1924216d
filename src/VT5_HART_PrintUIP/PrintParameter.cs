/*
 * Pairs a parameter name with its value as text.
 */
namespace VT5_HART_PrintUIP
{
    public class PrintParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
