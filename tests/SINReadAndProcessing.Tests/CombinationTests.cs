/*
 * Checks the two ways StaticAnalysis combines element forces. EqkLoadCombination is run with each
 * earthquake combination type and with bad case names. CombineElementForces is run with factored
 * DEAD and WIND on the sample model.
 */
using System.Collections.Generic;
using Xunit;

namespace SINReadAndProcessing.Tests
{
    public class CombinationTests
    {
        [Fact]
        public void EarthquakeCombinationFollowsEachTypeAndRefusesUnknownAndEigenmodeCases()
        {
            // Element 4 is non-structural; case 3 is an eigenmode named MODE1.
            StaticAnalysis analysis = Sample.Open(Sample.Copy(new[]
            {
                "GELMNT1 4 4 15 2 2 3", "RDRESREF 10 3 1 3 1 0 1 1 1 2.5", "TDRESREF 4 3 0 0", "  MODE1",
            }));
            var eqk = new Dictionary<int, double[,]>();
            foreach (int element in new[] { 1, 2, 3, 4 })
            {
                // Every component of every element's earthquake forces is 5, so each expected
                // value below is the static sum moved by 5.
                var forces = new double[6, 3];
                for (int i = 0; i < 6; i++) for (int j = 0; j < 3; j++) forces[i, j] = 5;
                eqk.Add(element, forces);
            }

            // DEAD + 2 WIND: axial force 10 in element 1 and -70 in element 3, shear Qy -60 in element 1.
            var expected = new Dictionary<string, double[]>
            {
                { "TENSION", new double[] { 15, -65, -65 } },
                { "COMPRESSION", new double[] { 5, -75, -65 } },
                { "MAXIMUM", new double[] { 15, -75, -65 } },
                { "LINEAR", new double[] { 15, -65, -55 } },
            };
            // The expectations give each type its own rule. LINEAR adds 5 to each value (10 to 15,
            // -70 to -65, -60 to -55). MAXIMUM moves every value away from zero (15, -75, -65).
            // TENSION adds 5 to the axial force but moves the shear away from zero. COMPRESSION
            // subtracts 5 from the axial force, giving 5 and -75.
            foreach (var type in expected)
            {
                IDictionary<int, double[,]> result = analysis.EqkLoadCombination(eqk, Combination(type.Key, "DEAD", "WIND"), "NAME");
                Sample.Equal(type.Value, new[] { result[1][0, 0], result[3][0, 0], result[1][1, 0] });
                // Element 4 has earthquake forces in the input but no entry in any result.
                Assert.False(result.ContainsKey(4));
            }

            Assert.Null(analysis.EqkLoadCombination(eqk, Combination("LINEAR", "DEAD", "NOPE"), "NAME"));
            // A case name that is missing, or one that names an eigenmode, makes the whole result
            // null rather than dropping that case.
            Assert.Null(analysis.EqkLoadCombination(eqk, Combination("LINEAR", "DEAD", "MODE1"), "NAME"));
        }

        /// <summary>
        /// Gives the first case factor 1, the second factor 2 and EQK factor 1. Calls that pass two
        /// numbers go to the double overload below.
        /// </summary>
        private static LoadCombination Combination(string type, string first, string second)
        {
            var combination = new LoadCombination("EQ");
            combination.EQKCombinationType = type;
            combination.LoadcaseFactor.Add(first, 1);
            combination.LoadcaseFactor.Add(second, 2);
            combination.LoadcaseFactor.Add("EQK", 1);
            return combination;
        }

        [Fact]
        public void StaticCombinationAsFirstCallGivesTheFactoredSums()
        {
            StaticAnalysis analysis = Sample.Open(Sample.SamplePath);

            IDictionary<int, double[,]> result = analysis.CombineElementForces(
                analysis.GetFEModel().GetALLElementForcesofResultcase(1), Combination("ULS", 1.35, 1.5), "NAME");

            Sample.Equal(new[] { -10.5, -45, 0, 0, 0, -180 }, Sample.Column(result[1], 2));
            // 1.35 * 30 + 1.5 * 20 = 40.5 + 30 = 70.5, the same magnitude as the axial force of
            // element 3 at end 1.
            Sample.Equal(new[] { 0, 0, 1.35 * 30 + 1.5 * 20, 0, 0, 0 }, Sample.Column(result[2], 2));
            Sample.Equal(new[] { -70.5, 0, 0, 0, 0, 0 }, Sample.Column(result[3], 0));
        }

        public static LoadCombination Combination(string name, double dead, double wind)
        {
            var combination = new LoadCombination(name);
            combination.LoadcaseFactor.Add("DEAD", dead);
            combination.LoadcaseFactor.Add("WIND", wind);
            return combination;
        }
    }
}
