using System.Collections.Generic;

namespace SINReadAndProcessing
{
    /// <summary>
    /// A load combination from CREATE LOAD-COMBINATION: its option (STATIC or EARTHQUAKE), its
    /// earthquake combination type and the factor of each load case.
    /// </summary>
    public class LoadCombination
    {
        public string Name { get; set; }
        public string Option { get; set; }
        public string EQKCombinationType { get; set; }
        public IDictionary<string, double> LoadcaseFactor { get; set; }

        public LoadCombination(string name)
        {
            Name = name;
            LoadcaseFactor = new Dictionary<string, double>();
        }
    }
}
