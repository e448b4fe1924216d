// Stand-in for the maker's value formatters (namespace uFdiUIP.Core.Formatters): the HART date bytes
// (day, month, year - 1900) as calendar values.
namespace uFdiUIP.Core.Formatters
{
    public class DeviceDateTimeFormatter
    {
        public int DayFormatter(byte day)
        {
            return day;
        }

        public int MonthFormatter(byte month)
        {
            return month;
        }

        /// <summary>The year byte counts from 1900.</summary>
        public int YearFormatter(byte year)
        {
            return 1900 + year;
        }
    }
}
