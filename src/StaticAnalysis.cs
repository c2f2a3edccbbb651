/*
 * Reads a static result model through the SifApi library and works on its beam end forces in four
 * ways. It combines them with earthquake or characteristic element forces, extracts per-element
 * force histories and support reaction sums over result cases, and writes combined forces back as
 * new result records. OpenSifModel must run before anything else, because every other method reads
 * the FEModel it stores. The log must also be set first, through SetLogFile or through
 * GetSimulationResults, which calls it. Load-case lookups go through find_ires, which uses name
 * and number maps that EqkLoadCombination and CombineElementForces copy from the model. Support
 * sums flow from SumAllForces_at_SupportNodes through SumForces_at_Node to AddBnload.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DNV.Sesam.SifApi.Core;
using DNV.Sesam.SifApi.IO;

namespace SINReadAndProcessing
{
    /// <summary>
    /// Holds one opened model together with the lookup maps, the case list, the log and the debug
    /// flag that its methods share. Calls on one instance therefore always work on whichever model
    /// was opened last.
    /// </summary>
    public class StaticAnalysis
    {
        /// <summary>
        /// Set only by OpenSifModel. Every other member uses it without a null check, so calling
        /// them before OpenSifModel throws.
        /// </summary>
        private FEModel _FEmodel;
        /// <summary>
        /// Copied from the model at the start of EqkLoadCombination and CombineElementForces and
        /// read by find_ires in NAME mode. find_ires works only after one of those two has run.
        /// </summary>
        private IDictionary<string, int> LCName_IRES;
        /// <summary>
        /// Number-to-ires counterpart of LCName_IRES. It is set at the same points and read by
        /// find_ires in every mode other than NAME.
        /// </summary>
        private IDictionary<int, int> LCNumber_IRES;
        /// <summary>
        /// Filled by SetupLoadCasesList with every RDRESREF key, in dictionary order. GetBSLD
        /// iterates it.
        /// </summary>
        private List<int> LoadCaseTimeSeries;
        /// <summary>
        /// Supplied from outside through SetLogFile. This class writes to it but never opens,
        /// flushes or closes it.
        /// </summary>
        private StreamWriter logFile;
        /// <summary>
        /// Off by default. When on, the support-sum and base-load methods write every intermediate
        /// sum to the log, and GetBSLD limits its parallel loop to one worker.
        /// </summary>
        private bool debug; // The debug flag
        public IDictionary<string, double> LCombinationTable { get; set; }
        public StaticAnalysis()
        {
            debug = false;
        }
        ~StaticAnalysis()
        { //Destructor 
        }
        /// <summary>
        /// Builds the FEModel from FullFileName inside a freshly named work folder under Folder,
        /// and returns the reader's CreateModel code, where 0 means success. The first statements
        /// write to logFile, so SetLogFile must have been called before this.
        /// </summary>
        public int OpenSifModel(string Folder, string FullFileName)
        {
            int err = 0;
            //create a temporary folder to avoid mutiple-reading from the same sifffile 
            string tmpFolder = Tools.GetTmpFolderName(Folder, Path.GetRandomFileName() + "_sta_tmp");
            logFile.WriteLine("\nFolder       " + Folder);
            logFile.WriteLine("tmpFolder    " + tmpFolder);
            // The folder name ends in a random file name, so repeated or concurrent opens of the
            // same source each get their own work area.
            System.IO.Directory.CreateDirectory(tmpFolder);

            //copy file into the temp file, so that the source file is not affected
            try
            {
                // The reader is given tmpFolder as its working folder, and FullFileName is passed
                // through unchanged.
                using (ISifDataReader reader = SesamDataFactory.CreateReader(tmpFolder, FullFileName))
                {
                    err = reader.CreateModel();
                    // A nonzero code is only printed and logged. The model is still built below,
                    // and the code is returned so the caller can decide what to do.
                    if (err != 0 || reader == null)
                    {
                        Console.WriteLine(" *** Error -  Error at reading Static_R1.SIN =" + err);
                        logFile.WriteLine(" *** Error -  Error at reading Static_R1.SIN =" + err);
                    }
                    else
                    {
                    }

                    // The FEModel is constructed while the reader is still open, before the using
                    // block disposes the reader and before the finally block deletes the work
                    // folder.
                    _FEmodel = new FEModel(reader);
                }
            }
            finally
            {
                // Runs on every path, including when reading throws, so the random folder and
                // everything in it is removed. An exception from reading still propagates after
                // the delete.
                System.IO.Directory.Delete(tmpFolder, true);// whether to save or delete the temorary folder
            }

            return err;
        }
        /// <summary>
        /// Must be called before OpenSifModel and before any method that logs, because none of them
        /// create a writer of their own.
        /// </summary>
        public void SetLogFile(StreamWriter FileDebug)
        {
            logFile = FileDebug;
        }
        public void SetDebug(bool action)
        {
            debug = action;
        }
        /// <summary>
        /// Returns null until OpenSifModel has run.
        /// </summary>
        public FEModel GetFEModel()
        {
            return _FEmodel;
        }
        /// <summary>
        /// Validates every load case named in LoadComb first and returns null on the first bad one.
        /// It then builds, for each supported element, a [6,3] end-force array: the factored sum of
        /// the static cases, combined with the factored earthquake forces by
        /// LoadComb.EQKCombinationType. The result is keyed by element number.
        /// </summary>
        public IDictionary<int, double[,]> EqkLoadCombination(IDictionary<int, double[,]> ElmtEqkForce, LoadCombination LoadComb, string LCNameOption)
        {
            Dictionary<int, double[,]> Newresults = new Dictionary<int, double[,]>();
            // These assignments feed find_ires. Without them, the lookups below would use the maps
            // of an earlier call or be null.
            LCNumber_IRES = _FEmodel.LCNumberIRESMap;
            LCName_IRES = _FEmodel.LCNameIRESMap;
            IDictionary<int, double[]> resultcase = _FEmodel.RDRESREF;

            // A positive NumBSELL only produces a warning and does not stop the combination.
            int numBsell = _FEmodel.NumBSELL;
            if (numBsell > 0)
            {
                logFile.WriteLine("\n * Warning: BSELL cards in Static analysis result. Please check the option of load combination.");
            }

            // check resultcase in load combination
            IDictionary<string, double> loadCaseFactor = LoadComb.LoadcaseFactor;
            // The first pass only checks the cases and logs them. Any failure returns null before
            // a single element has been combined, so the caller never receives a partial result.
            foreach (KeyValuePair<string, double> kmember in loadCaseFactor)
            {
                string loadCaseName = kmember.Key;
                double factor = kmember.Value;
                string lcname = loadCaseName.Trim();

                // find_ires returns -1 when the name or number is unknown. That value sends the
                // entry to the EQK branch or to the error branch below.
                int ires = find_ires(loadCaseName, LCNameOption);

                logFile.WriteLine("Loadcase: " + lcname + "  ires= " + ires.ToString());
                if (ires > 0)// static load cases
                {
                    double[] arr;
                    if (resultcase.TryGetValue(ires, out arr))
                    {
                        // Column 4 holds the case type and column 5 the complex flag. Complex
                        // results, type 1 and any type of 100 or more are each rejected with an
                        // immediate null.
                        int typca = (int)arr[4];
                        int iscom = (int)arr[5];
                        logFile.WriteLine("LC_ires:  " + ires.ToString() + "  " + arr[1].ToString() + "  " + arr[2].ToString() + "  " + arr[3].ToString() + "  " + arr[4].ToString() + "  " + arr[5].ToString());
                        if (iscom > 0)
                        {
                            logFile.WriteLine(" *** Error - LC_ires - " + ires.ToString() + " is Complex. error !");
                            return null;
                        }
                        if (typca == 1)
                        {
                            logFile.WriteLine(" *** Error - LC_ires - " + ires.ToString() + " is an eigenmode. error !");
                            return null;
                        }
                        if (typca >= 100)
                        {
                            logFile.WriteLine(" *** Error - LC_ires - " + ires.ToString() + " is a load combination. error !");
                            return null;
                        }
                    }
                    else
                    {
                        logFile.WriteLine(" *** Error - LC_ires - " + ires.ToString() + " is not found in RDRESREF. error !");
                        return null;
                    }
                }
                else if (lcname == "EQK" || lcname == "eqk")
                {
                    // Here only the spellings EQK and eqk are accepted as the earthquake entry. A
                    // name such as Eqk falls through to the error branch, and the whole call
                    // returns null.
                    logFile.WriteLine("LC is EQK");
                }
                else
                {
                    // Any other unresolved name aborts the call. The log records -1 as the ires,
                    // together with the name as given.
                    logFile.WriteLine(" *** Error - LC_ires - " + ires.ToString() + " has error!");
                    logFile.WriteLine(" *** Error -  LCName " + loadCaseName + " is not found in static model!");
                    return null;
                }
            }


            logFile.WriteLine("\n Do Load combination ");

            string eqkcombtype = LoadComb.EQKCombinationType;
            // Second pass over every element in GELMT. Only type 15 elements that are not marked
            // non-structural get an entry in the result.
            foreach (KeyValuePair<int, int[]> kmember in _FEmodel.GELMT)
            {
                int ielno = kmember.Key;
                int[] arr = kmember.Value;
                int elnam1 = arr[0];
                int eltype = arr[1];
                int nodend = arr[2];
                // The flag sits right after the node list. For example, with nodend 2 the nodes
                // occupy indices 3 and 4, and this reads index 5.
                int nonstru = arr[2 + nodend + 1];

                // Other element types are logged and left out. This is one reason the element
                // count check at the end can differ.
                if (eltype != 15)
                {
                    logFile.WriteLine("Element " + ielno.ToString() + " Type - " + eltype.ToString() + " not supported.");
                }
                else if (nonstru == 2)
                {
                    logFile.WriteLine("Non-Structural Element " + ielno.ToString() + " is skipped in eqk load combination.");
                }
                else
                {
                    double[,] eltforce = new double[6, 3]; // Ni Qy Qz Mx My Mz 
                    double[,] eltforce_eqk = new double[6, 3];
                    for (int i = 0; i < 6; i++)
                    {
                        eltforce[i, 0] = 0;
                        eltforce[i, 1] = 0;
                        eltforce[i, 2] = 0;
                        eltforce_eqk[i, 0] = 0;
                        eltforce_eqk[i, 1] = 0;
                        eltforce_eqk[i, 2] = 0;
                    }
                    // check resultcase in load combination
                    foreach (KeyValuePair<string, double> kmember_2 in loadCaseFactor)
                    {
                        string loadCaseName = kmember_2.Key;
                        double factor = kmember_2.Value;
                        string lcname = loadCaseName.Trim();
                        // The case name is resolved again for every element, so each combination
                        // entry costs one map lookup per element.
                        int ires = find_ires(loadCaseName, LCNameOption);
                        if (ires > 0)// static load cases
                        {
                            // A null array means the element has no stored forces for that case.
                            // That case then adds nothing to this element.
                            double[,] arr_forces = _FEmodel.GetIELNOEndForcesFromlistRVFORCES(ielno, ires);
                            if (arr_forces != null)
                            {
                                for (int j = 0; j < 6; j++)
                                {
                                    eltforce[j, 0] += factor * arr_forces[j, 0];
                                    eltforce[j, 1] += factor * arr_forces[j, 1];
                                    eltforce[j, 2] += factor * arr_forces[j, 2];
                                }
                            }
                        }
                        // The comparison ignores letter case here. The entry's factor scales the
                        // element's forces taken from ElmtEqkForce.
                        if (lcname.ToUpper() == "EQK")
                        {
                            // Get element forces from IELEMN generated 
                            double[,] eqkforces;
                            ElmtEqkForce.TryGetValue(ielno, out eqkforces);
                            if (eqkforces != null)
                            {
                                for (int j = 0; j < 6; j++)
                                {
                                    // These lines assign rather than add. If the combination holds
                                    // both EQK and eqk, the later entry overwrites the earlier
                                    // one. Elements missing from ElmtEqkForce keep a zero
                                    // earthquake part.
                                    eltforce_eqk[j, 0] = factor * eqkforces[j, 0];
                                    eltforce_eqk[j, 1] = factor * eqkforces[j, 1];
                                    eltforce_eqk[j, 2] = factor * eqkforces[j, 2];
                                }
                            }
                        }

                    }

                    //combine response


                    double[,] result = combine_ElementForce(eltforce, eltforce_eqk, eqkcombtype.Trim());
                    // The combined array comes from combine_ElementForce with the trimmed type.
                    // For example, a static start axial force of 100 with a factored earthquake
                    // part of 30 gives 130 for TENSION and 70 for COMPRESSION.
                    if (!Newresults.ContainsKey(ielno))
                    {
                        Newresults.Add(ielno, result);
                    }
                }

            }

            //Check errors!!

            logFile.WriteLine("   eqk  force number of elements: " + ElmtEqkForce.Count.ToString());
            logFile.WriteLine("combine force number of elements: " + Newresults.Count.ToString());
            // ElmtEqkForce may hold elements that this method skips, such as non-type-15 or
            // non-structural ones, so a count mismatch only produces a warning.
            if (ElmtEqkForce.Count != Newresults.Count)
            {
                logFile.WriteLine(" * Warning - Number of element forces are not matched!");
            }
            // The debug dump prints columns 0 and 2 of each combined array as f1 and f2. Column 1
            // is not printed.
            if (debug)
            {
                foreach (KeyValuePair<int, double[,]> k in Newresults)
                {
                    int ielno = k.Key;
                    double[,] forces = k.Value; // Ni Qy Qz Mx My Mz 
                    logFile.WriteLine("\nElement ielno = " + ielno.ToString());
                    logFile.WriteLine(" f1=  " + forces[0, 0].ToString() + "  " + forces[1, 0].ToString() + "  " + forces[2, 0].ToString() + "  " + forces[3, 0].ToString() + "  " + forces[4, 0].ToString() + "  " + forces[5, 0].ToString());
                    logFile.WriteLine(" f2=  " + forces[0, 2].ToString() + "  " + forces[1, 2].ToString() + "  " + forces[2, 2].ToString() + "  " + forces[3, 2].ToString() + "  " + forces[4, 2].ToString() + "  " + forces[5, 2].ToString());
                }
            }
            return Newresults;
        }
        /// <summary>
        /// Combines one six-component static vector with one earthquake vector. Component 0 follows
        /// the rule named by eqkcombtype. Components 1 to 5 are either added (LINEAR) or pushed
        /// away from zero in the direction of the static sign. Both inputs need at least six
        /// values.
        /// </summary>
        private double[] combineEqkForce(double[] stafor, double[] eqkfor, string eqkcombtype)
        {
            // eqk  - "Linear" , "Tension", "Compression", "Maximum"
            double[] result = new double[6];
            for (int i = 0; i < 6; i++)
            {
                result[i] = 0.0;
            }

            // Axial rule: TENSION adds, COMPRESSION subtracts, and MAXIMUM follows the static
            // sign. LINEAR and any unrecognised type add. The string is compared after ToUpper, so
            // letter case does not matter.
            if (eqkcombtype.ToUpper() == "TENSION")
                result[0] = stafor[0] + eqkfor[0];
            else if (eqkcombtype.ToUpper() == "COMPRESSION")
                result[0] = stafor[0] - eqkfor[0];
            else if (eqkcombtype.ToUpper() == "MAXIMUM")
            {// find the largest absolute value!
                // For a negative static value the earthquake part is subtracted. For example,
                // static -50 with earthquake 20 gives -70, and static 50 gives 70. A static value
                // of exactly 0 takes the adding branch.
                if (stafor[0] < 0)
                    result[0] = stafor[0] - eqkfor[0];
                else
                    result[0] = stafor[0] + eqkfor[0];
            }
            else
                result[0] = stafor[0] + eqkfor[0];


            // Only LINEAR adds components 1 to 5 directly. Every other type, including TENSION and
            // COMPRESSION, uses the sign-following rule below.
            if (eqkcombtype.ToUpper() == "LINEAR")
            {
                for (int i = 1; i < 6; i++)
                {
                    result[i] = stafor[i] + eqkfor[i];
                }
            }
            else
            {
                for (int i = 1; i < 6; i++)
                {
                    // Example: static shear -3 with earthquake 2 gives -5, while static 3 gives 5.
                    // With a non-negative earthquake part, this moves the value away from zero on
                    // the static side.
                    if (stafor[i] < 0)
                        result[i] = stafor[i] - eqkfor[i];
                    else
                        result[i] = stafor[i] + eqkfor[i];
                }
            }

            return result;
        }
        /// <summary>
        /// Applies combineEqkForce to each of the three columns of the [6,3] arrays separately.
        /// Each column is copied into a six-value vector, combined, and written back into the same
        /// column. Both inputs must be at least 6 by 3.
        /// </summary>
        private double[,] combine_ElementForce(double[,] force_s, double[,] force_e, string CombinationType)
        {
            double[,] result = new double[6, 3];

            for (int i = 0; i < 3; i++)
            {
                double[] f1 = new double[6];
                double[] f2 = new double[6];
                for (int j = 0; j < 6; j++)
                {
                    f1[j] = force_s[j, i]; //Ni, Qy, Qz, Mx, My, Mz
                    f2[j] = force_e[j, i];
                }
                double[] cf = combineEqkForce(f1, f2, CombinationType);
                for (int j = 0; j < 6; j++)
                {
                    result[j, i] = cf[j];
                }
            }

            return result;
        }


        /// <summary>
        /// Maps a load case, given either by name or by number text, to its result case index
        /// (ires). It returns -1 when the case is not found. The maps come from the fields set by
        /// EqkLoadCombination or CombineElementForces.
        /// </summary>
        private int find_ires(string LCName, string LCNameOption)
        {
            int ires = -1;
            // Any option other than NAME, in any letter case, is treated as a numeric case number.
            if (LCNameOption.ToUpper() == "NAME")
            {
                if (LCName_IRES.ContainsKey(LCName.Trim()))
                {
                    LCName_IRES.TryGetValue(LCName.Trim(), out ires);
                }
            }
            else
            {
                int value;
                // Text that is not an integer becomes -1. That value is then looked up like any
                // other number, so the result stays -1 unless the map has a key of -1.
                if (!int.TryParse(LCName.Trim(), out value))
                {
                    value = -1;
                }

                if (LCNumber_IRES.ContainsKey(value))
                {
                    LCNumber_IRES.TryGetValue(value, out ires);
                }
            }
            return ires;
        }


        /// <summary>
        /// Writes a header, then one line per TDLOAD load case and one line per load combination.
        /// Each line shows the index from the model's map and the trimmed name.
        /// </summary>
        public void PrintLCNames(StreamWriter File)
        {
            Tools.PrintHeader(File);
            File.WriteLine("\n{0, 50}", "Loadcases(TDLOAD) in Static Analysis");
            string head = string.Format("\n{0,20} {1,-16}", "Index", "Name");
            File.WriteLine(head);
            foreach (KeyValuePair<string, int> k in _FEmodel.LCNameTDLOAD)
            {
                // The 18-wide label, the index and the left-aligned name form each row. An index
                // wider than two characters simply pushes the name to the right.
                string s = string.Format("{0,18} {1,-2} {2,-16}", "Loadcase", k.Value, k.Key.Trim());
                File.WriteLine(s);
            }
            foreach (KeyValuePair<string, int> k in _FEmodel.LCombNameIRES)
            {
                string s = string.Format("{0,18} {1,-2} {2,-16}", "LoadComb", k.Value, k.Key.Trim());
                File.WriteLine(s);
            }
        }

        /// <summary>
        /// Groups the type 3 result cases into buckets of NBUF consecutive RDRESREF records and
        /// zeroes columns 1 to 5 of BSLD for each of them. Example with NumRES 10 and NBUF 4: n is
        /// (10-2)/4 = 2, so three lists hold records 1–4, 5–8 and 9–10. NBUF must be positive.
        /// </summary>
        public List<int>[] SplitLoadCases(int NumRES, int NBUF, ref double[,] BSLD)
        {
            //NumRES is the number of records in static analysis
            //NBUF is to define how many records to be considered each time! (sometimes better to give a large numebr to avoid potantial mistakes ?)
            int n = (NumRES - NumRES % NBUF) / NBUF;
            // The array holds n+1 lists. If the model has more records than NumRES, the bucket
            // index can run past the end and throw once the count reaches (n+1)*NBUF. With NumRES
            // equal to the record count, this cannot happen.
            List<int>[] Loadcases = new List<int>[n + 1];
            int k = 0;
            int m = 0; //match index for array
            Loadcases[m] = new List<int>();

            foreach (KeyValuePair<int, double[]> kress in _FEmodel.RDRESREF)
            {
                k++;
                int ires = kress.Key;
                double[] reslc = kress.Value;
                int typca = (int)reslc[4];
                // Only type 3 cases go into a bucket, but every record counts toward filling the
                // current bucket. A bucket can therefore be short or empty.
                if (typca == 3) //local load cases
                {
                    Loadcases[m].Add(ires);
                    // Column 0 of BSLD is left untouched. BSLD must have at least ires+1 rows and
                    // 6 columns.
                    for (int j = 1; j < 6; j++)
                    {
                        BSLD[ires, j] = 0.0;
                    }
                }
                // After every NBUF records a fresh list is started. When the record count is an
                // exact multiple of NBUF, the last list stays empty.
                if (k == NBUF)
                {
                    k = 0;
                    m++;
                    Loadcases[m] = new List<int>();
                }
            }

            return Loadcases;
        }

        /// <summary>
        /// Rebuilds the case list from scratch, including every RDRESREF key whatever its type.
        /// Calling it again drops the previous list.
        /// </summary>
        public void SetupLoadCasesList()
        {
            LoadCaseTimeSeries = new List<int>();
            foreach (KeyValuePair<int, double[]> kress in _FEmodel.RDRESREF)
            {
                int ires = kress.Key;
                double[] reslc = kress.Value;
                int typca = (int)reslc[4];
                LoadCaseTimeSeries.Add(ires);
            }
        }

        /// <summary>
        /// Returns, for one element, a table with one row per result case index and six columns.
        /// The columns are: max tension, max compression, max resultant shear, max resultant
        /// bending, max absolute torque, and a zero column. Only type 3 cases get values; all other
        /// rows stay zero.
        /// </summary>
        public double[,] GetTimeSeries_of_ForceComponent(int ELNO)
        {

            double[] SafacPERM1 = _FEmodel.GetSAFAC(ELNO);

            int size_LC = _FEmodel.RDRESREF.Count;
            // Rows are addressed by ires directly, so every ires must be at most the RDRESREF
            // count. Row 0 stays zero unless a case has ires 0.
            double[,] values = new double[size_LC + 1, 6];

            // Cases run in parallel, and each iteration writes only the row of its own ires.
            Parallel.ForEach(_FEmodel.RDRESREF,
                lc =>
                {
                    int ires = lc.Key;
                    double[] reslc = lc.Value;
                    int typca = (int)reslc[4];

                    // The row is cleared first, so a non-type-3 case leaves a row of zeros.
                    for (int i = 1; i <= 6; i++)
                    {
                        values[ires, i - 1] = 0;
                    }
                    if (typca == 3) //local load cases
                    {
                        // The result is read as a [6,3] array with rows Ni, Qy, Qz, Mx, My, Mz.
                        // Each case below scans its three columns.
                        double[,] eltfor = _FEmodel.GetOneElmtForcesFromBeam15Forces(ires, ELNO);
                        //ForceComponents[i, j]:  0 Start tension (+); 1 Start Shear Out;    2 Start Shear In;  3 Mx;  4 My;  5 Mz;  6 bm;

                        for (int i = 1; i <= 6; i++)
                        {
                            double maxValue, minValue, sqrValue1, sqrValue2, atXStart;
                            switch (i)
                            {
                                // Only positive axial values count. For example, column values -5,
                                // 3 and 8 give 8. An element with no positive value gives 0.
                                case 1: // max tension
                                    maxValue = 0.0;
                                    for (int j = 0; j < 3; j++)
                                    {
                                        double value = Math.Max(0, eltfor[0, j]);
                                        if (maxValue < value) maxValue = value; // find the max only among tension. Why not combined with tension???
                                    }
                                    values[ires, i - 1] = maxValue;
                                    break;
                                // The mirror of tension: with -5, 3 and 8 the result is -5. An
                                // element without compression gives 0.
                                case 2: // max Compression!
                                    minValue = 0.0;
                                    for (int j = 0; j < 3; j++)
                                    {
                                        double value = Math.Min(0, eltfor[0, j]);
                                        if (value < minValue) minValue = value;
                                    }
                                    values[ires, i - 1] = minValue;
                                    break;
                                // The largest sqrt(Qy²+Qz²) over the three columns. For example,
                                // Qy 3 and Qz 4 give 5. The value is never negative.
                                case 3: // max shear
                                    sqrValue1 = 0.0;
                                    for (int j = 0; j < 3; j++)
                                    {
                                        double value = Math.Sqrt(eltfor[1, j] * eltfor[1, j] + eltfor[2, j] * eltfor[2, j]); // find the max combination between Qy and Qz
                                        if (Math.Abs(value) > Math.Abs(sqrValue1)) sqrValue1 = value;
                                    }
                                    values[ires, i - 1] = sqrValue1;
                                    break;
                                // The same resultant rule applied to My and Mz. Mx is handled
                                // separately in the torque column.
                                case 4: // max bm !
                                    sqrValue2 = 0.0;
                                    for (int j = 0; j < 3; j++)
                                    {
                                        double value = Math.Sqrt(eltfor[4, j] * eltfor[4, j] + eltfor[5, j] * eltfor[5, j]); // find the max combination between My and Mz?
                                        if (Math.Abs(value) > Math.Abs(sqrValue2)) sqrValue2 = value;
                                    }
                                    values[ires, i - 1] = sqrValue2;
                                    break;
                                // Stores the largest absolute Mx, so the column loses its sign.
                                case 5: // Max torque Mx.
                                    atXStart = 0.0;
                                    for (int j = 0; j < 3; j++)
                                    {
                                        double value = Math.Abs(eltfor[3, j]);
                                        if (Math.Abs(value) > Math.Abs(atXStart)) atXStart = value;
                                    }
                                    values[ires, i - 1] = atXStart;
                                    break;
                                // The sixth column is always written as zero, both here and in the
                                // default branch.
                                case 6:
                                    values[ires, i - 1] = 0;
                                    break;
                                default:
                                    values[ires, i - 1] = 0;
                                    break;
                            }
                        }
                    }
                }
            );
            return values;
        }

        /// <summary>
        /// For cases with ires in [start, end] and type 3, this fills a per-element table, in the
        /// layout of GetTimeSeries_of_ForceComponent, and a [6,2] table of signed peak value and
        /// its ires. Key 0 in both dictionaries holds the support reaction sums rather than an
        /// element. Cases outside the range leave zero rows.
        /// </summary>
        public IDictionary<int, double[,]> GetTimeSeries_and_Maximum(List<int> elements, int start, int end, out Dictionary<int, double[,]> maxForces)
        {
            //for all the static loadcases related to SAFAC
            Dictionary<int, double[,]> results = new Dictionary<int, double[,]>();
            maxForces = new Dictionary<int, double[,]>();
            // Prepare Data for element Global Mtx in global coordinate system. 
            double[] eOrigin = new double[3] { 0, 0, 0 };

            // Coordinate system for SPM------ Y is vertical when you view it on screen?
            double[] ePoint1 = new double[3] { 1.0, 0.0, 0.0 }; //x'
            double[] eDefne3 = new double[3] { 0.0, 0.0, 1.0 }; //y'

            // The column swap below turns the matrix from Tools.ComputeCoordSystem3Pts into
            // eGlobalMTR. SumAllForces_at_SupportNodes uses it to express reactions.
            double[,] eGlobalMTR = Tools.ComputeCoordSystem3Pts(eOrigin, ePoint1, eDefne3);
            // For each row, the new column 1 is minus the old column 2, and the new column 2 is
            // the old column 1. For example, a row (a, b, c) becomes (a, -c, b).
            for (int i = 0; i < 3; i++)
            {
                double tmp = eGlobalMTR[i, 1];
                eGlobalMTR[i, 1] = -eGlobalMTR[i, 2];
                eGlobalMTR[i, 2] = tmp;
            }
            // Coordinate system Organized for old _FEModel-----  Z is vertical when you view it on screen
            double[] Origin = new double[3];

            double[] Baseload_JFTOT;

            int size_LC = _FEmodel.RDRESREF.Count;
            int ii = 0;
            foreach (KeyValuePair<int, double[]> lc in _FEmodel.RDRESREF)
            {
                int ires = lc.Key;
                double[] reslc = lc.Value;
                int typca = (int)reslc[4];

                // Cases outside the range are skipped entirely. They leave zero rows, and they are
                // not counted by ii.
                if (ires >= start && ires <= end)
                {

                    if (typca == 3) //local load cases
                    {
                        //IMPORTANT: 
                        //  the static analysis includes local loadcases for all the elements (for static analysis by elements), but the simulation in SFAM only includes the load cases for SAFAC elements (for simulation by SAFAC) 
                        //  the maximum values must only search in the loadcases of the related elements. Current work is only able to search among the loadcases defined in the simulation.
                        //  So, the maxvalue, bsld, tblt are not consistent!?

                        ii++;
                        // ii counts the qualifying cases, so the first type 3 case inside the
                        // range seeds every array, even when its ires is not 1.
                        foreach (int elmt in elements)
                        {
                            double[,] AllLC_sofforce_end = _FEmodel.GetIELNOEndForcesFromlistRVFORCES(elmt, ires);
                            // A missing force set is treated as all zeros, so the element still
                            // gets a row and can still seed its maxima.
                            if (AllLC_sofforce_end == null) AllLC_sofforce_end = new double[6, 3]; // no forces stored: zero

                            // The first qualifying case creates the element's tables. Every later
                            // case updates them through the else branch.
                            if (ii == 1) //ires is start from 1. if (ires == 1)   ??!!
                            {
                                double[,] maxValue = new double[6, 2];
                                // The table is sized to the full RDRESREF count plus one, whatever
                                // the range, because rows are addressed by ires.
                                double[,] values_element = new double[size_LC + 1, 6];
                                //ForceComponents[i, j]:  0 Start tension (+); 1 Start Shear Out;    2 Start Shear In;  3 Mx;  4 My;  5 Mz;  6 bm;
                                for (int i = 1; i <= 6; i++)
                                {
                                    double maxValue1, minValue1, sqrValue1, sqrValue2, atXStart;
                                    switch (i)
                                    {
                                        case 1: // max tension
                                            maxValue1 = 0.0;
                                            for (int j = 0; j < 3; j++)
                                            {
                                                double value = Math.Max(0, AllLC_sofforce_end[0, j]);
                                                if (maxValue1 < value) maxValue1 = value; // find the max only among tension. Why not combined with tension???
                                            }
                                            values_element[ires, i - 1] = maxValue1;
                                            break;
                                        case 2: // max Compression!
                                            minValue1 = 0.0;
                                            for (int j = 0; j < 3; j++)
                                            {
                                                double value = Math.Min(0, AllLC_sofforce_end[0, j]);
                                                if (value < minValue1) minValue1 = value;
                                            }
                                            values_element[ires, i - 1] = minValue1;
                                            break;
                                        case 3: // max shear
                                            sqrValue1 = 0.0;
                                            for (int j = 0; j < 3; j++)
                                            {
                                                double value = Math.Sqrt(AllLC_sofforce_end[1, j] * AllLC_sofforce_end[1, j] + AllLC_sofforce_end[2, j] * AllLC_sofforce_end[2, j]); // find the max combination between Qy and Qz
                                                if (Math.Abs(value) > Math.Abs(sqrValue1)) sqrValue1 = value;
                                            }
                                            values_element[ires, i - 1] = sqrValue1;
                                            break;
                                        case 4: // max bm !
                                            sqrValue2 = 0.0;
                                            for (int j = 0; j < 3; j++)
                                            {
                                                double value = Math.Sqrt(AllLC_sofforce_end[4, j] * AllLC_sofforce_end[4, j] + AllLC_sofforce_end[5, j] * AllLC_sofforce_end[5, j]); // find the max combination between My and Mz?
                                                if (Math.Abs(value) > Math.Abs(sqrValue2)) sqrValue2 = value;
                                            }
                                            values_element[ires, i - 1] = sqrValue2;
                                            break;
                                        case 5: // Max torque Mx.
                                            atXStart = 0.0;
                                            for (int j = 0; j < 3; j++)
                                            {
                                                double value = Math.Abs(AllLC_sofforce_end[3, j]);
                                                if (Math.Abs(value) > Math.Abs(atXStart)) atXStart = value;
                                            }
                                            values_element[ires, i - 1] = atXStart;
                                            break;
                                        case 6:
                                            values_element[ires, i - 1] = 0;
                                            break;
                                        default:
                                            values_element[ires, i - 1] = 0;
                                            break;
                                    }
                                    // The first case seeds each component's peak with its own
                                    // value and ires, even if that value is zero. Later cases
                                    // replace it only when strictly larger in magnitude.
                                    maxValue[i - 1, 0] = values_element[ires, i - 1];
                                    maxValue[i - 1, 1] = ires;
                                }

                                // The elements list must not repeat an element. The first case
                                // adds each element with Add, which throws on a duplicate key.
                                results.Add(elmt, values_element);
                                maxForces.Add(elmt, maxValue);
                            }
                            else
                            {
                                double[,] maxForcesC;
                                double[,] values_element;
                                // An element that has no tables yet, because it was absent when
                                // the first case ran, is silently skipped for this case.
                                if (maxForces.TryGetValue(elmt, out maxForcesC) && results.TryGetValue(elmt, out values_element))
                                {

                                    for (int i = 1; i <= 6; i++)
                                    {
                                        double maxValue, minValue, sqrValue1, sqrValue2, atXStart;
                                        switch (i)
                                        {
                                            case 1: // max tension
                                                maxValue = 0.0;
                                                for (int j = 0; j < 3; j++)
                                                {
                                                    double value = Math.Max(0, AllLC_sofforce_end[0, j]);
                                                    if (maxValue < value) maxValue = value; // find the max only among tension. Why not combined with tension???
                                                }
                                                values_element[ires, i - 1] = maxValue;
                                                break;
                                            case 2: // max Compression!
                                                minValue = 0.0;
                                                for (int j = 0; j < 3; j++)
                                                {
                                                    double value = Math.Min(0, AllLC_sofforce_end[0, j]);
                                                    if (value < minValue) minValue = value;
                                                }
                                                values_element[ires, i - 1] = minValue;
                                                break;
                                            case 3: // max shear
                                                sqrValue1 = 0.0;
                                                for (int j = 0; j < 3; j++)
                                                {
                                                    double value = Math.Sqrt(AllLC_sofforce_end[1, j] * AllLC_sofforce_end[1, j] + AllLC_sofforce_end[2, j] * AllLC_sofforce_end[2, j]); // find the max combination between Qy and Qz
                                                    if (Math.Abs(value) > Math.Abs(sqrValue1)) sqrValue1 = value;
                                                }
                                                values_element[ires, i - 1] = sqrValue1;
                                                break;
                                            case 4: // max bm !
                                                sqrValue2 = 0.0;
                                                for (int j = 0; j < 3; j++)
                                                {
                                                    double value = Math.Sqrt(AllLC_sofforce_end[4, j] * AllLC_sofforce_end[4, j] + AllLC_sofforce_end[5, j] * AllLC_sofforce_end[5, j]); // find the max combination between My and Mz?
                                                    if (Math.Abs(value) > Math.Abs(sqrValue2)) sqrValue2 = value;
                                                }
                                                values_element[ires, i - 1] = sqrValue2;
                                                break;
                                            case 5: // Max torque Mx.
                                                atXStart = 0.0;
                                                for (int j = 0; j < 3; j++)
                                                {
                                                    double value = Math.Abs(AllLC_sofforce_end[3, j]);
                                                    if (Math.Abs(value) > Math.Abs(atXStart)) atXStart = value;
                                                }
                                                values_element[ires, i - 1] = atXStart;
                                                break;
                                            case 6:
                                                values_element[ires, i - 1] = 0;
                                                break;
                                            default:
                                                values_element[ires, i - 1] = 0;
                                                break;
                                        }
                                        // if found a larger value, replace!
                                        if (Math.Abs(values_element[ires, i - 1]) > Math.Abs(maxForcesC[i - 1, 0]))
                                        {
                                            // The comparison is strict, so on equal magnitudes the
                                            // earlier ires is kept as the peak.
                                            maxForcesC[i - 1, 0] = values_element[ires, i - 1];
                                            maxForcesC[i - 1, 1] = ires;
                                        }
                                    }
                                }
                            }
                        }
                        //?!?!? To generate node-wise results, baseload must be SORTED SAME AS IN RDRESREF!!   ?!?!?
                        //  a simple valid is to generate all baseload first (taking more memory?), ires is not continuous.
                        //  OR how to make the reuslts sorted while paralleling.....

                        if (ii == 1) // if the first loadcase of the input set !=1, still generate tsbld and maximum!
                        {
                            // Key 0 stores the six-component support sum for every qualifying
                            // case, together with its peaks. Its table is created on the first
                            // case, just as the element tables are.
                            double[,] bsld1 = new double[6, 2];
                            double[,] values = new double[size_LC + 1, 6];
                            // Origin is all zeros, so the moments of the support sum are taken
                            // about the global origin.
                            Baseload_JFTOT = SumAllForces_at_SupportNodes(ires, eGlobalMTR, Origin);
                            for (int j = 0; j < 6; j++)
                            {
                                values[ires, j] = Baseload_JFTOT[j];
                                bsld1[j, 0] = values[ires, j];
                                bsld1[j, 1] = ires;
                            }
                            results.Add(0, values);
                            maxForces.Add(0, bsld1);
                        }
                        else
                        {
                            double[,] bsld1;
                            double[,] values_element;
                            // Both key-0 tables exist once the first case has run, so this branch
                            // only fills the new row and updates the peaks.
                            if (maxForces.TryGetValue(0, out bsld1) && results.TryGetValue(0, out values_element))
                            {
                                Baseload_JFTOT = SumAllForces_at_SupportNodes(ires, eGlobalMTR, Origin);
                                for (int j = 0; j < 6; j++)
                                {
                                    values_element[ires, j] = Baseload_JFTOT[j];
                                    // Each reaction component keeps the signed value of largest
                                    // magnitude and the ires where it occurred. Ties keep the
                                    // earlier case.
                                    if (Math.Abs(values_element[ires, j]) > Math.Abs(bsld1[j, 0]))
                                    {
                                        bsld1[j, 0] = values_element[ires, j];
                                        bsld1[j, 1] = ires;
                                    }
                                }
                            }
                        }

                    }
                }
            }
            // maxForces is returned through the out parameter and carries the same keys as the
            // returned tables.
            return results;
        }
        /// <summary>
        /// Opens one model file, extracts its beam forces, and collects force histories and peaks
        /// for the elements of the selected members. It merges them into the caller's per-element
        /// dictionaries under fileIndex and stores the support sums in the base-load dictionaries.
        /// The model is also added to femodels under fileIndex.
        /// </summary>
        public void GetSimulationResults(string Folderpath, string filename, int fileIndex, List<string> MemberSelected, int start, StreamWriter logFile,
            ref Dictionary<int, Dictionary<int, double[,]>> maximum_forces, ref Dictionary<int, Dictionary<int, double[,]>> values_forces, ref Dictionary<int, double[,]> values_BSLD, ref Dictionary<int, double[,]> maximum_BSLD, ref Dictionary<int, FEModel> femodels)
        {
            //Get data results which will be used for simulation.

            #region Read SIF file and get FE model
            Tools.PrintHeader(logFile);
            logFile.WriteLine("--- OpenSifModel " + filename + " starts ... index: " + fileIndex.ToString());
            SetLogFile(logFile);
            // The return code is only held here. The model and its forces are used whatever the
            // code is.
            int isErr = OpenSifModel(Folderpath, filename); //verifying .SIN /.FEM, read in ISIFile::table-of-content
            FEModel FEm = GetFEModel();
            // Must run before the force lookups below. femodels.Add throws if fileIndex is already
            // present.
            FEm.ExtractALLBeam15Forces();
            femodels.Add(fileIndex, FEm);
            Tools.PrintHeader(logFile);
            logFile.WriteLine("--- OpenSifModel finished... index: " + fileIndex.ToString());
            #endregion
            int size_LC = FEm.NumRDRESREF;
            // end is the number of RDRESREF records. Cases from start up to that index take part,
            // provided the ires values do not exceed the count.
            int end = size_LC; // make sure to get all records
            logFile.WriteLine("\n---SIN file: " + filename + " members " + FEm.Concept_Name_Id.Count.ToString());
            Tools.PrintHeader(logFile);
            logFile.WriteLine("---get simulation results start ...");

            // forces reaction and time series from static analysis to be used for inspect the impact of smooth 
            List<int> elem = new List<int>();
            // Member names that are not in Concept_Name_Id, or that have no element list,
            // contribute nothing and produce no log entry.
            foreach (string mname in MemberSelected)
            {
                int id;
                if (FEm.Concept_Name_Id.TryGetValue(mname, out id))
                {
                    List<int> value;
                    if (FEm.ISCON_ElmtList.TryGetValue(id, out value))
                    {
                        foreach (int elt in value)
                        {
                            elem.Add(elt);
                        }
                    }
                }
            }
            Dictionary<int, double[,]> maximum_force;
            // At least one type 3 case must lie in [start, end]. Otherwise the dictionaries come
            // back empty and the indexers below throw for the first element.
            IDictionary<int, double[,]> value_force = GetTimeSeries_and_Maximum(elem, start, end, out maximum_force);
            foreach (int member in elem)
            {
                // An element listed under two selected members appears twice in elem.
                // GetTimeSeries_and_Maximum then throws on its duplicate Add before this loop
                // runs.
                double[,] values = value_force[member];
                double[,] maximum = maximum_force[member];
                Dictionary<int, double[,]> item_max;
                // Results for the same member and fileIndex are replaced rather than merged.
                // Calling again for one file therefore overwrites its earlier values.
                if (maximum_forces.TryGetValue(member, out item_max))
                {
                    if (!item_max.ContainsKey(fileIndex))
                    {
                        item_max.Add(fileIndex, maximum);
                    }
                    else
                    {
                        item_max[fileIndex] = maximum;
                    }
                }
                else
                {
                    Dictionary<int, double[,]> item_new = new Dictionary<int, double[,]>();
                    item_new.Add(fileIndex, maximum);
                    maximum_forces.Add(member, item_new);
                }

                Dictionary<int, double[,]> item_value;
                if (values_forces.TryGetValue(member, out item_value))
                {
                    if (!item_value.ContainsKey(fileIndex))
                    {
                        item_value.Add(fileIndex, values);
                    }
                    else
                    {
                        item_value[fileIndex] = values;
                    }
                }
                else
                {
                    Dictionary<int, double[,]> item_new_value = new Dictionary<int, double[,]>();
                    item_new_value.Add(fileIndex, values);
                    values_forces.Add(member, item_new_value);
                }
            }
            //store base load
            double[,] values1;
            double[,] maximum_1;
            // Base loads exist only when at least one case qualified.
            if (value_force.TryGetValue(0, out values1) && maximum_force.TryGetValue(0, out maximum_1))
            {
                // Unlike the member dictionaries, these use Add, so a repeated fileIndex throws.
                values_BSLD.Add(fileIndex, values1);
                maximum_BSLD.Add(fileIndex, maximum_1);
            }
            Tools.PrintHeader(logFile);
            logFile.WriteLine("---get simulation results done!");
        }
        /// <summary>
        /// Returns, for each column of values, the signed value with the largest magnitude among
        /// rows start to end, together with that row index. For example, a column with -7 in row 1
        /// and 5 in row 2 gives (-7, 1). A column that stays all zero returns (0, 0).
        /// </summary>
        public double[,] GetMaxComponent(double[,] values, int start, int end)
        {//find the maximum componet which is biggest and must be given from a .sin file!
            int size_LC = values.GetLength(0);
            int no_components = values.GetLength(1);
            double[,] maxValue = new double[no_components, 2];
            for (int i = 0; i < no_components; i++)
            {
                maxValue[i, 0] = 0.0;
                maxValue[i, 1] = 0.0;
            }
            // Every row is visited, but rows outside [start, end] are skipped. An end beyond the
            // last row is therefore harmless.
            for (int ires = 0; ires < size_LC; ires++)
            {
                if (ires < start || ires > end)
                {
                    continue;
                }

                for (int j = 0; j < no_components; j++)
                {
                    // The comparison is strict, so on equal magnitudes the first row wins.
                    if (Math.Abs(values[ires, j]) > Math.Abs(maxValue[j, 0]))
                    {
                        maxValue[j, 0] = values[ires, j];
                        maxValue[j, 1] = ires;
                    }
                }
            }
            return maxValue;
        }

        /// <summary>
        /// For each of the first N components, this picks up to Nmax result cases whose value lies
        /// within a relative tolerance of the characteristic value characF. The cases are written
        /// as (ires, component) pairs into block i of the result. values needs at least N columns,
        /// and characF, tol and maxF need at least N entries.
        /// </summary>
        public int[,] FindExtremeRes(int N, int Nmax, double[,] values, double[] characF, double[,] maxF, double[] tol)
        {
            //N is the element number which will be considered.
            //Nmax defines number of the result cases to be stored. If result number < Nmax, only store the results available. But if result number > Nmax, only keep the biggest Nmax results.

            int size_LC = values.GetLength(0);
            int no_components = values.GetLength(1);
            // Component i owns rows i*Nmax to i*Nmax+Nmax-1. For example, with Nmax 3, component 1
            // fills rows 3 to 5. Unused rows stay (0, 0).
            int[,] results = new int[N * Nmax, 2];
            for (int i = 0; i < N; i++)
            {
                Dictionary<int, double> values_elt = new Dictionary<int, double>();
                // Row 0 is never considered, because rows are addressed by ires.
                for (int j = 1; j < size_LC; j++)
                {
                    if (Math.Abs(values[j, i]) > tol[i] && Math.Abs(characF[i]) > tol[i])
                    {
                        // tol[i] is used both as an absolute noise floor and as a relative
                        // tolerance. For example, with characF 100 and tol 0.05, a value of 97
                        // (deviation 0.03) is kept and a value of 90 (deviation 0.1) is not.
                        if (Math.Abs((values[j, i] - characF[i]) / characF[i]) < tol[i])
                        {
                            values_elt.Add(j, values[j, i]);
                        }
                    }
                }
                // if the loadcases are not simulated, maxmum value is not exist!   possible fix: 
                //The establishment of baseload may not useing all loadcasese in _FEmodel.RDRESREF, but usually fewer cases!
                if (values_elt.Count == 0)
                {
                    // When nothing matches, the peak case stored in maxF is used instead. If that
                    // case index is not positive, a single entry for case 0 with value 0 is
                    // written.
                    if ((int)maxF[i, 1] > 0)
                    {
                        int key = (int)maxF[i, 1];
                        values_elt.Add(key, maxF[i, 0]);
                    }
                    else
                    {
                        // it is the BASEload!!??
                        values_elt.Add(0, 0.0);
                    }
                }
                // More matches than Nmax: the entry returned by Tools.GetIndexofMaxValue is taken
                // and then removed, Nmax times. This keeps only Nmax cases.
                if (values_elt.Count > Nmax)
                {
                    int m = 0;
                    Dictionary<int, double> max_value = new Dictionary<int, double>();
                    while (m < Nmax)
                    {
                        // Removing each chosen key stops the next call from returning the same
                        // case, so the Nmax chosen cases are distinct.
                        KeyValuePair<int, double> item = Tools.GetIndexofMaxValue(values_elt); //  it is possible that the Max value for Comp_i is 0 when Nmax > loadcases
                        max_value.Add(item.Key, item.Value);
                        values_elt.Remove(item.Key);
                        m++;
                    }
                    List<int> keyList = new List<int>(max_value.Keys);
                    List<double> valueList = new List<double>(max_value.Values);
                    int k = 0;
                    while (k < max_value.Count)
                    {
                        // Only the case index and the component are stored. The matched values
                        // themselves are not returned.
                        results[i * Nmax + k, 0] = keyList[k];
                        results[i * Nmax + k, 1] = i;
                        k++;
                    }

                }
                else
                {
                    // With Nmax matches or fewer, all of them are written in dictionary order, and
                    // the rest of the block stays zero.
                    List<int> keyList = new List<int>(values_elt.Keys);
                    List<double> valueList = new List<double>(values_elt.Values);
                    int k = 0;
                    while (k < values_elt.Count)
                    {
                        results[i * Nmax + k, 0] = keyList[k];
                        results[i * Nmax + k, 1] = i;
                        k++;
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Computes the six-component support sum for every result case and returns it as a table
        /// whose rows are addressed by ires. The coordinate system is the same one
        /// GetTimeSeries_and_Maximum uses. Rows of cases that do not exist stay zero.
        /// </summary>
        public double[,] GetBSLD(bool parallel)
        {
            // Prepare Data for element Global Mtx in global coordinate system. 
            double[] eOrigin = new double[3] { 0, 0, 0 };

            // Coordinate system for SPM
            double[] ePoint1 = new double[3] { 1.0, 0.0, 0.0 }; //x' is different with the baseload calculation in post-processing?
            double[] eDefne3 = new double[3] { 0.0, 0.0, 1.0 }; //y'

            double[,] eGlobalMTR = Tools.ComputeCoordSystem3Pts(eOrigin, ePoint1, eDefne3); //The parameters in de post-processing for SPM!?
            // Same column swap as in GetTimeSeries_and_Maximum. A row (a, b, c) becomes (a, -c,
            // b).
            for (int i = 0; i < 3; i++)
            {
                double tmp = eGlobalMTR[i, 1];
                eGlobalMTR[i, 1] = -eGlobalMTR[i, 2];
                eGlobalMTR[i, 2] = tmp;
            }

            // Coordinate system Organized for old _FEModel
            double[] Origin = new double[3];
            if (debug)
                logFile.WriteLine("\n origin: " + Origin[0].ToString() + "  " + Origin[1].ToString() + "  " + Origin[2].ToString());


            // Use baseloads of SPM and the old _FEmodel with SIN file:  reaction not match caused by different origin!
            int size_LC = _FEmodel.RDRESREF.Count;
            // Rows are addressed by ires, so any ires larger than the record count would index
            // past the end.
            double[,] BSLD = new double[size_LC + 1, 6];

            // Refreshes LoadCaseTimeSeries first. The loop therefore covers every RDRESREF case,
            // of any type.
            SetupLoadCasesList();

            // Both branches produce the same table. They differ only in how the cases are
            // scheduled.
            if (parallel) //not faster for small loadcases! ( relative to static analysis ??)
            {
                // Parallel writes are safe only because each ires fills its own row. With debug
                // on, the log is written, so the cases run one at a time.
                Parallel.ForEach(LoadCaseTimeSeries, new ParallelOptions { MaxDegreeOfParallelism = debug ? 1 : -1 },
                    ires =>
                    {
                        if (debug)
                            logFile.WriteLine("\n ires = " + ires.ToString()); //has to be sorted for paralleling !

                        double[] value = SumAllForces_at_SupportNodes(ires, eGlobalMTR, Origin);
                        for (int j = 0; j < 6; j++)
                        {
                            BSLD[ires, j] = value[j];
                        }
                    }
                );
            }
            else
            {
                // Sequential path, with cases handled in the order of RDRESREF.
                foreach (int ires in LoadCaseTimeSeries)
                {
                    if (debug)
                        logFile.WriteLine("\n ires = " + ires.ToString());

                    double[] value = SumAllForces_at_SupportNodes(ires, eGlobalMTR, Origin);
                    for (int j = 0; j < 6; j++)
                    {
                        BSLD[ires, j] = value[j];
                    }
                }
            }
            return BSLD;
        }

        /// <summary>
        /// Same search as GetMaxComponent, fixed to six columns. For each component it returns the
        /// signed peak and its ires, within start to end. Ties keep the earlier row, and all-zero
        /// columns return (0, 0).
        /// </summary>
        public double[,] GetMaxBaseLoad(double[,] bsld, int start, int end)
        {
            double[,] maxValue = new double[6, 2];
            int size_LC = bsld.GetLength(0);
            for (int ires = 0; ires < size_LC; ires++)
            {
                if (ires < start || ires > end)
                {
                    continue;
                }

                for (int j = 0; j < 6; j++)
                {
                    // Strict comparison, so on equal magnitudes the first case is kept.
                    if (Math.Abs(bsld[ires, j]) > Math.Abs(maxValue[j, 0]))
                    {
                        maxValue[j, 0] = bsld[ires, j];
                        maxValue[j, 1] = ires;
                    }
                }
            }
            return maxValue;
        }

        /// <summary>
        /// Adds up SumForces_at_Node over every support node for one case, giving total forces and
        /// moments about origin in the frame of GlobalMTR.
        /// </summary>
        public double[] SumAllForces_at_SupportNodes(int ires, double[,] GlobalMTR, double[] origin)
        {//support nodes
            double[] JFTOT = new double[6];
            foreach (int nodeid in _FEmodel.SupportNodes)
            {
                if (debug)
                    logFile.WriteLine("\n bnbcd node = " + nodeid.ToString() + "  isSupport");

                List<int> elmts;
                // A support node with no attached beams contributes nothing.
                if (_FEmodel.Beams_at_Node.TryGetValue(nodeid, out elmts))
                {

                    double[] CMPSUM;
                    // Only the total with moment transfer is summed here. The per-node component
                    // sum in CMPSUM is not used by this method.
                    double[] JFTOT_i = SumForces_at_Node(ires, nodeid, elmts, GlobalMTR, origin, out CMPSUM);
                    if (debug)
                        logFile.WriteLine(" node: " + nodeid.ToString() + "  JFTOT " + JFTOT_i[0].ToString() + "  " + JFTOT_i[1].ToString() + "  " + JFTOT_i[2].ToString() + "  " + JFTOT_i[3].ToString() + "  " + JFTOT_i[4].ToString() + "  " + JFTOT_i[5].ToString());
                    for (int i = 0; i < 6; i++)
                    {
                        JFTOT[i] = JFTOT[i] + JFTOT_i[i];
                    }
                }
            }
            if (debug)
                logFile.WriteLine("\n IRES = " + ires.ToString() + " TOT " + JFTOT[0].ToString() + "  " + JFTOT[1].ToString() + "  " + JFTOT[2].ToString() + "  " + JFTOT[3].ToString() + "  " + JFTOT[4].ToString() + "  " + JFTOT[5].ToString());

            return JFTOT;
        }
        /// <summary>
        /// For one node and one case, this rotates the end forces of every attached element into
        /// the frame of GlobalMTR and sums them. It adds the moment of each force about origin,
        /// then subtracts any nodal loads. CMPSUM returns the same sums without the lever-arm
        /// moments.
        /// </summary>
        public double[] SumForces_at_Node(int ires, int nodeid, List<int> elmts, double[,] GlobalMTR, double[] origin, out double[] CMPSUM)
        {
            CMPSUM = new double[6];
            double[] JFTOT = new double[6];
            // The indexer throws if the node has no coordinates.
            double[] posnode = _FEmodel.NODEXYZ[nodeid];

            // Lever arm from origin to the node. It is computed once and reused for every element
            // and for the nodal loads.
            double[] XYZ2 = new double[3] { posnode[0] - origin[0], posnode[1] - origin[1], posnode[2] - origin[2] }; //Calculated only once.
            for (int i = 0; i < elmts.Count; i++) //loop all the elements at node.
            {
                int ielno = elmts[i];

                // Get LSYX * GCOORD3 and Origin absolutely same with POST.FOR in TDSOFR88 !?
                double[] direction;
                // Every element in elmts needs an ElmtDIRCOS entry. Otherwise direction is null
                // and the copy below throws.
                _FEmodel.ElmtDIRCOS.TryGetValue(ielno, out direction);
                double[] L7AU = new double[9];
                for (int j = 0; j < 9; j++)
                {
                    L7AU[j] = direction[j];
                }

                double[] FOR2 = new double[3], FOR3 = new double[3];
                // Chooses which end of the element meets this node. That decides both the force
                // column read and which rows of the direction matrix change sign.
                int end_i = _FEmodel.GetElementEnd(ielno, nodeid);
                double[,] ELTFOR = _FEmodel.GetOneElmtForcesFromBeam15Forces(ires, ielno); //[6][3]:0 is pz,       1, 2 is my,         3is mz
                // At the first end, rows 0 and 2 of the direction cosines are negated, and forces
                // come from column 0 of the [6,3] array.
                if (end_i == 0) //for eltfor[i[j]: i is pz my mz mx qy qz ; j is 21 avg start
                {
                    L7AU[0] = -direction[0];
                    L7AU[1] = -direction[1];
                    L7AU[2] = -direction[2];
                    L7AU[6] = -direction[6];
                    L7AU[7] = -direction[7];
                    L7AU[8] = -direction[8];
                    for (int j = 0; j < 3; j++)
                    {
                        FOR2[j] = ELTFOR[j, 0];
                        FOR3[j] = ELTFOR[3 + j, 0];
                    }
                }
                else
                {
                    // At the other end, only row 1 is negated, and forces come from column 2.
                    L7AU[3] = -direction[3];
                    L7AU[4] = -direction[4];
                    L7AU[5] = -direction[5];
                    for (int j = 0; j < 3; j++)
                    {
                        FOR2[j] = ELTFOR[j, 2];
                        FOR3[j] = ELTFOR[3 + j, 2];
                    }
                }
                // The nine cosines are read row by row as a 3x3 matrix, then transposed.
                double[,] LSXY = new double[,]{{L7AU[0], L7AU[1], L7AU[2]},
                                                          {L7AU[3], L7AU[4], L7AU[5]},
                                                          {L7AU[6], L7AU[7], L7AU[8]}};
                LSXY = Tools.matrixTranspose(LSXY, 3, 3);
                // MTRTMP is GlobalMTR times the transposed LSXY. It carries the end's force and
                // moment vectors into the global frame in a single product.
                double[,] MTRTMP = Tools.matrixMultiply(GlobalMTR, LSXY, 3, 3, 3);

                // RESTMP is the rotated force vector. RESTMP2 is the rotated moment vector.
                double[] RESTMP = Tools.vecTransform(MTRTMP, FOR2, 3, 3);
                double[] RESTMP2 = Tools.vecTransform(MTRTMP, FOR3, 3, 3); // RESTMP -> POST(117-119) and RESTMP2 -> POST(120-122)

                // Both sums receive the rotated forces and moments. Only JFTOT receives the
                // lever-arm terms below.
                for (int j = 0; j < 3; j++)
                {
                    CMPSUM[j] += RESTMP[j];
                    CMPSUM[3 + j] += RESTMP2[j];

                    JFTOT[j] += RESTMP[j];
                    JFTOT[3 + j] += RESTMP2[j];
                }

                // The moment of the force about origin, XYZ2 × F. For example, a force (0,0,10) at
                // XYZ2 (2,0,0) adds 0 to JFTOT[3], -20 to JFTOT[4] and 0 to JFTOT[5].
                JFTOT[3] = JFTOT[3] + RESTMP[2] * XYZ2[1] - RESTMP[1] * XYZ2[2];
                JFTOT[4] = JFTOT[4] + RESTMP[0] * XYZ2[2] - RESTMP[2] * XYZ2[0];
                JFTOT[5] = JFTOT[5] + RESTMP[1] * XYZ2[0] - RESTMP[0] * XYZ2[1];
            }

            if (debug)
                logFile.WriteLine(" Jt SUM " + CMPSUM[0].ToString() + "  " + CMPSUM[1].ToString() + "  " + CMPSUM[2].ToString() + "  " + CMPSUM[3].ToString() + "  " + CMPSUM[4].ToString() + "  " + CMPSUM[5].ToString());

            // Nodal loads are checked only when the model has BNLOAD cards. Loads stored under
            // this case take priority over loads found through a combination.
            if (_FEmodel.NumBNLOAD > 0)
            {
                List<double[]> bnloads = _FEmodel.GetNodalLoadsatNode(nodeid, ires);
                if (bnloads.Count > 0)
                {
                    // Direct loads on this case are subtracted with factor 1.
                    AddBnload(bnloads, XYZ2, 1.0, ref CMPSUM, ref JFTOT);
                }
                else if (_FEmodel.NumRDRESCMB > 0)
                {
                    double[] res_cmb;
                    if (_FEmodel.IRESCMBMap.TryGetValue(ires, out res_cmb))
                    {
                        // Layout of a combination record: [1] and [2] are header values, [3] is
                        // the number of component cases, and then come triples of (case, factor,
                        // sequence). For example, with 2 cases the triples sit at 4–6 and 7–9.
                        int nres_cmb = (int)res_cmb[1];
                        int numTot = (int)res_cmb[2];
                        int nlc = (int)res_cmb[3];
                        for (int i = 0; i < nlc; i++)
                        {
                            int jres = (int)res_cmb[3 + 3 * i + 1];
                            double jfac = res_cmb[3 + 3 * i + 2];
                            double kseq = res_cmb[3 + 3 * i + 3];
                            List<double[]> bnloads2 = _FEmodel.GetNodalLoadsatNode(nodeid, jres);
                            if (debug)
                                logFile.WriteLine("  RDRESCMB jres " + jres.ToString() + "  Fac: " + jfac.ToString());
                            // Component loads are subtracted, scaled by their factor, only when
                            // the header value in [2] is zero. Components with no loads at this
                            // node are skipped.
                            if (bnloads2.Count > 0 && numTot == 0)
                            {
                                AddBnload(bnloads2, XYZ2, jfac, ref CMPSUM, ref JFTOT);
                            }
                        }
                    }
                }
            }

            return JFTOT;
        }

        /// <summary>
        /// Subtracts a node's loads, scaled by fac, from both sums. It also subtracts their moment
        /// about origin from CMPTOT only. Entries that do not meet the condition below leave BD_PLD
        /// at zero, so they change nothing.
        /// </summary>
        private void AddBnload(List<double[]> bnloads, double[] XYZ2, double fac, ref double[] CMPSUM, ref double[] CMPTOT)
        {
            foreach (double[] bnload in bnloads)
            {
                double[] BD_PLD = new double[6];
                int loadcase = (int)bnload[1];
                int bcond = (int)bnload[3];
                int cstem = (int)bnload[5];
                int ncmpt = (int)bnload[6];
                // Only records whose [3] is 0 and whose [6] is 6 are used. In that case the six
                // components are read from indices 7 to 12.
                if (bcond == 0 && ncmpt == 6)
                {
                    for (int j = 1; j <= ncmpt; j++)
                    {
                        BD_PLD[j - 1] = bnload[6 + j];
                    }
                    if (debug)
                        logFile.WriteLine("  PLD:   " + BD_PLD[0].ToString() + "  " + BD_PLD[1].ToString() + "  " + BD_PLD[2].ToString() + "  " + BD_PLD[3].ToString() + "  " + BD_PLD[4].ToString() + "  " + BD_PLD[5].ToString());
                }
                // The load is removed from both the component sum and the total.
                for (int j = 0; j < 6; j++)
                {
                    CMPSUM[j] -= BD_PLD[j] * fac;
                    CMPTOT[j] -= BD_PLD[j] * fac;
                }
                // Subtracts XYZ2 × F. For example, a load (0,0,10) at (2,0,0) with fac 1 adds 20
                // to CMPTOT[4] and leaves CMPTOT[3] and CMPTOT[5] unchanged.
                CMPTOT[3] -= BD_PLD[2] * XYZ2[1] * fac;
                CMPTOT[3] += BD_PLD[1] * XYZ2[2] * fac;
                CMPTOT[4] -= BD_PLD[0] * XYZ2[2] * fac;
                CMPTOT[4] += BD_PLD[2] * XYZ2[0] * fac;
                CMPTOT[5] -= BD_PLD[1] * XYZ2[0] * fac;
                CMPTOT[5] += BD_PLD[0] * XYZ2[1] * fac;
            }
        }

        /// <summary>
        /// Reads the original model data, drops its result, load and mass record types, and appends
        /// one set of RDRESREF, TDRESREF and RVFORCES records per entry in newforces. Entries whose
        /// name matches a load combination also get RDRESCMB records. It then writes newResultfile
        /// and returns SinSifWrite's result, or a single space if the final index check fails.
        /// </summary>
        public string CreateNewResultFile(int opt, string Folderpath, string oldModelFile, string newResultfile, List<ElementForces> newforces, List<LoadCombination> LoadCombList)
        {
            string[] modelDate = SinSifWrite.GetModelDate(Folderpath, oldModelFile);
            // Read in original static model
            KeyValuePair<SortedDictionary<string, ITableOfContents<int>>, SortedDictionary<string, SortedDictionary<ISifIndex, List<ISifData>>>> modelData = SinSifWrite.ReadModelData(Folderpath, Folderpath, oldModelFile, logFile);
            // Both dictionaries are keyed by record type name. Each type's table of contents has
            // to stay consistent with its data for the write step.
            SortedDictionary<string, ITableOfContents<int>> table_of_contents = modelData.Key;
            SortedDictionary<string, SortedDictionary<ISifIndex, List<ISifData>>> sif_data = modelData.Value;

            logFile.WriteLine("\n - TableofContent: ");
            foreach (KeyValuePair<string, ITableOfContents<int>> toc in table_of_contents)
            {
                logFile.WriteLine(" dataTypeName: " + toc.Key + "   " + toc.Value.Count.ToString() + "  MaxIndex1 = " + toc.Value.FirstIndex.ToString() + "  MaxIndex2 = " + toc.Value.SecndIndex.ToString());
            }

            // These counters are reported in the log. lastRDRESREF and Max_RVFORCES also decide
            // whether the file is written.
            int lastRDRESREF = 0, lastRBLODCMB = 0, lastTDRESREF = 0, Max_RVFORCES = 0, Max_RDRESCMB = 0;
            // Delete some datatype and data!
            table_of_contents.Remove("RDRESREF");
            // RDRESREF, TDRESREF and RVFORCES are removed from both the table of contents and the
            // data. The first result case therefore always takes the create branches and gets
            // index 1, and each later case gets the next index. RDRESCMB is not removed, so its
            // existing records are kept.
            sif_data.Remove("RDRESREF");
            table_of_contents.Remove("RBLODCMB");
            sif_data.Remove("RBLODCMB");
            table_of_contents.Remove("RVFORCES");
            sif_data.Remove("RVFORCES");
            table_of_contents.Remove("TDRESREF");
            sif_data.Remove("TDRESREF");
            //static related
            table_of_contents.Remove("RVNODDIS");
            sif_data.Remove("RVNODDIS");
            table_of_contents.Remove("RVNODACC");
            sif_data.Remove("RVNODACC");
            table_of_contents.Remove("RVNODVEL");
            sif_data.Remove("RVNODVEL");
            table_of_contents.Remove("BELOAD1");
            sif_data.Remove("BELOAD1");
            table_of_contents.Remove("BNLOAD");
            sif_data.Remove("BNLOAD");
            table_of_contents.Remove("BEMASS1"); // only for dynamic
            sif_data.Remove("BEMASS1");
            table_of_contents.Remove("BGRAV");
            sif_data.Remove("BGRAV");

            // Loop over load cases!  create new datatype and sif_data for eqk
            foreach (ElementForces k in newforces)
            {
                // Each entry becomes one new result case. EndForces holds the element end forces,
                // keyed by element number.
                string resultcasename = k.ResultCaseName;
                IDictionary<int, double[,]> allforces_k = k.EndForces; // <ielno, [6,2]>

                logFile.WriteLine(" - newforces: " + resultcasename);
                // RDRESREF(ires:ncbuf, 1:nbuf)
                int ires = 0;
                // After the first case, the existing table of contents is replaced with one whose
                // count and first index are both one higher. For example, three cases end with
                // count 3 and first index 3.
                if (table_of_contents.TryGetValue("RDRESREF", out ITableOfContents<int> toc_RDRESREF))
                {
                    // add RDRESREF to toc
                    string dataType = "RDRESREF";
                    long count = toc_RDRESREF.Count + 1;
                    int firstIndex = toc_RDRESREF.FirstIndex + 1;
                    int secondIndex = toc_RDRESREF.SecndIndex;
                    int thirdIndex = toc_RDRESREF.ThirdIndex;
                    IDataTypeTableLookUp<int> newToc_RDRESREF = DNV.Sesam.Sif.Decoder.DataTypeTableLookUpFactory.Create<int>(dataType, count, firstIndex, secondIndex, thirdIndex);
                    table_of_contents[dataType] = newToc_RDRESREF;
                }
                else
                {
                    // create a Table of Content for RDRESREF
                    string dataType = "RDRESREF";
                    int count = 1;
                    int firstIndex = 1;
                    int secondIndex = 0;
                    int thirdIndex = 0;
                    IDataTypeTableLookUp<int> newToc_RDRESREF = DNV.Sesam.Sif.Decoder.DataTypeTableLookUpFactory.Create<int>(dataType, count, firstIndex, secondIndex, thirdIndex);
                    table_of_contents.Add(dataType, newToc_RDRESREF);
                }

                // The new index is one past the largest first index already in the data, so
                // indices stay consecutive: 1, 2, 3 and so on.
                if (sif_data.TryGetValue("RDRESREF", out SortedDictionary<ISifIndex, List<ISifData>> sif_RDRESREF))
                {
                    int max_RDRESREF = 0;
                    foreach (KeyValuePair<ISifIndex, List<ISifData>> k1 in sif_RDRESREF)
                    {
                        ISifIndex k_n = k1.Key;
                        List<ISifData> v_n = k1.Value;
                        if (k_n.FirstIndex > max_RDRESREF)
                        {
                            max_RDRESREF = k_n.FirstIndex;
                        }
                    }
                    // For example, after cases 1 and 2 this gives ires 3, and the record and its
                    // key both use that value.
                    ires = max_RDRESREF + 1;
                    int jres = -1;
                    int kres = -1;
                    ISifIndex index_new = SifIndexFactory.Create(ires, jres, kres);
                    // A fixed ten-value record whose second and fourth values are the new ires.
                    // The same layout is used in both branches.
                    double[] values_new = new double[] { 10, ires, 1, ires, 0, 0, 1, 10, ires, 0 };
                    List<ISifData> valuesRDRESREFnew = new List<ISifData>();
                    ISifData v_newRDRESREF = DNV.Sesam.Sif.Decoder.SifDataFactory.Create("RDRESREF", values_new);
                    valuesRDRESREFnew.Add(v_newRDRESREF);

                    sif_RDRESREF.Add(index_new, valuesRDRESREFnew);

                    sif_data["RDRESREF"] = sif_RDRESREF;
                    lastRDRESREF = ires;
                }
                else
                {
                    ires = 1;
                    int jres = -1;
                    int kres = -1;
                    ISifIndex index_new = SifIndexFactory.Create(ires, jres, kres);
                    double[] values_new = new double[] { 10, ires, 1, ires, 0, 0, 1, 10, ires, 0 };
                    List<ISifData> valuesRDRESREFnew = new List<ISifData>();
                    ISifData v_newRDRESREF = DNV.Sesam.Sif.Decoder.SifDataFactory.Create("RDRESREF", values_new);
                    valuesRDRESREFnew.Add(v_newRDRESREF);
                    SortedDictionary<ISifIndex, List<ISifData>> sif_RDRESREFnew = new SortedDictionary<ISifIndex, List<ISifData>>();
                    sif_RDRESREFnew.Add(index_new, valuesRDRESREFnew);

                    sif_data.Add("RDRESREF", sif_RDRESREFnew);
                    lastRDRESREF = ires;
                }

                // RBLODCMB(ires:ncbuf, 1:7)
                foreach (LoadCombination j in LoadCombList)
                {
                    // Only combinations whose trimmed name equals this result case name get a
                    // RDRESCMB record.
                    if (k.ResultCaseName != j.Name.Trim())
                    {
                        continue;
                    }

                    ires = 0;
                    if (table_of_contents.TryGetValue("RDRESCMB", out ITableOfContents<int> toc_RDRESCMB))
                    {
                        // add RDRESCMB to toc
                        string dataType = "RDRESCMB";
                        // The table of contents keeps the existing count plus one and takes
                        // lastRDRESREF as its first index. It therefore always names the newest
                        // result case.
                        long count = toc_RDRESCMB.Count + 1; // because  this is new  ires is the same as Count
                        int firstIndex = lastRDRESREF;// number of RDRESCMB is same as number of RDRESREF!
                        int secondIndex = toc_RDRESCMB.SecndIndex;
                        int thirdIndex = toc_RDRESCMB.ThirdIndex;
                        IDataTypeTableLookUp<int> newToc_RDRESCMB = DNV.Sesam.Sif.Decoder.DataTypeTableLookUpFactory.Create<int>(dataType, count, firstIndex, secondIndex, thirdIndex);
                        table_of_contents[dataType] = newToc_RDRESCMB;
                    }
                    else
                    {
                        // create a Table of Content for RDRESCMB
                        string dataType = "RDRESCMB";
                        // When no table exists yet, one is created with count 1, first index
                        // lastRDRESREF and -1 for the other two indices.
                        IDataTypeTableLookUp<int> newToc_RDRESCMB = DNV.Sesam.Sif.Decoder.DataTypeTableLookUpFactory.Create<int>(dataType, 1, lastRDRESREF, -1, -1);   // important!  define the .Count 
                        logFile.WriteLine("\n RDRESCMB add: " + newToc_RDRESCMB.Count.ToString() + "  MaxIndex1 = " + newToc_RDRESCMB.FirstIndex.ToString() + "  MaxIndex2 = " + newToc_RDRESCMB.SecndIndex.ToString() + "  MaxIndex3 = " + newToc_RDRESCMB.ThirdIndex.ToString());
                        table_of_contents.Add(dataType, newToc_RDRESCMB);
                    }


                    SortedDictionary<ISifIndex, List<ISifData>> sif_RDRESCMB = new SortedDictionary<ISifIndex, List<ISifData>>();
                    int max_RDRESCMB1 = -1;
                    int max_RDRESCMB2 = -1;
                    int max_RDRESCMB3 = -1;
                    if (sif_data.TryGetValue("RDRESCMB", out SortedDictionary<ISifIndex, List<ISifData>> sif_RDRESCMB1))
                    {
                        sif_RDRESCMB = sif_RDRESCMB1;
                        foreach (KeyValuePair<ISifIndex, List<ISifData>> k1 in sif_RDRESCMB)
                        {
                            ISifIndex k_n = k1.Key;
                            List<ISifData> v_n = k1.Value;
                            if (k_n.FirstIndex > max_RDRESCMB1)
                            {
                                max_RDRESCMB1 = k_n.FirstIndex;
                            }
                        }
                    }
                    else
                    {
                        max_RDRESCMB1 = 0;
                    }

                    // The record length is 4 plus 3 per load case. For example, two cases give 10
                    // values: length, ires, 0, 2, then (ires, factor, 0) for each case.
                    int ncmb = 4 + 3 * j.LoadcaseFactor.Count; // *** lcs and factors are given as combination, not sequential ...
                    int nlcat2 = j.LoadcaseFactor.Count;
                    double[] arr_RDRESCMB = new double[ncmb];
                    arr_RDRESCMB[0] = ncmb;
                    arr_RDRESCMB[1] = lastRDRESREF;
                    arr_RDRESCMB[2] = 0; // *** !!!! set nseq to zero - we only want stresses
                    arr_RDRESCMB[3] = nlcat2;
                    int iseq = 3;
                    foreach (KeyValuePair<string, double> k1 in j.LoadcaseFactor)
                    {
                        string key = k1.Key;
                        // A load case name that is not in the model's name map leaves its triple
                        // as zeros. iseq still advances, so later triples keep their positions.
                        if (_FEmodel.LCNameIRESMap.TryGetValue(key, out int ires1))
                        {
                            arr_RDRESCMB[iseq + 1] = ires1;// ********  bad notation - ires is a list of all results
                            arr_RDRESCMB[iseq + 2] = k1.Value;
                            arr_RDRESCMB[iseq + 3] = 0;
                            logFile.WriteLine("      resultcase: " + key + "   IRES: " + ires1.ToString());
                        }
                        else
                        {
                            logFile.WriteLine("      resultcase: " + key + "   IRES is not found. ");
                        }

                        iseq += 3;
                    }

                    List<ISifData> valuesRDRESCMB = new List<ISifData>();
                    ISifData v_newRDRESCMB = DNV.Sesam.Sif.Decoder.SifDataFactory.Create("RDRESCMB", arr_RDRESCMB);
                    valuesRDRESCMB.Add(v_newRDRESCMB);

                    // The key uses lastRDRESREF and -1 for the other two indices, so the
                    // combination is stored under the same index as its result case.
                    ISifIndex index_RDRESCMB = SifIndexFactory.Create(lastRDRESREF, max_RDRESCMB2, max_RDRESCMB3);
                    sif_RDRESCMB.Add(index_RDRESCMB, valuesRDRESCMB);

                    sif_data["RDRESCMB"] = sif_RDRESCMB;
                    // Records the number of RDRESCMB entries held so far. The value is used only
                    // in the log.
                    Max_RDRESCMB = sif_RDRESCMB.Count;  // not correct - should be max over LC
                }

                // Create TDRESREF and add to sif_data and table of contents
                // TDRESREF(ires:ncbuf, axt,lftyp)
                if (table_of_contents.TryGetValue("TDRESREF", out ITableOfContents<int> toc_TDRESREF))
                {
                    // add TDRESREF to toc
                    string dataType = "TDRESREF";
                    // The same count-plus-one and index-plus-one update as for RDRESREF. Because
                    // both types were removed at the start, the two stay in step.
                    long count = toc_TDRESREF.Count + 1;
                    int firstIndex = toc_TDRESREF.FirstIndex + 1;
                    int secondIndex = toc_TDRESREF.SecndIndex;
                    int thirdIndex = toc_TDRESREF.ThirdIndex;
                    IDataTypeTableLookUp<int> newToc_TDRESREF = DNV.Sesam.Sif.Decoder.DataTypeTableLookUpFactory.Create<int>(dataType, count, firstIndex, secondIndex, thirdIndex);
                    table_of_contents[dataType] = newToc_TDRESREF;
                }
                else
                {
                    // create a Table of Content for TDRESREF
                    string dataType = "TDRESREF";
                    int count = 1;
                    int firstIndex = 1;
                    int secondIndex = 0;
                    int thirdIndex = 0;
                    IDataTypeTableLookUp<int> newToc_TDRESREF = DNV.Sesam.Sif.Decoder.DataTypeTableLookUpFactory.Create<int>(dataType, count, firstIndex, secondIndex, thirdIndex);
                    table_of_contents.Add(dataType, newToc_TDRESREF);
                }
                // add data to SIN file
                if (sif_data.TryGetValue("TDRESREF", out SortedDictionary<ISifIndex, List<ISifData>> sif_TDRESREF))
                {
                    int max_TDRESREF = 0;
                    foreach (KeyValuePair<ISifIndex, List<ISifData>> k1 in sif_TDRESREF)
                    {
                        ISifIndex k_n = k1.Key;
                        List<ISifData> v_n = k1.Value;
                        if (k_n.FirstIndex > max_TDRESREF)
                        {
                            max_TDRESREF = k_n.FirstIndex;
                        }
                    }
                    // ires is reassigned to the new TDRESREF index. Both record types start at 1
                    // and grow together, so it equals lastRDRESREF. RVFORCES below is keyed by it.
                    ires = max_TDRESREF + 1;
                    int jres = -1;
                    int kres = -1;
                    ISifIndex index_new = SifIndexFactory.Create(ires, jres, kres);
                    // A four-value record carrying the new ires. The result case name is attached
                    // as its text field.
                    double[] values_new = new double[] { 4, ires, 0, 0 };
                    List<string> stringse = new List<string> { resultcasename };
                    List<ISifData> valuesTDRESREFnew = new List<ISifData>();
                    ISifData v_newTDRESREF = DNV.Sesam.Sif.Decoder.SifDataFactory.Create("TDRESREF", values_new, stringse);
                    valuesTDRESREFnew.Add(v_newTDRESREF);

                    sif_TDRESREF.Add(index_new, valuesTDRESREFnew);

                    sif_data["TDRESREF"] = sif_TDRESREF;
                    lastTDRESREF = ires;
                }
                else
                {
                    ires = 1;
                    int jres = -1;
                    int kres = -1;
                    ISifIndex index_new = SifIndexFactory.Create(ires, jres, kres);
                    double[] values_new = new double[] { 4, ires, 0, 0 };
                    List<string> stringse = new List<string> { resultcasename };
                    List<ISifData> valuesTDRESREFnew = new List<ISifData>();
                    ISifData v_newTDRESREF = DNV.Sesam.Sif.Decoder.SifDataFactory.Create("TDRESREF", values_new, stringse);
                    valuesTDRESREFnew.Add(v_newTDRESREF);
                    SortedDictionary<ISifIndex, List<ISifData>> sif_TDRESREFnew = new SortedDictionary<ISifIndex, List<ISifData>>();
                    sif_TDRESREFnew.Add(index_new, valuesTDRESREFnew);

                    sif_data.Add("TDRESREF", sif_TDRESREFnew);
                    lastTDRESREF = ires;
                }


                // RVFORCES(ires:ncbuf, axt,lftyp)   ese results!     // Modify type 18 data to type 15 -- Create a new Table of content for Type 15 RVFORCES
                IDictionary<int, double[]> allforces_Type15 = ConvertTyp15RVFORCES(allforces_k, ires);
                // Type 15 records carry the converted end forces, and type 18 records carry zeros.
                // Both are built for every qualifying element in GELMT before the element list is
                // walked.
                IDictionary<int, double[]> allforces_Type1 = CreateTyp18DummyRVFORCES(ires); //  // Modify type 18 data into type 1 -- this must be the source of error for pscc ....
                int ngelmt = 0;
                int count_charForce = 0;
                // This branch runs from the second case on, because RVFORCES was removed at the
                // start and is created by the else branch for the first case.
                if (sif_data.TryGetValue("RVFORCES", out SortedDictionary<ISifIndex, List<ISifData>> sif_RVFORCES)) // as an alternative : if table_of_contents -- , dt.MaxIndex1() will get max index too
                {
                    int max_RVFORCES = 0;
                    foreach (KeyValuePair<ISifIndex, List<ISifData>> k1 in sif_RVFORCES)
                    {
                        ISifIndex k_n = k1.Key;
                        List<ISifData> v_n = k1.Value;
                        if (k_n.FirstIndex > max_RVFORCES)
                        {
                            max_RVFORCES = k_n.FirstIndex;
                        }
                    }
                    Max_RVFORCES = max_RVFORCES; // the body of RVFORCES may not be sorted after convertation, so need to get the Max index of RVFORCES instead of the toc file!
                    // Elements are visited in GELMNT1 order. Without GELMNT1 records, no force
                    // records are added for this case.
                    if (sif_data.TryGetValue("GELMNT1", out SortedDictionary<ISifIndex, List<ISifData>> sif_GELMNT1))
                    {
                        count_charForce = sif_GELMNT1.Count;
                        foreach (KeyValuePair<ISifIndex, List<ISifData>> k1 in sif_GELMNT1)
                        {
                            ISifIndex k_n = k1.Key;
                            List<ISifData> v_n = k1.Value;
                            // The third value of each GELMNT1 record is taken as the element
                            // number.
                            double[] data_n = v_n[0].Data; // supposed to be GELMNT1
                            int ielno = (int)data_n[2];
                            // A type 15 record is used when one exists. Otherwise a type 18 record
                            // is used, and elements with neither are only logged in debug mode.
                            if (allforces_Type15.TryGetValue(ielno, out double[] tmpvalue))
                            {
                                ngelmt += 1;
                                int lresult = -1;
                                // The key is (case index, element number, -1), so each element
                                // gets one record per new case.
                                ISifIndex index_RVFORCES = SifIndexFactory.Create(ires, ielno, lresult);
                                List<ISifData> valuesRVFORCES = new List<ISifData>();
                                ISifData v_RVFORCES = DNV.Sesam.Sif.Decoder.SifDataFactory.Create("RVFORCES", tmpvalue);
                                valuesRVFORCES.Add(v_RVFORCES);

                                sif_RVFORCES.Add(index_RVFORCES, valuesRVFORCES);// no need to delete original records!
                            }
                            else if (allforces_Type1.TryGetValue(ielno, out double[] tmpvalue1))
                            {
                                ngelmt += 1;
                                int lresult = -1;
                                ISifIndex index_RVFORCES = SifIndexFactory.Create(ires, ielno, lresult);
                                List<ISifData> valuesRVFORCES = new List<ISifData>();
                                ISifData v_RVFORCES = DNV.Sesam.Sif.Decoder.SifDataFactory.Create("RVFORCES", tmpvalue1);

                                valuesRVFORCES.Add(v_RVFORCES);


                                sif_RVFORCES.Add(index_RVFORCES, valuesRVFORCES);
                            }
                            else
                            {
                                if (debug)
                                    logFile.WriteLine(" Index " + k_n.FirstIndex.ToString() + "  IELNO: no forces data");
                            }
                        }

                        string dataType = "RVFORCES";
                        sif_data[dataType] = sif_RVFORCES;
                    }
                }
                else // create a new sif_data "RVFORCES"
                {
                    // First case: the RVFORCES data is created from scratch, but it is stored only
                    // if GELMNT1 exists.
                    SortedDictionary<ISifIndex, List<ISifData>> sif_RVFORCES1 = new SortedDictionary<ISifIndex, List<ISifData>>();
                    // Same element walk as above, writing into the new dictionary. ngelmt counts
                    // the records added.
                    if (sif_data.TryGetValue("GELMNT1", out SortedDictionary<ISifIndex, List<ISifData>> sif_GELMNT1))
                    {
                        count_charForce = sif_GELMNT1.Count;
                        foreach (KeyValuePair<ISifIndex, List<ISifData>> k1 in sif_GELMNT1)
                        {
                            ISifIndex k_n = k1.Key;
                            List<ISifData> v_n = k1.Value;
                            double[] data_n = v_n[0].Data; // supposed to be GELMNT1 
                            int ielno = (int)data_n[2];
                            if (allforces_Type15.TryGetValue(ielno, out double[] tmpvalue))
                            {
                                ngelmt += 1;
                                int lresult = -1;
                                ISifIndex index_RVFORCES = SifIndexFactory.Create(ires, ielno, lresult);
                                List<ISifData> valuesRVFORCES = new List<ISifData>();
                                ISifData v_RVFORCES = DNV.Sesam.Sif.Decoder.SifDataFactory.Create("RVFORCES", tmpvalue);
                                valuesRVFORCES.Add(v_RVFORCES);
                                sif_RVFORCES1.Add(index_RVFORCES, valuesRVFORCES);
                            }
                            else if (allforces_Type1.TryGetValue(ielno, out double[] tmpvalue1))
                            {
                                ngelmt += 1;
                                int lresult = -1;
                                ISifIndex index_RVFORCES = SifIndexFactory.Create(ires, ielno, lresult);
                                List<ISifData> valuesRVFORCES = new List<ISifData>();
                                ISifData v_RVFORCES = DNV.Sesam.Sif.Decoder.SifDataFactory.Create("RVFORCES", tmpvalue1);
                                valuesRVFORCES.Add(v_RVFORCES);
                                sif_RVFORCES1.Add(index_RVFORCES, valuesRVFORCES);
                            }
                            else
                            {
                                if (debug)
                                    logFile.WriteLine(" Index " + k_n.FirstIndex.ToString() + "  IELNO: no forces data");
                            }
                        }

                        string dataType = "RVFORCES";
                        sif_data.Add(dataType, sif_RVFORCES1);
                    }
                }

                // final check
                if (table_of_contents.TryGetValue("RVFORCES", out ITableOfContents<int> toc_RVFORCES))
                {
                    // if the max index is still not updated, it may lead to wrong Index 2 error, which is not caused by the reading but probably Max_index and the max value in the data.
                    string dataType = "RVFORCES";
                    // Later cases take lastRDRESREF as the first index and add ngelmt to the
                    // count.
                    int firstIndex = lastRDRESREF;
                    int secondIndex = toc_RVFORCES.SecndIndex;
                    int thirdIndex = toc_RVFORCES.ThirdIndex;
                    long count = toc_RVFORCES.Count + ngelmt;
                    IDataTypeTableLookUp<int> newToc_RVFORCES = DNV.Sesam.Sif.Decoder.DataTypeTableLookUpFactory.Create<int>(dataType, count, firstIndex, secondIndex, thirdIndex);
                    table_of_contents[dataType] = newToc_RVFORCES;
                    Max_RVFORCES = lastRDRESREF;
                }
                else
                {
                    string dataType = "RVFORCES";
                    // For the first case, the new table has first index 1 and takes ngelmt as both
                    // its second index and its count.
                    int firstIndex = 1;
                    int secondIndex = ngelmt;
                    int thirdIndex = 0;
                    int count = ngelmt;
                    IDataTypeTableLookUp<int> newToc_RVFORCES = DNV.Sesam.Sif.Decoder.DataTypeTableLookUpFactory.Create<int>(dataType, count, firstIndex, secondIndex, thirdIndex);
                    table_of_contents.Add(dataType, newToc_RVFORCES);
                    Max_RVFORCES = lastRDRESREF;
                }
            }

            logFile.WriteLine("\n - New records: ");
            logFile.WriteLine(" lastRDRESREF " + lastRDRESREF.ToString());
            logFile.WriteLine(" lastRBLODCMB " + lastRBLODCMB.ToString());
            logFile.WriteLine(" lastTDRESREF " + lastTDRESREF.ToString());
            logFile.WriteLine(" Max_RVFORCES " + Max_RVFORCES.ToString());
            logFile.WriteLine(" Num RDRESCMB " + Max_RDRESCMB.ToString());

            logFile.WriteLine("\n - Updated TableofContent: ");
            foreach (KeyValuePair<string, ITableOfContents<int>> toc in table_of_contents)
            {
                logFile.WriteLine(" dataTypeName: " + toc.Key + "   " + toc.Value.Count.ToString() + "  MaxIndex1 = " + toc.Value.FirstIndex.ToString() + "  MaxIndex2 = " + toc.Value.SecndIndex.ToString());
            }
            // Write MAX_RES and NGELMT 
            string Common_r = " ";


            // The file is written only when the last result case index equals Max_RVFORCES.
            // Otherwise an error is logged and no file is written.
            if (lastRDRESREF == Max_RVFORCES)
            {
                Common_r = SinSifWrite.WriteSinFile(Folderpath, newResultfile, table_of_contents, sif_data, modelDate, true);
            }
            else
            {
                logFile.WriteLine("\n *** Error -  Number of RDRESREF " + lastRDRESREF.ToString() + " and MaxIndex of RVFORCES " + Max_RVFORCES.ToString() + " do not match! ");
            }
            // Returns whatever SinSifWrite.WriteSinFile returned, or the single space set above
            // when nothing was written.
            return Common_r;
        }

        /// <summary>
        /// For each type 15 structural element, this sums the factored static end forces of the
        /// cases in LoadComb. It stores the [6,3] sum only for elements that have an entry in
        /// CharElmtForce. No case validation is done first: unknown names, and cases whose ires is
        /// not positive, are skipped without a log entry.
        /// </summary>
        public IDictionary<int, double[,]> CombineElementForces(IDictionary<int, double[,]> CharElmtForce, LoadCombination LoadComb, string LCNameOption)
        {
            //This is for post-processing in (static) PRFE approach. In this post-processing strategy, the 1.00g eqk data is not needed. 
            Dictionary<int, double[,]> Newresults = new Dictionary<int, double[,]>();
            // These maps feed find_ires. They are refreshed here for the same reason as in
            // EqkLoadCombination.
            LCNumber_IRES = _FEmodel.LCNumberIRESMap;
            LCName_IRES = _FEmodel.LCNameIRESMap;

            int numBsell = _FEmodel.NumBSELL;
            if (numBsell > 0)
            {
                logFile.WriteLine("\n * Warning: BSELL cards in Static analysis result. Please check the option of load combination.");
            }

            IDictionary<string, double> loadCaseFactor = LoadComb.LoadcaseFactor;

            logFile.WriteLine("\n Do Load combination ");
            foreach (KeyValuePair<int, int[]> kmember in _FEmodel.GELMT)
            {
                int ielno = kmember.Key;
                int[] arr = kmember.Value;
                int elnam1 = arr[0];
                int eltype = arr[1];
                int nodend = arr[2];
                int nonstru = arr[2 + nodend + 1];

                if (eltype != 15)
                {
                    logFile.WriteLine("Element " + ielno.ToString() + " Type - " + eltype.ToString() + " not supported.");
                }
                else if (nonstru == 2) //  skip non-stuctural element ( and boundary element) !
                {
                    logFile.WriteLine("Non-Structural Element " + ielno.ToString() + " is skipped in load combination.");
                }
                else
                {

                    double[,] eltforce = new double[6, 3]; // Ni Qy Qz Mx My Mz 
                    for (int i = 0; i < 6; i++)
                    {
                        eltforce[i, 0] = 0;
                        eltforce[i, 1] = 0;
                        eltforce[i, 2] = 0;
                    }
                    // check resultcase in load combination
                    foreach (KeyValuePair<string, double> kmember_2 in loadCaseFactor)
                    {
                        string loadCaseName = kmember_2.Key;
                        double factor = kmember_2.Value;
                        int ires = find_ires(loadCaseName, LCNameOption);
                        if (ires > 0)// static load cases
                        {
                            double[,] arr_forces = _FEmodel.GetIELNOEndForcesFromlistRVFORCES(ielno, ires);
                            if (arr_forces != null)
                            {
                                for (int j = 0; j < 6; j++)
                                {
                                    eltforce[j, 0] += factor * arr_forces[j, 0];
                                    eltforce[j, 1] += factor * arr_forces[j, 1];
                                    eltforce[j, 2] += factor * arr_forces[j, 2];
                                }
                            }
                        }
                    }

                    //combine response
                    double[,] charF;

                    // Elements with no entry in CharElmtForce get no output, even when static
                    // forces exist for them.
                    if (CharElmtForce.TryGetValue(ielno, out charF) )
                    {
                        double[,] result = combine_ElementForce(eltforce, charF, "LINEAR");
                        if (!Newresults.ContainsKey(ielno))
                        {
                            Newresults.Add(ielno, eltforce);
                        }
                    }
                }

            }

            logFile.WriteLine("combine force number of elements: " + Newresults.Count.ToString());
            return Newresults;
        }

        /// <summary>
        /// Builds one RVFORCES data array per type 15 element that has end forces in Allforces,
        /// skipping elements flagged 2. Elements with extra data are converted through
        /// Tools.ConvertFORCEStoData. The others get a zero-filled record.
        /// </summary>
        private IDictionary<int, double[]> ConvertTyp15RVFORCES(IDictionary<int, double[,]> Allforces, int IRES)
        {
            //need more information for Convert and write to type 1: axt, axl, These information is included in ELM15 card end 1 & 2, but we read them in FEModel::type, but not read the original type!
            // For ELM15, the data of type 1 and type 15 are same, so it is OK to get the axt and axl from type15 card   !original or new???
            IDictionary<int, double[]> resultsC = new Dictionary<int, double[]>();
            foreach (KeyValuePair<int, int[]> kmember in _FEmodel.GELMT)
            {
                int ielno = kmember.Key;
                int[] arr = kmember.Value;
                int elnam1 = arr[0];
                int eltype = arr[1];
                // The indexer requires an ElmtTYAddiMap entry for every element in GELMT, even
                // though the value is replaced two lines later.
                int elType = _FEmodel.ElmtTYAddiMap[ielno]; //why type is different in GELMNT1 (18) and ELM15 (1)?

                int nodend = arr[2];
                // The flag after the node list decides what is skipped. For example, with nodend 2
                // it is read from index 5.
                elType = arr[2 + nodend + 1];
                if (eltype != 15)
                {
                }
                else
                {
                    //  skip non-structural element, no force infromation at all for the element.
                    // How to deal with the element with BOUNDARY attribute? set to 2 or set to 0? 
                    if (elType == 2)
                    {
                        // Elements flagged 2 produce no record at all. The caller then falls back
                        // to a type 18 record or logs the element.
                        continue;
                    }
                    if (Allforces.TryGetValue(ielno, out double[,] tmpvalue))
                    {
                        // The first two values of the extra data are passed on as axl and bcond,
                        // and axt is fixed at 0.
                        if (_FEmodel.ElmtAdditional.TryGetValue(ielno, out int[] tmpItem))
                        {
                            int axt = 0;
                            int axl = tmpItem[0];  //use the original axl!
                            int bcond = tmpItem[1];
                            double[] vals = Tools.ConvertFORCEStoData(IRES, ielno, axt, eltype, axl, bcond, tmpvalue);
                            if (!resultsC.ContainsKey(ielno))
                            {
                                resultsC.Add(ielno, vals);
                            }
                        }
                        else
                        {
                            // Fallback record: 5 header values plus 3 × 6 zeros, 23 values in all.
                            // The header is length, IRES, element number, 1 and 15.
                            int nncmpt = 6;
                            int nvals = 5 + 3 * nncmpt;
                            double[] vals = new double[nvals];
                            vals[0] = nvals;
                            vals[1] = IRES;
                            vals[2] = ielno;
                            vals[3] = 1;
                            vals[4] = 15;
                            int ibuf = 5;
                            for (int j = 0; j < 3 * nncmpt; j++)
                            {
                                vals[ibuf + j] = 0;
                            }

                            if (!resultsC.ContainsKey(ielno))
                            {
                                resultsC.Add(ielno, vals);
                            }
                        }
                    }
                }
            }

            return resultsC;
        }
        /// <summary>
        /// Builds a zero-valued RVFORCES array for each type 18 element that is not flagged 2.
        /// These arrays fill the element records that CreateNewResultFile cannot take from
        /// converted end forces.
        /// </summary>
        private IDictionary<int, double[]> CreateTyp18DummyRVFORCES(int IRES)
        {
            IDictionary<int, double[]> resultsC = new Dictionary<int, double[]>();
            foreach (KeyValuePair<int, int[]> kmember in _FEmodel.GELMT)
            {
                int ielno = kmember.Key;
                int[] arr = kmember.Value;
                int elnam1 = arr[0];
                int eltype = arr[1];
                if (eltype != 18)
                {
                }
                else
                {
                    // As in ConvertTyp15RVFORCES, this lookup must succeed for each type 18
                    // element, and its value is then replaced by the flag read from the element
                    // record.
                    int elType = _FEmodel.ElmtTYAddiMap[ielno]; //why type is different in GELMNT1 (18) and ELM15 (1)?

                    int nodend = arr[2];
                    elType = arr[2 + nodend + 1];
                    //  skip non-structural element, no force infromation at all for the element.
                    // How to deal with the element with BOUNDARY attribute? set to 2 or set to 0? 
                    if (elType == 2)
                    {
                        continue;
                    }

                    int ncmpt = 1;
                    int ISLCSE = 1;
                    // With one component set, the record has 5 + 6 = 11 values: length, IRES,
                    // element number, 1, 18, then six zeros.
                    int nvals = 5 + ncmpt * 6;
                    double[] vals = new double[nvals];
                    vals[0] = nvals;// number of elements in the following "vals'
                    vals[1] = IRES;//ires: index-1: Load cases index
                    vals[2] = ielno;//   index-2: ielno
                    vals[3] = ISLCSE;//  index-3: Always = 1?
                    vals[4] = 18;  // type
                    for (int i = 0; i < 1 * 6; i++)
                    {
                        vals[5 + i] = 0;
                    }

                    if (!resultsC.ContainsKey(ielno))
                    {
                        resultsC.Add(ielno, vals);
                    }

                }
            }
            return resultsC;
        }

    }
}
