using System.Collections.Generic;

namespace SINReadAndProcessing
{
    /// <summary>
    /// A response spectrum from CREATE EARTHQUAKE-SPECTRUM: the periods (or frequencies) and the
    /// spectrum value at each.
    /// </summary>
    public class EarthquakeSpectrumUser
    {
        public string Name { get; set; }
        public string FunctionType { get; set; }
        public string PeriodType { get; set; }
        public List<double> Period { get; set; }
        public List<double> Spectrum { get; set; }

        public EarthquakeSpectrumUser(string name, string functionType, string periodType)
        {
            Name = name;
            FunctionType = functionType;
            PeriodType = periodType;
            Period = new List<double>();
            Spectrum = new List<double>();
        }
    }
}
