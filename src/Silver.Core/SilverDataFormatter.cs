namespace Silver.Core
{
    /// <summary>
    /// The formats of a solution's dates, times and numbers
    /// </summary>
    public class SilverDataFormatter
    {
        public string SilverSolutionDateFormat { get; set; }

        public string SilverSolutionDateTimeFormat { get; set; }

        public string SilverSolutionTimeFormat { get; set; }

        public string SilverSolutionFloatFormat { get; set; }
    }
}
