using System.Collections.Generic;

namespace SINReadAndProcessing
{
    /// <summary>
    /// The end forces of the beam elements for one result case, keyed by element: a 6x3 array of
    /// N, Qy, Qz, Mx, My, Mz at end 1, the midpoint and end 2.
    /// </summary>
    public class ElementForces
    {
        public string ResultCaseName { get; set; }
        public IDictionary<int, double[,]> EndForces { get; set; }
        public int IRES { get; set; }

        public ElementForces(string resultCaseName, IDictionary<int, double[,]> endForces)
        {
            ResultCaseName = resultCaseName;
            EndForces = endForces;
        }
    }
}
