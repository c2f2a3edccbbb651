// Stand-in for the DNV.Sesam.SifApi.Core part of the result file API, which no package registry
// serves. It holds only the members that SINReadAndProcessing calls, written from those callers and
// from the record layouts in the README. It is not the real API.
using System;
using System.Collections.Generic;

namespace DNV.Sesam.SifApi.Core
{
    /// <summary>
    /// One record: its numbers, and the text lines that follow them.
    /// </summary>
    public interface ISifData
    {
        double[] Data { get; }
        List<string> TextList { get; }
    }

    /// <summary>
    /// The three-part index of a record; -1 marks an unused part. Ordered part by part.
    /// </summary>
    public interface ISifIndex : IComparable<ISifIndex>
    {
        int FirstIndex { get; }
        int SecndIndex { get; }
        int ThirdIndex { get; }
    }

    /// <summary>
    /// The table of one record type: how many records it holds and the largest value of each
    /// index part.
    /// </summary>
    public interface ITableOfContents<T>
    {
        long Count { get; }
        T FirstIndex { get; }
        T SecndIndex { get; }
        T ThirdIndex { get; }
    }

    public interface IDataTypeTableLookUp<T> : ITableOfContents<T>
    {
    }

    public class SifData : ISifData
    {
        public double[] Data { get; set; }
        public List<string> TextList { get; set; }
    }

    public class SifIndex : ISifIndex
    {
        public int FirstIndex { get; set; }
        public int SecndIndex { get; set; }
        public int ThirdIndex { get; set; }

        public int CompareTo(ISifIndex other)
        {
            int c = FirstIndex.CompareTo(other.FirstIndex);
            if (c == 0) c = SecndIndex.CompareTo(other.SecndIndex);
            if (c == 0) c = ThirdIndex.CompareTo(other.ThirdIndex);
            return c;
        }

        public override string ToString()
        {
            return FirstIndex + " " + SecndIndex + " " + ThirdIndex;
        }
    }

    public static class SifIndexFactory
    {
        public static ISifIndex Create(int firstIndex, int secndIndex, int thirdIndex)
        {
            return new SifIndex { FirstIndex = firstIndex, SecndIndex = secndIndex, ThirdIndex = thirdIndex };
        }
    }

    public static class CoreDefinitions
    {
        /// <summary>
        /// Types whose first value is their own count of values: names starting with T, R or S,
        /// and DATE. Names compare trimmed and upper-case.
        /// </summary>
        public static bool IsLengthFirstDataType(string dataTypeName)
        {
            string name = dataTypeName.Trim().ToUpperInvariant();
            return name == "DATE" || name.StartsWith("T") || name.StartsWith("R") || name.StartsWith("S");
        }

        /// <summary>
        /// The number of index parts the type uses: two for RVFORCES, BELOAD1 and BNLOAD, one for
        /// any other type.
        /// </summary>
        public static int GetInfoAboutIndexInfo(string dataTypeName)
        {
            string name = dataTypeName.Trim().ToUpperInvariant();
            if (name == "RVFORCES" || name == "BELOAD1" || name == "BNLOAD") return 2;
            return 1;
        }

        /// <summary>
        /// Finds the index of a record from its values as written (length-first types keep their
        /// count in front). Returns false when the values are too few for the index.
        /// </summary>
        public static bool GetIndexInfo(string dataTypeName, double[] data, ref int[] index)
        {
            string name = dataTypeName.Trim().ToUpperInvariant();
            int[] positions;
            if (name == "RVFORCES") positions = new int[] { 1, 2 };
            else if (name == "BELOAD1" || name == "BNLOAD") positions = new int[] { 0, 4 };
            else if (IsLengthFirstDataType(name)) positions = new int[] { 1 };
            else positions = new int[] { 0 };

            index = new int[] { -1, -1, -1 };
            for (int i = 0; i < positions.Length; i++)
            {
                if (data == null || positions[i] >= data.Length) return false;
                index[i] = (int)data[positions[i]];
            }
            return true;
        }

        /// <summary>
        /// Drops the first value, the count that the reader puts in front of types that are not
        /// length-first.
        /// </summary>
        public static double[] ResizeAndShiftLeft(double[] data)
        {
            double[] shifted = new double[Math.Max(0, data.Length - 1)];
            Array.Copy(data, 1, shifted, 0, shifted.Length);
            return shifted;
        }
    }
}
