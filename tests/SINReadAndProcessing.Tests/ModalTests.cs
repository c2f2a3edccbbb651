/*
 * Checks how eigenmode results are read: frequencies, the mode-to-case map, the time of a
 * non-modal case, load factors and mass sums on the FEModel. It also checks mode shapes assembled
 * straight from SIF records, the two modal correlation formulas, linear and log spectrum
 * interpolation, and which mass matrix text files are accepted.
 */
using System;
using System.IO;
using DNV.Sesam.SifApi.IO;
using Xunit;

namespace SINReadAndProcessing.Tests
{
    public class ModalTests
    {
        [Fact]
        public void ModalDataOfEigenmodeCases()
        {
            // Modes 1 and 2 (cases 3 and 4) at 2.5 and 7 Hz, each after a period triple, with load
            // factors, mass sums and shapes; local case 5 at time 0.1, after a frequency triple.
            string path = Sample.Copy(new[]
            {
                "RDRESREF 13 3 1 3 1 0 2 2 1 0.4 1 1 2.5",
                "RDRESREF 13 4 1 4 1 0 2 2 2 0.1429 1 2 7.0",
                "RDRESREF 13 5 1 5 3 0 2 1 1 9 2 1 0.1",
                "RDNODRES 9 1 6 1 2 3 4 5 6",
                "RDMLFACT 9 1 1 0.6 0.1 0.2 0 0 0.05",
                "RDMLFACT 9 2 1 0.3 0.5 0.1 0 0.02 0",
                "RVNODDIS 11 3 2 1 0 0.1 0 0.02 0 0.003 0",
                "RVNODDIS 11 4 3 1 0 0.2 0 -0.05 0 0 0.004",
                "RSUMMASS 19 3 0 2.5 12 0 0 0 0 0 0 12.5 0 0 0 0 0 0 11",
            });
            FEModel model = Sample.Open(path).GetFEModel();

            // Indices 0 and 1 follow mode order, not result case numbers. ModeIresMap turns mode
            // index 0 back into case 3.
            Assert.Equal(new[] { 2.5, 7.0 }, new[] { model.EigenFrqTable[0], model.EigenFrqTable[1] });
            Assert.Equal(new[] { 3, 4 }, new[] { model.ModeIresMap[0], model.ModeIresMap[1] });
            // Only case 5 is a time case, so the map holds a single entry.
            Assert.Equal(0.1, Assert.Single(model.IresTimeMap).Value);
            Assert.Equal(new double[,] { { 0.6, 0.1, 0.2, 0, 0, 0.05 }, { 0.3, 0.5, 0.1, 0, 0.02, 0 } }, model.ModalLoadFactor);
            Assert.Equal(new[] { 3, 0, 2.5 }, model.Coord_MassCenter);
            Assert.Equal(new[] { 12, 12.5, 11 }, model.MassSum_XYZ);

            using (ISifDataReader reader = SesamDataFactory.CreateReader(Path.GetDirectoryName(path), path))
            {
                Assert.Equal(0, reader.CreateModel());
                double[,] shapes = Tools.GetModeShape(reader.ReadAll("GNODE", 4), reader.ReadAll("RDRESREF", 4),
                    reader.ReadAll("RVNODDIS", 2), reader.ReadAll("RDNODRES", 1));
                // There is one row per degree of freedom, six per node over four nodes, and one
                // column per mode. Rows 6 to 11 belong to node 2 in mode 1 and rows 12 to 17 to
                // node 3 in mode 2; every other entry stays zero.
                var expected = new double[24, 2];
                double[] node2 = { 0.1, 0, 0.02, 0, 0.003, 0 }, node3 = { 0.2, 0, -0.05, 0, 0, 0.004 };
                for (int i = 0; i < 6; i++)
                {
                    expected[6 + i, 0] = node2[i];
                    expected[12 + i, 1] = node3[i];
                }
                Assert.Equal(expected, shapes);
            }
        }

        [Fact]
        public void ModalCorrelationAndSpectrumInterpolation()
        {
            // Equal frequencies give full correlation whatever the two damping values are.
            Assert.Equal(1.0, Tools.ModalCorrleationRho(3, 3, 0.05, 0.02));
            Assert.Equal(1.0, Tools.DerKiureghianRho(3, 3, 0.05, 0.02));
            // Frequencies 1 and 2 with 5 % damping: 2z(w1+w2)^2 2z / (4(w1-w2)^2 + (2z)^2 (w1+w2)^2).
            Assert.Equal(0.1 * 9 * 0.1 / (4 + 0.01 * 9), Tools.ModalCorrleationRho(1, 2, 0.05, 0.05), 10);
            // Ratio r = 0.5: 8z^2 (1+r) r^1.5 / ((1-r^2)^2 + 4z^2 r (1+r)^2).
            double r = 0.5, z2 = 0.0025;
            // With z = 0.05 this is 8 × 0.0025 × 1.5 × 0.354 / (0.5625 + 0.01125) ≈ 0.0185,
            // compared to 10 decimal places.
            Assert.Equal(8 * z2 * (1 + r) * Math.Pow(r, 1.5) / (Math.Pow(1 - r * r, 2) + 4 * z2 * r * Math.Pow(1 + r, 2)),
                Tools.DerKiureghianRho(1, 2, 0.05, 0.05), 10);

            // Against the line through (1, 10) and (2, 20), 1.5 interpolates to 15, while 0.5 and
            // 3 are extrapolated along the same line to 5 and 30.
            Sample.Equal(new double[] { 5, 15, 30 }, Tools.SPCInterpolate(new[] { 0.5, 1.5, 3 }, new double[] { 1, 2 }, new double[] { 10, 20 }));
            // On log scales the line through (1, 1) and (100, 100) gives 10 at 10, but 0.5 and 200
            // are held at the end values 1 and 100.
            Sample.Equal(new double[] { 1, 10, 100 }, Tools.SPC_LogInterpolate(new double[] { 0.5, 10, 200 }, new double[] { 1, 100 }, new double[] { 1, 100 }));
        }

        [Fact]
        public void MassMatrixFileTakesOnlyRowColumnValueLines()
        {
            string folder = Sample.NewFolder();
            string good = Path.Combine(folder, "good.srs"), bad = Path.Combine(folder, "bad.srs");
            File.WriteAllLines(good, new[] { "1 1 2.5", "", "7 7 1.25" });
            File.WriteAllLines(bad, new[] { "1 1 2.5", "2 2" });

            // A blank line is skipped and the file is accepted with 0. A line of only two fields,
            // or a missing file, returns 1.
            Assert.Equal(0, Tools.ReadMassMatrix_srs(good, 2));
            Assert.Equal(1, Tools.ReadMassMatrix_srs(bad, 2));
            Assert.Equal(1, Tools.ReadMassMatrix_srs(Path.Combine(folder, "missing.srs"), 2));
        }
    }
}
