using DNV.Sesam.SifApi.Core;
using DNV.Sesam.SifApi.IO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SINReadAndProcessing
{
    /// <summary>
    /// Writes SIN files and compares results between two SIN files.
    /// </summary>
    public static class SinSifWrite
    {
        private const int MaxNumberOfSetsInBuffer = 32;
        /// <summary>
        /// Delta written to the comparison log
        /// </summary>
        private const double Delta = 1e-7;

        private const double Limit = 1e-12;

        /// <summary>
        /// <para>Reads model [<see cref="SifDefinitions.SifModelFileExt07"/> or <see cref="SifDefinitions.SifModelFileExt08"/> or <see cref="SifDefinitions.SifModelFileExt09"/> or <see cref="SifDefinitions.SifModelDatFileExt"/>] data<br/></para>
        /// Model file format <see cref="ModelFileReader07"/> store internally data data as double. Data may cause loss of precision.
        /// This methods will write a model without loss of precision. This method will <u>not</u> overwrite the original file.
        /// <para>Write SIN file with cards given in the model file<br/></para>
        /// Reads the model file and store the record to a SIN file (no sets, random order and without loss of precision)
        /// Check the output file that the result is unchanged compared to the model file and that the SIN file can be read with no overwriting of records
        /// </summary>
        public static void SifSinSinSifCompare(string workFolder, string fileName, string path)
        {
            // The writer is created before the try block, so a failure to open the log file
            // reaches the caller instead of being logged.
            StreamWriter logFile = new StreamWriter(Path.Combine(workFolder, fileName.Trim() + "_TestRoundTripSifSinSinSifCompare.txt"));
            try
            {
                logFile.WriteLine("BEG TestRoundTripSifSinSinSifCompare");
                // The file name is resolved against the work folder, like the log file. The input
                // folder only decides where the temporary folder goes.
                string modelFile = Path.Combine(workFolder, fileName);
                string[] modelInfo = GetModelDate(workFolder, modelFile);
                KeyValuePair<SortedDictionary<string, ITableOfContents<int>>, SortedDictionary<string, SortedDictionary<ISifIndex, List<ISifData>>>> listOfSifData = ReadModelData(Path.Combine(workFolder, path), workFolder, modelFile, logFile);
                // WriteSinFile returns a full path with a random part, which is read back as is.
                string sfile = WriteSinFile(workFolder, fileName, listOfSifData.Key, listOfSifData.Value, modelInfo);
                KeyValuePair<SortedDictionary<string, ITableOfContents<int>>, SortedDictionary<string, SortedDictionary<ISifIndex, List<ISifData>>>> listOfSinData = ReadModelData(workFolder, workFolder, sfile, logFile);
                // Compare expects both reads to have succeeded. A default result has null
                // dictionaries, and the resulting exception is logged by the catch below.
                Compare(listOfSifData, listOfSinData, logFile);
            }
            catch (Exception e)
            {
                // Only the message is logged. The END marker is still written, so a run that
                // stopped early shows no differences after the exception text.
                logFile.WriteLine(e.Message);
            }
            finally
            {
                logFile.WriteLine("END TestRoundTripSifSinSinSifCompare");
                logFile.Flush();
                logFile.Close();
            }
        }

        /// <summary>
        /// This compares level by level: card types, then indices, then records at an index, then
        /// values. A count mismatch at any level is logged, and nothing below that level is
        /// compared. Records under one index are matched by position, so their order must be the
        /// same in both reads.
        /// </summary>
        private static void Compare(
            KeyValuePair<SortedDictionary<string, ITableOfContents<int>>, SortedDictionary<string, SortedDictionary<ISifIndex, List<ISifData>>>> listOfSifData,
            KeyValuePair<SortedDictionary<string, ITableOfContents<int>>, SortedDictionary<string, SortedDictionary<ISifIndex, List<ISifData>>>> listOfSinData,
            StreamWriter streamWriter)
        {
            if (listOfSifData.Value.Count == listOfSinData.Value.Count)
            {
                foreach (KeyValuePair<string, SortedDictionary<ISifIndex, List<ISifData>>> kvp in listOfSifData.Value)
                {
                    SortedDictionary<ISifIndex, List<ISifData>> list;
                    if (listOfSinData.Value.TryGetValue(kvp.Key, out list))
                    {
                        if (kvp.Value.Count == list.Count)
                        {
                            foreach (var kvpInner in kvp.Value)
                            {
                                List<ISifData> list1;
                                if (list.TryGetValue(kvpInner.Key, out list1))
                                {
                                    if (kvpInner.Value.Count == list1.Count)
                                    {
                                        for (int i = 0; i < kvpInner.Value.Count; i++)
                                        {
                                            var expected = kvpInner.Value[i].Data;
                                            int expectedCount = expected.Length;
                                            var actual = list1[i].Data;
                                            int actualCount = actual.Length;
                                            for (int j = 0; j < Math.Min(expectedCount, actualCount); j++)
                                            {
                                                var d1 = expected[j];
                                                var d2 = actual[j];
                                                // Values near zero on either side are skipped, so a
                                                // pair of zero and tiny noise produces no line. For
                                                // d1 = 2 and d2 = 4 the divisor is 4, and the line
                                                // shows 0.5 and 1. Delta is only printed here and
                                                // never tested against.
                                                if (Math.Abs(d1) > Limit && Math.Abs(d2) > Limit)
                                                {
                                                    var divisor = Math.Max(d1, d2);
                                                    streamWriter.WriteLine(" expectedBase / divisor " + (expected[j] / divisor).ToString() + "   " + (actual[j] / divisor).ToString() + " delta  " + Delta.ToString());
                                                }
                                            }
                                            // This will only be executed when data is not matching fully...
                                            if (expectedCount != actualCount)
                                            {
                                                // Values past the shorter record's length are logged
                                                // against 0.0 so the extra tail is visible.
                                                if (expectedCount > actualCount)
                                                {
                                                    for (int j = actualCount; j < expectedCount; j++)
                                                    {
                                                        streamWriter.WriteLine("  " + (0.0).ToString() + "  " + expected[j].ToString() + "   " + Delta.ToString());
                                                    }
                                                }
                                                else
                                                {
                                                    for (int j = expectedCount; j < actualCount; j++)
                                                    {
                                                        streamWriter.WriteLine("  " + (0.0).ToString() + "   " + actual[j].ToString() + "   " + Delta.ToString());
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        streamWriter.WriteLine("length of list of SIN read data is not equal to SIF read length -- sifLength = " + kvpInner.Value.Count.ToString(CultureInfo.InvariantCulture) + ", sinLength = " + list1.Count.ToString(CultureInfo.InvariantCulture));
                                    }
                                }
                                else
                                {
                                    streamWriter.WriteLine("list of SIN read data does not contain index = " + kvpInner.Key?.ToString());
                                }
                            }
                        }
                        else
                        {
                            streamWriter.WriteLine("kvp.Value.Count != list.Count");
                        }
                    }
                    else
                    {
                        streamWriter.WriteLine("listOfSinData.Value -- does not contain data type = " + kvp.Key.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
            else
            {
                streamWriter.WriteLine("listOfSifData.Value.Count != listOfSinData.Value.Count");
            }
        }

        /// <summary>
        /// Write SIN file containing the cards defined in <paramref name="toc"/>.
        /// The SIN file name is identically to Card <paramref name="fileName"/> and the output folder is defined in <paramref name="outputFolder"/>.
        /// </summary>
        public static string WriteSinFile(
            string outputFolder,
            string fileName,
            SortedDictionary<string, ITableOfContents<int>> toc,
            SortedDictionary<string, SortedDictionary<ISifIndex, List<ISifData>>> listOfData,
            string[] programInfo,
            bool writeSifFile = false)
        {
            FileInfo fileAdapter = new FileInfo(Path.Combine(outputFolder, fileName));
            string name = Path.GetFileNameWithoutExtension(fileAdapter.Name);
            // The random file name makes every output file new, so the model file and earlier
            // outputs are never overwritten. The buffer constant only becomes part of the name.
            string sinModelFileBuffName = Path.Combine(outputFolder, name + MaxNumberOfSetsInBuffer.ToString(CultureInfo.InvariantCulture) + Path.GetRandomFileName() + ".SIN");

            int missing = 0;
            ISifDataWriter sinModelFileBuff = SesamDataFactory.CreateWriter(sinModelFileBuffName);

            foreach (KeyValuePair<string, SortedDictionary<ISifIndex, List<ISifData>>> kvp in listOfData)
            {
                // Card types with no table-of-contents entry are skipped and counted. The count is
                // not returned, so such types are silently absent from the output.
                if (toc.TryGetValue(kvp.Key, out var Toci))
                {
                    // The table is sized by the number of distinct indices. Each index may still
                    // write several records from its list.
                    sinModelFileBuff.CreateTab(kvp.Key, new long[] { Toci.FirstIndex, Toci.SecndIndex, Toci.ThirdIndex }, kvp.Value.Count);
                    foreach (KeyValuePair<ISifIndex, List<ISifData>> kvp1 in kvp.Value)
                    {
                        sinModelFileBuff.WriteData(kvp.Key, kvp1.Value);
                    }
                }
                else
                {
                    missing++;
                }
            }
            // Create IDENT and DATE records
            long[] iii = new long[] { -1, -1, -1 };
            // IDENT and DATE use the index triple -1, -1, -1 and hold exactly one record each.
            // They are written after the model cards.
            sinModelFileBuff.CreateTab("IDENT   ", iii, 1);
            double[] d1 = new double[] { 1, 1, 3 };
            // The last argument tells the writer whether IDENT data lacks a leading length, as
            // decided by CoreDefinitions.
            sinModelFileBuff.Write("IDENT   ", d1, !CoreDefinitions.IsLengthFirstDataType("IDENT   "));
            sinModelFileBuff.CreateTab("DATE    ", iii, 1);
            // programInfo must hold at least three entries. Entries left null by GetModelDate are
            // passed on unchanged.
            var prog = programInfo[0];
            var vers = programInfo[1];
            var date = programInfo[2];
            sinModelFileBuff.WriteDate(prog, vers, date);

            if (writeSifFile)
            {
                // When a SIF echo is requested, the returned path is the SIF file, not the SIN
                // buffer.
                string sifModelFileBuffName = Path.Combine(outputFolder, name + "echo_R1.SIF");
                sinModelFileBuff.WriteSifFile(sifModelFileBuffName);
                sinModelFileBuffName = sifModelFileBuffName;
            }
            return sinModelFileBuffName;
        }

        /// <summary>
        /// <para>Reads model [<see cref="SifDefinitions.SifModelFileExt07"/> or <see cref="SifDefinitions.SifModelFileExt08"/> or <see cref="SifDefinitions.SifModelFileExt09"/> or <see cref="SifDefinitions.SifModelDatFileExt"/>] data</para>
        /// Model file format <see cref="DNV.Sesam.SifApi.IO.ModelFileReader07"/> store internally data data as double. Data may cause loss of precision.
        /// This methods will write a model <u>without</u> loss of precision. This method will <u>not</u> overwrite the original file.
        /// Store the data in a new sin file and create a dictionary with table of contents <c>Dictionary{string, ITableOfContents{int}}</c> and a sorted dictionary with the data
        /// <c>SortedDictionary{string, SortedDictionary{ISifIndex, List{ISifData}}}</c>
        /// </summary>
        public static KeyValuePair<SortedDictionary<string,
                                               ITableOfContents<int>>,
                                               SortedDictionary<string, SortedDictionary<ISifIndex, List<ISifData>>>>
                                               ReadModelData(string inputFolder, string outputFolder, string fileName, StreamWriter streamWriter)
        {
            FileInfo file = new FileInfo(fileName);
            if (file.Exists)
            {
                int missing = 0;
                // The temporary folder holds the reader's converted files. It is deleted after
                // the using block has disposed the reader, also when an exception escapes.
                var tempFolder = Tools.GetTmpFolderName(inputFolder, "_mod_tmp");

                // Create a directory on the file system to store the converted and processed data files
                Directory.CreateDirectory(tempFolder);
                KeyValuePair<SortedDictionary<string, ITableOfContents<int>>, SortedDictionary<string, SortedDictionary<ISifIndex, List<ISifData>>>> listOfSifModelData = default;

                try
                {
                    using (ISifDataReader sifModelFileAdapter = SesamDataFactory.CreateReader(tempFolder, fileName))
                    {
                        // Any missing item reported by CreateModel leaves the result at default, with
                        // both dictionaries null.
                        missing = sifModelFileAdapter.CreateModel();
                        if (missing == 0)
                        {
                            listOfSifModelData = HandleModelData(sifModelFileAdapter, streamWriter);
                        }
                    }
                }
                finally
                {
                    // delete all temporary / file system resident data files
                    Directory.Delete(tempFolder, true);
                }

                return listOfSifModelData;
            }
            else
            {
                streamWriter.WriteLine("TestSinSifReadWrite.TestRoundTripSifSinSinSifCompare - Model file not found - file = " + file.FullName);
                return default;
            }
        }

        /// <summary>
        /// Read model file [<see cref="SifDefinitions.SifModelFileExt07"/> or <see cref="SifDefinitions.SifModelFileExt08"/> or <see cref="SifDefinitions.SifModelFileExt09"/> or <see cref="SifDefinitions.SifModelDatFileExt"/>] and
        /// store the data in a dictionary with table of contents <c>Dictionary{string, ITableOfContents{int}}</c> and a sorted dictionary with the data
        /// <c>SortedDictionary{string, SortedDictionary{ISifIndex, List{ISifData}}}</c>
        /// </summary>
        public static KeyValuePair<SortedDictionary<string,
                                               ITableOfContents<int>>,
                                               SortedDictionary<string, SortedDictionary<ISifIndex, List<ISifData>>>>
                                               HandleModelData(ISifDataReader sifModelFileAdapter, StreamWriter streamWriter)
        {
            var listOfSifData = new SortedDictionary<string, SortedDictionary<ISifIndex, List<ISifData>>>();
            foreach (KeyValuePair<string, ITableOfContents<int>> kvp in sifModelFileAdapter.GetToc())
            {
                // Only types with index information are kept. Other types are logged and left out,
                // so they are never compared.
                if (CoreDefinitions.GetInfoAboutIndexInfo(kvp.Key) > 0)
                {
                    // Keys are upper case so both reads and the table-of-contents lookups use the
                    // same spelling.
                    var name = kvp.Key.ToUpperInvariant();
                    var listOfSifData1 = sifModelFileAdapter.ReadAll(name, kvp.Value.Count);
                    var listOfSpecificSifData = new SortedDictionary<ISifIndex, List<ISifData>>();
                    foreach (var sifData in listOfSifData1)
                    {
                        int[] index = null;
                        // Length-first types already carry their data in the layout GetIndexInfo
                        // expects. Other types are shifted left first.
                        if (CoreDefinitions.IsLengthFirstDataType(name))
                        {
                            if (!CoreDefinitions.GetIndexInfo(name, sifData.Data, ref index))
                            {
                                streamWriter.WriteLine("TestSinSifReadWrite.TestRoundTripSifSinSinSifCompare - Index info is not defined for data type = " + name.Trim().ToUpperInvariant());
                                // One record without index information discards the whole model,
                                // not just that type.
                                return default;
                            }
                        }
                        else
                        {
                            if (!CoreDefinitions.GetIndexInfo(name, CoreDefinitions.ResizeAndShiftLeft(sifData.Data), ref index))
                            {
                                streamWriter.WriteLine("TestSinSifReadWrite.TestRoundTripSifSinSinSifCompare - Index info is not defined for data type = " + name.Trim().ToUpperInvariant());
                                return default;
                            }
                        }
                        // Records sharing the same index triple are grouped in read order, which
                        // is the order Compare relies on.
                        ISifIndex si = SifIndexFactory.Create(index[0], index[1], index[2]);
                        if (!listOfSpecificSifData.TryGetValue(si, out var list))
                        {
                            list = new List<ISifData>();
                            listOfSpecificSifData.Add(si, list);
                        }
                        list.Add(sifData);
                    }
                    listOfSifData.Add(name, listOfSpecificSifData);
                }
                else
                {
                    streamWriter.WriteLine("Data type is not verified -- name = " + kvp.Key.Trim().ToUpperInvariant());
                }
            }
            // The table of contents is returned unfiltered. It may list types that were dropped
            // above, which is why WriteSinFile looks types up in it rather than iterating it.
            return new KeyValuePair<SortedDictionary<string, ITableOfContents<int>>, SortedDictionary<string, SortedDictionary<ISifIndex, List<ISifData>>>>(sifModelFileAdapter.GetToc(), listOfSifData);
        }

        /// <summary>
        /// Lookup in a SIF file record defined by <param name="data"></param>For debug purposes only.
        /// </summary>
        public static void lookupSIF(string cardname, SortedDictionary<string, SortedDictionary<ISifIndex, List<ISifData>>> listOfData, StreamWriter logFile)
        {
            // The card name is trimmed before lookup, so it must match the key stored by
            // HandleModelData.
            if (listOfData.TryGetValue(cardname.Trim(), out var list))
            {
                int maxFirstIndex = 0;
                foreach (KeyValuePair<ISifIndex, List<ISifData>> kvp in list)
                {
                    ISifIndex key = kvp.Key;
                    List<ISifData> value = kvp.Value;
                    // One line per index triple, followed by all values of every record at that
                    // index on a single line.
                    logFile.WriteLine(cardname + " index: " + key.FirstIndex.ToString() + "    " + key.SecndIndex.ToString() + "    " + key.ThirdIndex.ToString());
                    if (key.FirstIndex > maxFirstIndex)
                    {
                        maxFirstIndex = key.FirstIndex;
                    }
                    logFile.Write("   ");
                    foreach (var sifData in value)
                    {
                        var v1 = sifData.Data;
                        for (int j = 0; j < v1.Length; j++)
                        {
                            logFile.Write("    " + v1[j].ToString());
                        }
                    }
                    logFile.WriteLine("\n ");
                }
            }
        }

        /// <summary>
        /// get SESAM, VERSION and Date for the model
        /// </summary>
        public static string[] GetModelDate(string Folder, string fileName)
        {
            // If the file is missing or CreateModel reports missing items, all three entries stay
            // null.
            var modelInfo = new string[3];

            FileInfo fileAdapter = new FileInfo(fileName);
            if (fileAdapter.Exists)//Check the file
            {

                var tempPath = Tools.GetTmpFolderName(Folder, "_DAT_tmp");

                // Create a directory on the file system to store the converted and processed data files
                Directory.CreateDirectory(tempPath);

                using (ISifDataReader sifModelFileAdapter = SesamDataFactory.CreateReader(tempPath, fileName))
                {
                    // The temporary folder is created first because the reader writes its
                    // converted data there.
                    int missing = sifModelFileAdapter.CreateModel();//Parse the file 
                    if (missing == 0)
                    {
                        int count = (int)sifModelFileAdapter.GetCount("DATE");
                        // The padded eight-character card name is used for the read calls.
                        sifModelFileAdapter.SetFirstTimeReadAll("DATE    ");
                        List<ISifData> data = sifModelFileAdapter.ReadAll("DATE    ", count);
                        bool found = false;
                        foreach (var sifData in data)
                        {
                            var list = sifData.TextList;
                            for (var i = 0; i < list.Count; i++)
                            {
                                // Only a line containing both markers is parsed. Any other line
                                // sets the fallback values until a matching line is found, so the
                                // fallback remains whenever none is. A matching line ends the scan
                                // of the current record only, and later DATE records are still
                                // examined.
                                if (list[i].Contains("PROGRAM:") && list[i].Contains("GeniE"))
                                {
                                    // PROGRAM....SESAM GeniE 8.11 ,VERSION: 1.0.0.1 ,30-JUL-2024....
                                    var listOfItems = list[i].Split(new char[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                                    for (int j = 0; j < listOfItems.Length; j++)
                                    {
                                        if (listOfItems[j] == "SESAM")
                                        {
                                            // The token after SESAM is joined to it, giving the
                                            // program name. A line ending at SESAM would index
                                            // past the array.
                                            modelInfo[0] = listOfItems[j] + " " + listOfItems[j+1];
                                        }
                                        else if (listOfItems[j] == "VERSION:")
                                        {
                                            // The version and date are taken as the two tokens
                                            // after VERSION:, so both must be present.
                                            modelInfo[1] = listOfItems[j + 1];
                                            modelInfo[2] = listOfItems[j + 2];
                                        }
                                    }
                                    found = true;
                                    break;
                                }
                                else if (!found)
                                {
                                    modelInfo[0] = "SESAM GeniE";
                                    modelInfo[1] = "V8.11-00";
                                    modelInfo[2] = "30-JUL-2024";
                                }
                            }
                        }
                    }
                    // The reader is closed before the temporary folder is deleted, so none of its
                    // files are still open.
                    sifModelFileAdapter.Close();
                }
                // delete all temporary / file system resident data files
                Directory.Delete(tempPath, true);
            }

            return modelInfo;
        }
    }
}
