/*
 * Carries the completion percentage of a read, starting at zero.
 */
namespace VT5_HART_PrintUIP
{
    public class ProgressReportModel
    {
        public int PercentageComplete { get; set; } = 0;
    }
}
