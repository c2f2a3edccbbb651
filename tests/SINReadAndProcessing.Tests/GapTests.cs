using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace SINReadAndProcessing.Tests
{
    /// <summary>
    /// The parts that nothing joined and the slips mended with them, each through its job.
    /// </summary>
    public class GapTests
    {
        [Fact]
        public void SectionFactorsComeFromThePipeOrFromTheBeamSection()
        {
            FEModel model = Sample.Open(Sample.SamplePath).GetFEModel();

            double area = Math.PI / 4 * (0.3 * 0.3 - 0.28 * 0.28);
            double modulus = Math.PI / 64 * (Math.Pow(0.3, 4) - Math.Pow(0.28, 4)) / 0.15;
            double[] pipe = model.GetSAFAC(3);
            Assert.Equal(1 / area, pipe[0], 1e-3);
            Assert.Equal(1 / modulus, pipe[1], 1e-3);
            Assert.Equal(1 / modulus, pipe[2], 1e-3);
            Sample.Equal(new[] { 1 / 0.008, 1 / 6e-4, 1 / 2e-4 }, model.GetSAFAC(1));
        }

        [Fact]
        public void ElementsMapToTheirMembersAndMembersKnowTheirEnds()
        {
            FEModel model = Sample.Open(Sample.SamplePath).GetFEModel();

            Assert.Equal(new Dictionary<int, int> { { 1, 1 }, { 2, 2 }, { 3, 3 } }, model.Elmt_ISCON_Map);
            Assert.Equal(new Dictionary<int, int> { { 1, 1 }, { 2, 2 }, { 3, 3 } }, model.Elmt_ChildISCON_Map);
            Assert.Equal(new[] { 1, 2 }, model.ISCONMemberEnds[1]);
            Assert.Equal(new[] { 2, 3 }, model.ISCONMemberEnds[2]);
            Assert.Equal(new[] { 4, 3 }, model.ISCONMemberEnds[3]);
        }

        [Fact]
        public void StaticCombinationAsFirstCallGivesTheFactoredSums()
        {
            StaticAnalysis analysis = Sample.Open(Sample.SamplePath);

            IDictionary<int, double[,]> result = analysis.CombineElementForces(
                analysis.GetFEModel().GetALLElementForcesofResultcase(1), Combination("ULS", 1.35, 1.5), "NAME");

            Sample.Equal(new[] { -10.5, -45, 0, 0, 0, -180 }, Sample.Column(result[1], 2));
            Sample.Equal(new[] { 0, 0, 1.35 * 30 + 1.5 * 20, 0, 0, 0 }, Sample.Column(result[2], 2));
            Sample.Equal(new[] { -70.5, 0, 0, 0, 0, 0 }, Sample.Column(result[3], 0));
        }

        private static LoadCombination Combination(string name, double dead, double wind)
        {
            var combination = new LoadCombination(name);
            combination.LoadcaseFactor.Add("DEAD", dead);
            combination.LoadcaseFactor.Add("WIND", wind);
            return combination;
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

        [Fact]
        public void NewResultFileHoldsTheCombinedForcesUnderTheCombinationNames()
        {
            StaticAnalysis analysis = Sample.Open(Sample.SamplePath);
            LoadCombination uls = Combination("ULS", 1.35, 1.5);
            LoadCombination sls = Combination("SLS", 1.0, 1.0);
            IDictionary<int, double[,]> characteristic = analysis.GetFEModel().GetALLElementForcesofResultcase(1);
            var forces = new List<ElementForces>
            {
                new ElementForces("ULS", analysis.CombineElementForces(characteristic, uls, "NAME")),
                new ElementForces("SLS", analysis.CombineElementForces(characteristic, sls, "NAME")),
            };
            string folder = Sample.NewFolder();

            string one = analysis.CreateNewResultFile(1, folder, Sample.SamplePath, "one.SIF", forces.Take(1).ToList(), new List<LoadCombination> { uls });
            string two = analysis.CreateNewResultFile(1, folder, Sample.SamplePath, "two.SIF", forces, new List<LoadCombination> { uls, sls });

            FEModel first = Sample.Open(one).GetFEModel();
            Assert.Equal(new Dictionary<string, int> { { "ULS", 1 } }, first.LCNameIRESMap);
            Assert.Contains("     C1      ULS       J1  -1.050000e+001  -4.500000e+001", Listing(first, "ULS"));
            FEModel second = Sample.Open(two).GetFEModel();
            Assert.Equal(new Dictionary<string, int> { { "ULS", 1 }, { "SLS", 2 } }, second.LCNameIRESMap);
            Assert.Contains("     C1      ULS       J1  -1.050000e+001  -4.500000e+001", Listing(second, "ULS"));
            Assert.Contains("     C1      SLS       J1  -1.000000e+001  -3.000000e+001", Listing(second, "SLS"));
        }

        private static string Listing(FEModel model, string resultCase)
        {
            model.ExtractBeamEndForces();
            return Sample.Listing(model, new List<string> { "C1" }, new List<string> { resultCase }, false);
        }

        [Fact]
        public void ForcesAtTheFarEndOfAMemberAreThoseAtTheEndOfItsLastElement()
        {
            FEModel model = Sample.Open(Sample.SamplePath).GetFEModel();
            var lineLoads = new Dictionary<int, List<double[]>>();
            foreach (int element in model.GELMT.Keys) lineLoads.Add(element, model.GetIELNOLineLoadFromlistBELOAD1(element, 1));
            IDictionary<int, double[,]> endForces = model.GetALLElementForcesofResultcase(1);
            Func<double, double[]> at = rpos => Tools.GetBeamPositionalForces(2, rpos, 1, model.SCONCEPT, model.SCONMESH, model.GELMT,
                model.NODEXYZ, model.ECCBook, model.ElmtRef, model.ElmtGUNIV, endForces, lineLoads, new StreamWriter(Stream.Null));

            // B1 carries 10 kN/m over 6 m: the shear at its ends is 30 kN and its moment 45 kNm at mid-span.
            Sample.Equal(new double[] { 0, 0, 30, 0, 0, 0 }, at(1.0));
            Sample.Equal(new double[] { 0, 0, 0, 0, 45, 0 }, at(0.5));
        }

        [Fact]
        public void ModelWithoutResultNamesListsForcesUnderTheLoadCaseNumbers()
        {
            FEModel model = Sample.Open(Sample.Copy(new string[0], "TDRESREF")).GetFEModel();

            model.ExtractBeamEndForces();

            Assert.Equal(new[] { "RES_1", "RES_2" }, model.GetBeamEndForces().Keys.OrderBy(k => k));
            Sample.Equal(new double[] { 20, -30, 0, 0, 0, -120 }, Sample.Column(model.GetBeamEndForces()["RES_2"].EndForces[1], 2));
        }
    }
}
