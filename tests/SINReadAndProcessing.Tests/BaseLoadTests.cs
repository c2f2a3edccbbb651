using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace SINReadAndProcessing.Tests
{
    public class BaseLoadTests
    {
        /// <summary>
        /// 10 kN down at support J1 in case 1, and case 3 COMB1 = case 1 + case 2, a stored
        /// combination with forces but no loads of its own.
        /// </summary>
        public static IEnumerable<string> CombinationCase
        {
            get
            {
                return new[]
                {
                    "BNLOAD 1 0 0 0 1 6 0 0 -10 0 0 0",
                    "RDRESREF 7 3 1 3 100 0 0",
                    "TDRESREF 4 3 0 0",
                    "  COMB1",
                    "RDRESCMB 10 3 0 2 1 1 0 2 1 0",
                    "RVFORCES 23 3 1 1 15  -10 -30 0 0 0 0  -10 -30 0 0 0 -60  -10 -30 0 0 0 -120",
                    "RVFORCES 23 3 2 2 15  0 0 -10 0 120 0  0 0 20 0 105 0  0 0 50 0 0 0",
                    "RVFORCES 23 3 3 3 15  -50 0 0 0 0 0  -50 0 0 0 0 0  -50 0 0 0 0 0",
                };
            }
        }

        [Fact]
        public void BaseLoadsSumTheSupportReactionsLessTheLoadsAtTheSupports()
        {
            StaticAnalysis analysis = Sample.Open(Sample.Copy(CombinationCase));
            analysis.GetFEModel().ExtractALLBeam15Forces();

            double[,] bsld = analysis.GetBSLD(false);

            Assert.Equal(bsld, analysis.GetBSLD(true));
            // 60 kN on the beam and 10 kN at J1; the reaction of 30 kN at J4, 6 m from the origin.
            Sample.Equal(new double[] { 0, 0, 70, 0, -180, 0 }, Sample.Row(bsld, 1));
            // 30 kN at J2, 4 m up.
            Sample.Equal(new double[] { -30, 0, 0, 0, -120, 0 }, Sample.Row(bsld, 2));
            Sample.Equal(new double[] { -30, 0, 70, 0, -300, 0 }, Sample.Row(bsld, 3));
            double[,] maximum = analysis.GetMaxBaseLoad(bsld, 1, 3);
            Sample.Equal(new double[] { -30, 0, 70, 0, -300, 0 }, Sample.Column(maximum, 0));
            Sample.Equal(new double[] { 2, 0, 1, 0, 3, 0 }, Sample.Column(maximum, 1));
        }

        [Fact]
        public void TimeSeriesOfLocalCasesAndTheirExtremes()
        {
            StaticAnalysis analysis = Sample.Open(Sample.Copy(LocalCases));
            analysis.GetFEModel().ExtractALLBeam15Forces();

            double[,] values = analysis.GetTimeSeries_of_ForceComponent(1);

            Sample.Equal(new double[6], Sample.Row(values, 1));
            Sample.Equal(new double[] { 0, -30, 0, 0, 0, 0 }, Sample.Row(values, 3));
            Sample.Equal(new double[] { 20, 0, 30, 120, 0, 0 }, Sample.Row(values, 4));
            double[,] maximum = analysis.GetMaxComponent(values, 1, 4);
            Sample.Equal(new double[] { 20, -30, 30, 120, 0, 0 }, Sample.Column(maximum, 0));
            Sample.Equal(new double[] { 4, 3, 4, 4, 0, 0 }, Sample.Column(maximum, 1));
            // The third target matches no case and falls back to the maximum's case; the fifth is zero.
            int[,] extreme = analysis.FindExtremeRes(5, 2, values, new double[] { 20, -30, 999, 120, 0 }, maximum, new[] { 0.01, 0.01, 0.01, 0.01, 0.01 });
            Assert.Equal(new int[,] { { 4, 0 }, { 0, 0 }, { 3, 1 }, { 0, 0 }, { 4, 2 }, { 0, 0 }, { 4, 3 }, { 0, 0 }, { 0, 4 }, { 0, 0 } }, extreme);

            // Local case 5 holds no forces: element 1 gets a zero row in it.
            StaticAnalysis partial = Sample.Open(Sample.Copy(LocalCases.Concat(new[] { "RDRESREF 7 5 1 5 3 0 0" })));
            partial.GetFEModel().ExtractALLBeam15Forces();
            Dictionary<int, double[,]> maxima;
            IDictionary<int, double[,]> series = partial.GetTimeSeries_and_Maximum(new List<int> { 1 }, 3, 5, out maxima);
            Sample.Equal(new double[6], Sample.Row(series[1], 5));
            Sample.Equal(new double[] { 20, -30, 30, 120, 0, 0 }, Sample.Column(maxima[1], 0));

            double[,] bsld = new double[5, 6];
            for (int i = 0; i < 5; i++) for (int j = 0; j < 6; j++) bsld[i, j] = 1;
            // Batches of two records: the two static cases, then the two local ones, then none.
            List<int>[] batches = analysis.SplitLoadCases(4, 2, ref bsld);
            Assert.Equal(new[] { new List<int>(), new List<int> { 3, 4 }, new List<int>() }, batches);
            Sample.Equal(new double[] { 1, 1, 1, 1, 1, 1 }, Sample.Row(bsld, 2));
            Sample.Equal(new double[] { 1, 0, 0, 0, 0, 0 }, Sample.Row(bsld, 4));
        }

        [Fact]
        public void SimulationOfLocalCasesFindsTheMaximaInTheFile()
        {
            string path = Sample.Copy(LocalCases);
            var maximumForces = new Dictionary<int, Dictionary<int, double[,]>>();
            var valuesForces = new Dictionary<int, Dictionary<int, double[,]>>();
            var valuesBSLD = new Dictionary<int, double[,]>();
            var maximumBSLD = new Dictionary<int, double[,]>();
            var models = new Dictionary<int, FEModel>();

            Tools.ProcessSimulation(Path.GetDirectoryName(path), path, 7, new List<string> { "C1" }, 1,
                new StreamWriter(Stream.Null), ref maximumForces, ref valuesForces, ref valuesBSLD, ref maximumBSLD, ref models);

            // Element 1 in case 3 (the dead load) and case 4 (the wind load): tension, compression,
            // the shear and the moment resultants, torque.
            Sample.Equal(new double[] { 0, -30, 0, 0, 0, 0 }, Sample.Row(valuesForces[1][7], 3));
            Sample.Equal(new double[] { 20, 0, 30, 120, 0, 0 }, Sample.Row(valuesForces[1][7], 4));
            Sample.Equal(new double[] { 20, -30, 30, 120, 0, 0 }, Sample.Column(maximumForces[1][7], 0));
            Sample.Equal(new double[] { 4, 3, 4, 4, 3, 3 }, Sample.Column(maximumForces[1][7], 1));
            Sample.Equal(new double[] { 0, 0, 60, 0, -180, 0 }, Sample.Row(valuesBSLD[7], 3));
            Sample.Equal(new double[] { -30, 0, 0, 0, -120, 0 }, Sample.Row(valuesBSLD[7], 4));
            Sample.Equal(new double[] { -30, 0, 60, 0, -180, 0 }, Sample.Column(maximumBSLD[7], 0));
            Sample.Equal(new double[] { 4, 3, 3, 3, 3, 3 }, Sample.Column(maximumBSLD[7], 1));
        }

        /// <summary>
        /// Local cases 3 and 4 carrying the forces of cases 1 and 2.
        /// </summary>
        public static IEnumerable<string> LocalCases
        {
            get
            {
                return new[] { "RDRESREF 7 3 1 3 3 0 0", "RDRESREF 7 4 1 4 3 0 0" }
                    .Concat(Sample.ForcesOfCase(1, 3)).Concat(Sample.ForcesOfCase(2, 4));
            }
        }
    }
}
