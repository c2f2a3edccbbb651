using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace SINReadAndProcessing.Tests
{
    /// <summary>
    /// The sample model example/frame.SIF: a portal frame of columns C1 (element 1, J1-J2) and C2
    /// (element 3, J4-J3) and beam B1 (element 2, J2-J3), pinned at J1 and on a roller at J4. Case 1
    /// DEAD carries 10 kN/m down on B1, case 2 WIND 30 kN in X at J2.
    /// </summary>
    public static class Sample
    {
        public static string SamplePath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "frame.SIF"); }
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "sin-tests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes the sample, without the records of the given types, with lines appended, into a
        /// new folder and returns its full path.
        /// </summary>
        public static string Copy(IEnumerable<string> appended, params string[] leftOut)
        {
            var lines = new List<string>();
            bool keep = true;
            foreach (string line in File.ReadAllLines(SamplePath))
            {
                if (!char.IsWhiteSpace(line[0])) keep = !leftOut.Contains(line.Split(' ')[0]);
                if (keep) lines.Add(line);
            }
            string path = Path.Combine(NewFolder(), "frame.SIF");
            File.WriteAllLines(path, lines.Concat(appended));
            return path;
        }

        /// <summary>
        /// The sample's RVFORCES records of one result case, renumbered to another.
        /// </summary>
        public static IEnumerable<string> ForcesOfCase(int ires, int newIres)
        {
            string head = "RVFORCES 23 " + ires + " ";
            return File.ReadAllLines(SamplePath).Where(l => l.StartsWith(head))
                .Select(l => "RVFORCES 23 " + newIres + " " + l.Substring(head.Length)).ToList();
        }

        public static StaticAnalysis Open(string path)
        {
            var analysis = new StaticAnalysis();
            analysis.SetLogFile(new StreamWriter(Stream.Null));
            Assert.Equal(0, analysis.OpenSifModel(Path.GetDirectoryName(path), path));
            return analysis;
        }

        /// <summary>
        /// The member force listing of the given members and result cases, as written to a file.
        /// </summary>
        public static string Listing(FEModel model, List<string> members, List<string> resultCases, bool useMidpoint)
        {
            string file = Path.Combine(NewFolder(), "forces.LIS");
            using (var listing = new StreamWriter(file))
            {
                model.PrintMemberForces(members, resultCases, useMidpoint, listing);
            }
            return File.ReadAllText(file);
        }

        public static void Equal(double[] expected, double[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++) Assert.Equal(expected[i], actual[i], 6);
        }

        public static double[] Row(double[,] values, int row)
        {
            var result = new double[values.GetLength(1)];
            for (int j = 0; j < result.Length; j++) result[j] = values[row, j];
            return result;
        }

        public static double[] Column(double[,] values, int column)
        {
            var result = new double[values.GetLength(0)];
            for (int i = 0; i < result.Length; i++) result[i] = values[i, column];
            return result;
        }
    }
}
