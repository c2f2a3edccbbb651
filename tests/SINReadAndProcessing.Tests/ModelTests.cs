/*
 * Checks what opening the sample frame puts into the FEModel: elements, nodes, supports, member
 * and load case names, joints and units. It also checks the member force and load case listings,
 * unit factors, section factors, element-to-member maps, and copies of the sample with record
 * types left out. Most tests open the model through Sample and read the FEModel from it; the
 * listing tests extract end forces first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DNV.Sesam.SifApi.Core;
using DNV.Sesam.SifApi.IO;
using Xunit;

namespace SINReadAndProcessing.Tests
{
    public class ModelTests
    {
        [Fact]
        public void OpenSifModelReadsTheSampleAndRefusesAMissingFile()
        {
            FEModel model = Sample.Open(Sample.SamplePath).GetFEModel();

            Assert.Equal(new[] { 1, 2, 3 }, model.GELMT.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 3, 15, 2, 4, 3 }, model.GELMT[3].Take(5));
            Assert.Equal(new[] { 6.0, 0, 4 }, model.NODEXYZ[3]);
            Assert.Equal(new List<int> { 1, 4 }, model.SupportNodes);
            // A boundary record whose codes are all free makes no support.
            Assert.Equal(new List<int> { 1, 4 }, Sample.Open(Sample.Copy(new[] { "BNBCD 2 6 0 0 0 0 0 0" })).GetFEModel().SupportNodes);
            Assert.Equal(new Dictionary<string, int> { { "C1", 1 }, { "B1", 2 }, { "C2", 3 } }, model.Concept_Name_Id);
            Assert.Equal(new List<int> { 2 }, model.ISCON_ElmtList[2]);
            Assert.Equal(new Dictionary<string, int> { { "DEAD", 1 }, { "WIND", 2 } }, model.LCNameIRESMap);
            Assert.Equal(new Dictionary<string, int> { { "LC1-DEAD", 1 }, { "LC2-WIND", 2 } }, model.LCNameTDLOAD);
            Assert.Equal(new Dictionary<string, int> { { "J1", 1 }, { "J2", 2 }, { "J3", 3 }, { "J4", 4 } }, model.JointNodeMap);
            Assert.Equal(6, model.NumRVFORCES);
            Assert.Equal(new[] { "kN", "m", "Ton" }, new[] { model.GetForceUnitLabel(), model.GetLengthUnitLabel(), model.GetMassUnitLabel() });

            // A separate reader opens the same file so that raw RDPOINTS records can be passed to
            // the tool. CreateModel is called and checked for 0 before any ReadAll.
            using (ISifDataReader reader = SesamDataFactory.CreateReader(Path.GetTempPath(), Sample.SamplePath))
            {
                Assert.Equal(0, reader.CreateModel());
                List<ISifData> points = reader.ReadAll("RDPOINTS", 3);
                int status;
                // Argument 2 gives status 0 and argument 9 gives status 2. Each call gets its own
                // empty dictionary.
                Tools.GetRDPOINTSdata(points, 2, new Dictionary<int, double[]>(), out status);
                Assert.Equal(0, status);
                Tools.GetRDPOINTSdata(points, 9, new Dictionary<int, double[]>(), out status);
                Assert.Equal(2, status);
            }

            var analysis = new StaticAnalysis();
            analysis.SetLogFile(new StreamWriter(Stream.Null));
            string missing = Path.Combine(Sample.NewFolder(), "missing.SIF");
            // A file that does not exist is reported by a nonzero return, not by an exception.
            Assert.NotEqual(0, analysis.OpenSifModel(Path.GetDirectoryName(missing), missing));
        }

        [Fact]
        public void MemberForceListingShowsTheSelectedMembersAndCases()
        {
            FEModel model = Sample.Open(Sample.SamplePath).GetFEModel();
            // End forces are extracted before any listing, the same order used for every listing
            // in these tests.
            model.ExtractBeamEndForces();

            string withMidpoint = Print(model, true);
            // The expected block includes the row with the mid-member moment of -60, half the -120
            // at J2. The listing with useMidpoint false must not contain -60 anywhere.
            Assert.Contains("      C1     WIND       J1   2.000000e+001  -3.000000e+001   0.000000e+000   0.000000e+000   0.000000e+000   0.000000e+000\n" +
                            "      C1     WIND       J1   2.000000e+001  -3.000000e+001   0.000000e+000   0.000000e+000   0.000000e+000  -6.000000e+001\n" +
                            "                        J2   2.000000e+001  -3.000000e+001   0.000000e+000   0.000000e+000   0.000000e+000  -1.200000e+002", withMidpoint);
            Assert.Contains("FX(kN)", withMidpoint);
            Assert.Contains("MZ(kN*m)", withMidpoint);
            // Unknown member and result case names show up as messages in the listing text, and
            // the listing still completes.
            Assert.Matches(@"Member Name X9\s+do not exists\.", withMidpoint);
            Assert.Matches(@"Resultcase NOPE\s+do not exists in BeamForces", withMidpoint);
            Assert.DoesNotContain("-6.000000e+001", Print(model, false));
            // Dropping the TDSCONC, SCONCEPT and SCONMESH records leaves no member names, so even
            // C1 is reported as missing.
            FEModel withoutMembers = Sample.Open(Sample.Copy(new string[0], "TDSCONC", "SCONCEPT", "SCONMESH")).GetFEModel();
            withoutMembers.ExtractBeamEndForces();
            Assert.Matches(@"Member Name C1\s+do not exists\.", Print(withoutMembers, false));

            model.ExtractALLBeam15Forces();
            // Column 2 holds the values listed at J2 above, so row 5, the last component, is -120.
            Assert.Equal(-120, model.GetOneElementEndForces(1, 2)[5, 2]);
            // GetOneElmtForcesFromBeam15Forces takes the result case first and the element second,
            // the reverse of GetOneElementEndForces.
            Assert.Equal(model.GetOneElementEndForces(1, 2), model.GetOneElmtForcesFromBeam15Forces(2, 1));
        }

        private static string Print(FEModel model, bool useMidpoint)
        {
            return Sample.Listing(model, new List<string> { "C1", "X9" }, new List<string> { "WIND", "NOPE" }, useMidpoint);
        }

        [Fact]
        public void LoadCaseListingNamesTheLoadCasesAndTheCombinations()
        {
            StaticAnalysis analysis = Sample.Open(Sample.Copy(BaseLoadTests.CombinationCase));
            string file = Path.Combine(Sample.NewFolder(), "cases.LIS");

            // The writer is disposed before the file is read, so all listing text has been flushed
            // to disk.
            using (var listing = new StreamWriter(file))
            {
                analysis.PrintLCNames(listing);
            }

            string text = File.ReadAllText(file);
            Assert.Contains("          Loadcase 1  LC1-DEAD", text);
            Assert.Contains("          Loadcase 2  LC2-WIND", text);
            Assert.Contains("          LoadComb 3  COMB1", text);
        }

        [Fact]
        public void UnitLabelsOfAModelInNewtonAndMillimetre()
        {
            // The UNITS record is appended after the sample's own records, and the labels read
            // back follow its factors.
            FEModel model = Sample.Open(Sample.Copy(new[] { "UNITS 1 0.001 1 1" })).GetFEModel();

            Assert.Equal(new[] { "N", "mm", "1000 kg" }, new[] { model.GetForceUnitLabel(), model.GetLengthUnitLabel(), model.GetMassUnitLabel() });
            // A three-value array is refused with 1. A five-value array is accepted with 0, and
            // the labels below follow it.
            Assert.Equal(1, model.SetUnitFactor(new double[] { 1, 1, 1000 }));
            Assert.Equal(0, model.SetUnitFactor(new double[] { 1, 1, 0.01, 1000, 1 }));
            Assert.Equal(new[] { "kN", "cm", "kN/cm*s^2" }, new[] { model.GetForceUnitLabel(), model.GetLengthUnitLabel(), model.GetMassUnitLabel() });
        }

        [Fact]
        public void SectionFactorsComeFromThePipeOrFromTheBeamSection()
        {
            FEModel model = Sample.Open(Sample.SamplePath).GetFEModel();

            // Element 3 is a pipe of 0.3 m outer and 0.28 m inner diameter. Its area is π/4 ×
            // (0.09 − 0.0784) ≈ 0.00911, and its section modulus is I / 0.15 ≈ 6.39e-4, so the
            // factors are about 110 and 1564.
            double area = Math.PI / 4 * (0.3 * 0.3 - 0.28 * 0.28);
            double modulus = Math.PI / 64 * (Math.Pow(0.3, 4) - Math.Pow(0.28, 4)) / 0.15;
            double[] pipe = model.GetSAFAC(3);
            Assert.Equal(1 / area, pipe[0], 1e-3);
            Assert.Equal(1 / modulus, pipe[1], 1e-3);
            Assert.Equal(1 / modulus, pipe[2], 1e-3);
            // Element 1's factors are the reciprocals of its area 0.008 and of its two section
            // moduli, 6e-4 and 2e-4.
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
            // C2 is listed from J4 to J3, so member ends follow the member's own direction, not
            // node order.
            Assert.Equal(new[] { 4, 3 }, model.ISCONMemberEnds[3]);
        }

        [Fact]
        public void ModelWithoutResultNamesListsForcesUnderTheLoadCaseNumbers()
        {
            // With the TDRESREF records left out the result cases have no names, and forces are
            // keyed by RES_ plus the case number.
            FEModel model = Sample.Open(Sample.Copy(new string[0], "TDRESREF")).GetFEModel();

            model.ExtractBeamEndForces();

            Assert.Equal(new[] { "RES_1", "RES_2" }, model.GetBeamEndForces().Keys.OrderBy(k => k));
            // Column 2 of element 1's end forces in case 2 is the J2 end of C1: axial 20, shear
            // -30, and moment -120, twice the mid-height -60.
            Sample.Equal(new double[] { 20, -30, 0, 0, 0, -120 }, Sample.Column(model.GetBeamEndForces()["RES_2"].EndForces[1], 2));
        }
    }
}
