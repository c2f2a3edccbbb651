/*
 * Checks that written result files read back correctly. It compares a rewritten result file with
 * the original record by record, checks a SIF to SIN to SIN to SIF round trip report, and reads
 * new result files whose cases are load combinations. Every test writes into a fresh temporary
 * folder. The combination test reopens each new file through StaticAnalysis and reads C1's forces
 * from the member listing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace SINReadAndProcessing.Tests
{
    public class ResultFileTests
    {
        [Fact]
        public void RewrittenResultFileReadsBackWithTheSameRecords()
        {
            string folder = Sample.NewFolder();
            string sample = Path.Combine(folder, "frame.SIF");
            // The sample is copied into the work folder so that the rewritten file and the round
            // trip report land beside it.
            File.Copy(Sample.SamplePath, sample);
            var log = new StreamWriter(Stream.Null);

            string rewritten = Tools.ReWriteResultFile(folder, sample, "rewritten.SIF", log);

            var before = SinSifWrite.ReadModelData(folder, folder, sample, log).Value;
            var after = SinSifWrite.ReadModelData(folder, folder, rewritten, log).Value;
            // Every record type must appear in both files with the same keys. Only the first
            // record under each key is compared for data and text.
            Assert.Equal(before.Keys, after.Keys);
            foreach (var type in before)
            {
                Assert.Equal(type.Value.Count, after[type.Key].Count);
                foreach (var records in type.Value)
                {
                    // The writer adds IDENT and DATE once more.
                    var again = after[type.Key][records.Key];
                    Assert.Equal(type.Key == "IDENT" || type.Key == "DATE" ? 2 : 1, again.Count);
                    Assert.Equal(records.Value[0].Data, again[0].Data);
                    Assert.Equal(records.Value[0].TextList, again[0].TextList);
                }
            }
            Assert.Equal(SinSifWrite.GetModelDate(folder, sample), SinSifWrite.GetModelDate(folder, rewritten));

            // The round trip resolves the file name against the work folder, not the current directory.
            SinSifWrite.SifSinSinSifCompare(folder, "frame.SIF", "");
            // The report takes the input file's name plus a fixed suffix and is written into the
            // work folder.
            string[] lines = File.ReadAllLines(Path.Combine(folder, "frame.SIF_TestRoundTripSifSinSinSifCompare.txt"));
            var ratios = lines.Where(l => l.StartsWith(" expectedBase / divisor ")).Select(l => l.Split(' ', System.StringSplitOptions.RemoveEmptyEntries)).ToList();
            Assert.True(ratios.Count > 100);
            // After splitting on spaces, words 3 and 4 are the two numbers on a ratio line, and
            // each pair must be equal.
            Assert.All(ratios, words => Assert.Equal(words[3], words[4]));
            // Every line that is not a ratio must be one of these four, so any other mismatch line
            // fails the test.
            var mismatches = lines.Where(l => !l.StartsWith(" expectedBase / divisor ")).ToList();
            Assert.Equal(new[]
            {
                "BEG TestRoundTripSifSinSinSifCompare",
                "length of list of SIN read data is not equal to SIF read length -- sifLength = 1, sinLength = 2",
                "length of list of SIN read data is not equal to SIF read length -- sifLength = 1, sinLength = 2",
                "END TestRoundTripSifSinSinSifCompare",
            }, mismatches);
        }

        [Fact]
        public void NewResultFileHoldsTheCombinedForcesUnderTheCombinationNames()
        {
            StaticAnalysis analysis = Sample.Open(Sample.SamplePath);
            LoadCombination uls = CombinationTests.Combination("ULS", 1.35, 1.5);
            LoadCombination sls = CombinationTests.Combination("SLS", 1.0, 1.0);
            // Both combinations are applied to the end forces of case 1 alone.
            IDictionary<int, double[,]> characteristic = analysis.GetFEModel().GetALLElementForcesofResultcase(1);
            var forces = new List<ElementForces>
            {
                new ElementForces("ULS", analysis.CombineElementForces(characteristic, uls, "NAME")),
                new ElementForces("SLS", analysis.CombineElementForces(characteristic, sls, "NAME")),
            };
            string folder = Sample.NewFolder();

            // One file gets only ULS and the other gets both, to check that cases are numbered 1
            // and 2 in list order.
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
            // End forces are extracted before each listing, the same order as in the member
            // listing tests.
            model.ExtractBeamEndForces();
            return Sample.Listing(model, new List<string> { "C1" }, new List<string> { resultCase }, false);
        }
    }
}
