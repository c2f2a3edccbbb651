// Stand-in for the DNV.Sesam.SifApi.IO part of the result file API, which no package registry
// serves. It reads and writes result files in the plain text form that the README describes, and
// holds only the members that SINReadAndProcessing calls, written from those callers. It is not
// the real API and does not read the real binary or fixed-column files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DNV.Sesam.Sif.Decoder;
using DNV.Sesam.SifApi.Core;

namespace DNV.Sesam.SifApi.IO
{
    public interface ISifDataReader : IDisposable
    {
        int CreateModel();
        long GetCount(string dataTypeName);
        void SetFirstTimeReadAll(string dataTypeName);
        List<ISifData> ReadAll(string dataTypeName, long count);
        double[] ReadExt(string dataTypeName, long firstIndex, long secndIndex);
        long[] GetTabDimensions(string dataTypeName);
        void ReadText(string dataTypeName, long[] index, out string text);
        List<ISifData> ReadData(string dataTypeName, long[] index);
        SortedDictionary<string, ITableOfContents<int>> GetToc();
        void Close();
    }

    public interface ISifDataWriter
    {
        void CreateTab(string dataTypeName, long[] largestIndex, long count);
        void WriteData(string dataTypeName, List<ISifData> data);
        void Write(string dataTypeName, double[] data, bool dataHasNoLength);
        void WriteDate(string program, string version, string date);
        void WriteSifFile(string path);
    }

    public static class SesamDataFactory
    {
        /// <summary>
        /// The folder is where the real API keeps its converted files; the text form needs none.
        /// </summary>
        public static ISifDataReader CreateReader(string folder, string file)
        {
            return new SifTextReader(file);
        }

        public static ISifDataWriter CreateWriter(string file)
        {
            return new SifTextWriter(file);
        }
    }

    /// <summary>
    /// Reads the whole file into memory at CreateModel, so what was read stays readable after
    /// Close or Dispose.
    /// </summary>
    public class SifTextReader : ISifDataReader
    {
        private class Record : SifData
        {
            public int[] Index { get; set; }
        }

        private string _file;
        private Dictionary<string, List<Record>> _records = new Dictionary<string, List<Record>>();
        private Dictionary<string, int> _cursor = new Dictionary<string, int>();

        public SifTextReader(string file)
        {
            _file = file;
        }

        private static string Key(string dataTypeName)
        {
            return dataTypeName.Trim().ToUpperInvariant();
        }

        /// <summary>
        /// Returns 0 when the file was read, 1 when it does not exist or cannot be opened, and 2
        /// when a line does not follow the text form.
        /// </summary>
        public int CreateModel()
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(_file);
            }
            catch (Exception)
            {
                return 1;
            }

            _records.Clear();
            _cursor.Clear();
            string name = null;
            List<double> values = null;
            List<string> text = null;
            foreach (string line in lines)
            {
                if (line.Trim().Length == 0) continue;
                string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (!char.IsWhiteSpace(line[0]))
                {
                    if (name != null) AddRecord(name, values, text);
                    name = Key(words[0]);
                    values = new List<double>();
                    text = new List<string>();
                    if (!ParseAll(words.Skip(1), values)) return 2;
                }
                else if (name == null)
                {
                    return 2;
                }
                else
                {
                    var more = new List<double>();
                    if (ParseAll(words, more)) values.AddRange(more);
                    else text.Add(line.Trim());
                }
            }
            if (name != null) AddRecord(name, values, text);
            return 0;
        }

        private static bool ParseAll(IEnumerable<string> words, List<double> values)
        {
            foreach (string word in words)
            {
                double value;
                if (!double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) return false;
                values.Add(value);
            }
            return true;
        }

        private void AddRecord(string name, List<double> values, List<string> text)
        {
            double[] asWritten = values.ToArray();
            double[] data = asWritten;
            if (!CoreDefinitions.IsLengthFirstDataType(name))
            {
                data = new double[asWritten.Length + 1];
                data[0] = data.Length;
                Array.Copy(asWritten, 0, data, 1, asWritten.Length);
            }
            int[] index = null;
            if (!CoreDefinitions.GetIndexInfo(name, asWritten, ref index)) index = new int[] { -1, -1, -1 };

            List<Record> list;
            if (!_records.TryGetValue(name, out list))
            {
                list = new List<Record>();
                _records.Add(name, list);
            }
            list.Add(new Record { Data = data, TextList = text, Index = index });
        }

        private List<Record> RecordsOf(string dataTypeName)
        {
            List<Record> list;
            if (_records.TryGetValue(Key(dataTypeName), out list)) return list;
            return new List<Record>();
        }

        private static bool Matches(Record record, long[] index)
        {
            for (int i = 0; i < index.Length && i < 3; i++)
            {
                if (record.Index[i] != index[i]) return false;
            }
            return true;
        }

        public long GetCount(string dataTypeName)
        {
            return RecordsOf(dataTypeName).Count;
        }

        public void SetFirstTimeReadAll(string dataTypeName)
        {
            _cursor[Key(dataTypeName)] = 0;
        }

        /// <summary>
        /// Gives the next count records of the type, from where the last call stopped.
        /// </summary>
        public List<ISifData> ReadAll(string dataTypeName, long count)
        {
            List<Record> list = RecordsOf(dataTypeName);
            int start;
            _cursor.TryGetValue(Key(dataTypeName), out start);
            int end = (int)Math.Min(list.Count, start + Math.Max(0, count));
            var result = new List<ISifData>();
            for (int i = start; i < end; i++) result.Add(list[i]);
            _cursor[Key(dataTypeName)] = end;
            return result;
        }

        /// <summary>
        /// The records with this two-part index as one array: their number, then each one's Data.
        /// Empty when there is none.
        /// </summary>
        public double[] ReadExt(string dataTypeName, long firstIndex, long secndIndex)
        {
            var found = RecordsOf(dataTypeName).Where(r => Matches(r, new long[] { firstIndex, secndIndex })).ToList();
            if (found.Count == 0) return new double[0];
            var result = new List<double> { found.Count };
            foreach (Record record in found) result.AddRange(record.Data);
            return result.ToArray();
        }

        public long[] GetTabDimensions(string dataTypeName)
        {
            long[] largest = new long[] { -1, -1, -1 };
            foreach (Record record in RecordsOf(dataTypeName))
            {
                for (int i = 0; i < 3; i++) largest[i] = Math.Max(largest[i], record.Index[i]);
            }
            return largest;
        }

        /// <summary>
        /// The first text line of the first record with this index, or an empty text.
        /// </summary>
        public void ReadText(string dataTypeName, long[] index, out string text)
        {
            text = "";
            foreach (Record record in RecordsOf(dataTypeName))
            {
                if (Matches(record, index))
                {
                    if (record.TextList.Count > 0) text = record.TextList[0];
                    return;
                }
            }
        }

        public List<ISifData> ReadData(string dataTypeName, long[] index)
        {
            return RecordsOf(dataTypeName).Where(r => Matches(r, index)).Cast<ISifData>().ToList();
        }

        public SortedDictionary<string, ITableOfContents<int>> GetToc()
        {
            var toc = new SortedDictionary<string, ITableOfContents<int>>();
            foreach (string name in _records.Keys)
            {
                long[] largest = GetTabDimensions(name);
                toc.Add(name, DataTypeTableLookUpFactory.Create<int>(name, _records[name].Count, (int)largest[0], (int)largest[1], (int)largest[2]));
            }
            return toc;
        }

        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// Appends each record to the file as it is written, since callers never close a writer.
    /// </summary>
    public class SifTextWriter : ISifDataWriter
    {
        private string _file;

        public SifTextWriter(string file)
        {
            _file = file;
            File.WriteAllText(_file, "");
        }

        /// <summary>
        /// The text form has no tables: records are written as they come.
        /// </summary>
        public void CreateTab(string dataTypeName, long[] largestIndex, long count)
        {
        }

        public void WriteData(string dataTypeName, List<ISifData> data)
        {
            foreach (ISifData record in data)
            {
                double[] values = record.Data;
                if (!CoreDefinitions.IsLengthFirstDataType(dataTypeName)) values = CoreDefinitions.ResizeAndShiftLeft(values);
                Append(dataTypeName, values, record.TextList);
            }
        }

        public void Write(string dataTypeName, double[] data, bool dataHasNoLength)
        {
            double[] values = dataHasNoLength ? data : CoreDefinitions.ResizeAndShiftLeft(data);
            if (CoreDefinitions.IsLengthFirstDataType(dataTypeName))
            {
                values = new double[] { values.Length + 1 }.Concat(values).ToArray();
            }
            Append(dataTypeName, values, null);
        }

        public void WriteDate(string program, string version, string date)
        {
            Append("DATE", new double[] { 2, 1 }, new List<string> { "PROGRAM: " + program + " VERSION: " + version + " " + date });
        }

        public void WriteSifFile(string path)
        {
            File.Copy(_file, path, true);
        }

        private void Append(string dataTypeName, double[] values, List<string> text)
        {
            var record = new StringBuilder(dataTypeName.Trim().ToUpperInvariant());
            foreach (double value in values) record.Append(' ').Append(value.ToString("R", CultureInfo.InvariantCulture));
            record.Append('\n');
            if (text != null)
            {
                foreach (string line in text) record.Append("  ").Append(line).Append('\n');
            }
            File.AppendAllText(_file, record.ToString());
        }
    }
}
