/*
 * Reads a plain-text command file and turns it into analysis and print settings exposed as public
 * properties. Process runs the three steps in order: Receiving_command_words collects the
 * whitespace-separated words of every non-blank line that does not start with '%';
 * ReStore_each_command cuts that word stream into commands at each action keyword;
 * InterpretCommands walks the commands and sets flags, selection lists, spectra, damping constants
 * and load combinations. Every command keeps its words in the commands dictionary, which both
 * later steps read. Debug logging and EchoPrintOptions write to the StreamWriter handed to
 * SetLogFile, so it must be set before either is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace SINReadAndProcessing
{
    /// <summary>
    /// Holds the settings read from one input file; a new instance starts from the defaults set in
    /// the constructor and is filled by a single Process call.
    /// </summary>
    public class InputOptions
    {
        #region read_INREAD_Field
        /// <summary>
        /// Stays 1 from the constructor; no command handled here changes it.
        /// </summary>
        public int Option { get; private set; }
        public bool PrintBaseload { get; private set; }
        public bool PrintMemberForce { get; private set; }
        public bool PrintModalLoadFactor { get; private set; }
        public bool PrintEffectModalMass { get; private set; }
        public bool RunModalCombination { get; private set; }
        public bool MergeStaticEigen { get; private set; }
        public bool LoadCombinationExist { get; private set; }
        public bool AllModeShapes { get; private set; }
        public bool AllLoadcases { get; private set; }
        public bool AllMembers { get; private set; }
        /// <summary>
        /// These three switches have public setters, unlike the rest, and are set only by PRINT
        /// EARTHQUAKE-BASE-LOADS, which turns them all on and then off one by one for an OFF word.
        /// </summary>
        public bool useFwkBaseLoadMethod { get; set; }
        public bool printModalStatic { get; set; }
        public bool debugBaseload { get; set; }
        /// <summary>
        /// SelectedMode, SelectedElement and SelectedLoadcase collect the items named after INCLUDE
        /// or ONLY and are only meaningful when the matching All flag is false; ExcludedMode is not
        /// created by the constructor.
        /// </summary>
        public List<string> SelectedMode { get; private set; }
        public List<string> ExcludedMode { get; private set; }
        public List<string> SelectedElement { get; private set; }
        public List<string> SkippedElements { get; private set; }
        public List<string> SelectedLoadcase { get; private set; }

        //Restore INREAD command for analysis options
        public string ModalCombinationMethod { get; private set; }
        /// <summary>
        /// Stays null until a SELECT EARTHQUAKE-CHECK-TYPE command names SRSS or CQC, which also
        /// sets the type to FORCE.
        /// </summary>
        public string ModalCombinationType { get; private set; }
        /// <summary>
        /// Keyed by the spectrum's Name; a second CREATE EARTHQUAKE-SPECTRUM with a name already
        /// present is discarded, not merged.
        /// </summary>
        public IDictionary<string, EarthquakeSpectrumUser> EarthquakeSpectrum { get; private set; }
        /// <summary>
        /// Keyed by the upper-cased, trimmed damping function name from CREATE
        /// EARTHQUAKE-DAMPING-FUNCTION.
        /// </summary>
        public IDictionary<string, double> DampingConstants { get; private set; }
        /// <summary>
        /// The three directional arrays are indexed 0 = X, 1 = Y, 2 = Z, matching the direction
        /// letter in the ASSIGN commands.
        /// </summary>
        public string[] DirectionalSpecName { get; private set; }
        public string[] DirectionalDampName { get; private set; }
        public double[] DirectionalScaleFactor { get; private set; }
        public double ExcitationAngle { get; private set; }
        /// <summary>
        /// Null until PRINT EARTHQUAKE-BASE-LOADS creates it; EchoPrintOptions only reads it when
        /// PrintBaseload is true, which that same command sets.
        /// </summary>
        public double[] Baseload_Origin { get; private set; }
        public string Baseload_Dir { get; private set; }
        /// <summary>
        /// Either "NUMBER" (the constructor default) or "NAME", chosen by DEFINE LOAD
        /// NAMING-CONVENTION.
        /// </summary>
        public string LoadCaseNameOption { get; private set; }
        /// <summary>
        /// One entry per CREATE LOAD-COMBINATION command, in the order met, even when two share a
        /// name.
        /// </summary>
        public List<LoadCombination> LoadCombinations { get; private set; }
        #endregion

        private string InputFileName;
        private bool debug;
        private StreamWriter logFile;
        /// <summary>
        /// Key is the 1-based position of the command in the file; value is the command's words,
        /// the first being the action keyword except possibly for the first command.
        /// </summary>
        public IDictionary<int, List<string>> commands { private set; get; }
        /// <summary>
        /// Matching is exact and case-sensitive, so only upper-case words start a new command; any
        /// such word splits the stream even where it appears as an argument. Only SELECT, ASSIGN,
        /// CREATE, DEFINE, PRINT and RUN are acted on; the other six end up in the
        /// unsupported-command warning.
        /// </summary>
        private List<string> ActionCommands = new List<string>() { "ASSIGN", "CREATE", "CHANGE", "DEFINE", "DELETE", "DISPLAY", "FILE", "PLOT", "PRINT", "RUN", "SELECT", "TASK" };

        //Constructor
        public InputOptions(string InputFile)
        {
            // Defaults used when the file never mentions a setting: all modes, members and load
            // cases selected, nothing printed, load cases identified by number.
            Option = 1;
            debug = false;
            InputFileName = InputFile;
            LoadCaseNameOption = "NUMBER";

            PrintBaseload = false;
            PrintMemberForce = false;
            PrintModalLoadFactor = false;
            PrintEffectModalMass = false;
            RunModalCombination = false;
            MergeStaticEigen = false;
            SelectedMode = new List<string>();
            SelectedElement = new List<string>();
            SkippedElements = new List<string>();
            SelectedLoadcase = new List<string>();
            AllMembers = true;
            AllLoadcases = true;
            AllModeShapes = true;
            commands = new Dictionary<int, List<string>>();
            DampingConstants = new Dictionary<string, double>();
            EarthquakeSpectrum = new Dictionary<string, EarthquakeSpectrumUser>();
            // Directions without an ASSIGN keep a single space as their name and 0 as their scale
            // factor, so EchoPrintOptions never meets null here.
            DirectionalDampName = new string[] { " ", " ", " " };
            DirectionalSpecName = new string[] { " ", " ", " " };
            DirectionalScaleFactor = new double[3];
            LoadCombinations = new List<LoadCombination>();
        }

        //Methods
        public void SetLogFile(StreamWriter FileDebug)
        {
            // Also switches debug on, so every later step logs to this writer.
            logFile = FileDebug;
            debug = true;
        }
        public void CloseLogFile()
        {
            // Needs SetLogFile to have been called first; the writer is closed afterwards and
            // cannot be reused.
            logFile.Flush();
            logFile.Close();
        }
        public void SetDebug(bool action)
        {
            // Turning debug on without a writer from SetLogFile leaves the logging statements with
            // nothing to write to.
            debug = action;
        }

        /// <summary>
        /// Reads the file, splits it into commands and applies them. Returns 1 if the file cannot
        /// be read or holds no command, and 0 otherwise.
        /// </summary>
        public int Process()
        {

            // A null result means reading failed with an exception; an empty one means every line
            // was blank or a '%' comment. Both are reported the same way.
            List<string> words = Receiving_command_words(InputFileName);
            if (words == null || words.Count == 0)
            {
                Console.WriteLine("*** Error - Inputfile reading.");
                return 1;
            }
            // Grouping must come first because InterpretCommands only iterates the commands
            // dictionary, and it is filled only here. A command with fewer words than its branch
            // indexes throws from InterpretCommands, and that is not caught here.
            ReStore_each_command(words);
            InterpretCommands();
            return 0;
        }

        //This is to receive command words blindly.
        public List<string> Receiving_command_words(string InputFileName)
        {
            // Returns every word of the file in reading order with line boundaries dropped, so a
            // command may span several lines.
            List<string> newWords = new List<string>();
            string NewLine;
            try
            {
                // Any exception inside the using block, including a missing file, lands in the
                // catch and yields null.
                using (StreamReader srFile = new StreamReader(InputFileName))
                {
                    //Read each line
                    while ((NewLine = GetNextLine(srFile)) != null)
                    {
                        if (debug) logFile.WriteLine(":" + NewLine + " = " + NewLine.Trim().Length);
                        //first letter '%' --> comment line to skip
                        if (NewLine[0] == '%')
                        {
                            if (debug) logFile.WriteLine(" - comment line to skip");
                        }
                        else
                        {
                            // Only the space character separates words; a tab stays inside a word.
                            // Empty pieces from repeated spaces are dropped, and a line of only
                            // spaces adds nothing.
                            var wordsInLine = NewLine.Split(' ').Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                            if (debug) logFile.WriteLine(" - a new line found.    newwords has " + wordsInLine.Count);
                            foreach (string wd in wordsInLine)
                            {
                                if (debug) logFile.Write(wd);
                                newWords.Add(wd);
                            }
                            if (debug) logFile.Write('\n');
                        }
                    }
                    //End of while
                    return newWords;
                }
            }
            catch (Exception ex)
            {
                if (debug) logFile.WriteLine(ex.Message);
                return null;
            }
        }

        public void ReStore_each_command(List<string> words)
        {
            // Example: words SELECT MODE-SHAPE ONLY 1 2 PRINT FORCE give command 1 = [SELECT,
            // MODE-SHAPE, ONLY, 1, 2] and command 2 = [PRINT, FORCE].
            int cmd_index = 0; //command index
            bool firstword_is_begin_word = false;
            List<string> wordlist = new List<string>();
            // The first word always opens command 1 whether or not it is an action keyword; words
            // must not be empty, which Process checks beforehand.
            wordlist.Add(words[0].Trim());
            if (debug) logFile.WriteLine("-    stri   Length        Value");

            for (int i = 1; i < words.Count;i++)
            {
                string str = words[i];
                if (debug) logFile.WriteLine("  " + i + "  " + str.Length + "    <" + str + ">");
                
                //Detection of command boundary
                if (ActionCommands.Contains(str)) firstword_is_begin_word = true;

                // On a boundary the words gathered so far are stored as a finished command and the
                // keyword becomes the first word of the next one.
                if(firstword_is_begin_word)
                {
                    cmd_index++;
                    // A copy is stored because wordlist is cleared and reused on the next line;
                    // storing the list itself would leave every saved command sharing one list.
                    var savecmd = CopytoNewListfromWordsList(wordlist);
                    commands.Add(cmd_index, savecmd);
                    wordlist.Clear();
                    firstword_is_begin_word = false;
                    wordlist.Add(str.Trim());
                }
                else wordlist.Add(str.Trim());
            }
            //Save the last one.
            if(wordlist.Count>0)
            {
                // wordlist always holds at least the current command's first word here, so the
                // final command is stored as well.
                cmd_index++;
                var savecmd = CopytoNewListfromWordsList(wordlist);
                commands.Add(cmd_index, savecmd);
            }
        }

        /// <summary>
        /// Skips zero-length lines and returns null at end of file; a line holding only spaces is
        /// not skipped here.
        /// </summary>
        private string GetNextLine(StreamReader srFile)
        {
            string newLine;
            do
            {
                newLine = srFile.ReadLine();
                if (newLine == null) return null;
            } while (newLine.Length == 0);
            return newLine;
        }

        private List<string> CopytoNewListfromWordsList(List<string> old)
        {
            List<string> savecmd = new List<string>();
            foreach(var newstr in old)
            {
                savecmd.Add(newstr);
            }
            return savecmd;
        }

        //-----------------------------------------------
        public void InterpretCommands()
        {

            // In debug mode every stored command is written out first, one line each, before any
            // is interpreted.
            if(debug)
            {
                foreach (KeyValuePair<int, List<string>> cmd in commands)
                {
                    List<string> wordlist = cmd.Value;
                    logFile.WriteLine("\n wordlist.Count = " + wordlist.Count);
                    for(int i=0; i < wordlist.Count; i++)
                    {
                        logFile.Write(wordlist[i]);
                        logFile.Write(' ');
                    }
                    logFile.Write('\n');
                }
            }

            // Commands are applied one after another: a later one overwrites scalar settings such
            // as ModalCombinationMethod or LoadCaseNameOption, while the lists and dictionaries
            // accumulate.
            foreach (KeyValuePair<int, List<string>> cmd in commands)
            {
                List<string> commandWords = cmd.Value;

                // Sub-keywords are compared exactly and case-sensitively; an unrecognised
                // sub-keyword under a handled action is ignored without a warning.
                if (commandWords[0] == "SELECT")
                {
                    if (commandWords[1] == "EARTHQUAKE-CHECK-TYPE")
                    {
                        if (commandWords[2] == "SRSS")
                        {
                            ModalCombinationMethod = "SRSS";
                            ModalCombinationType = "FORCE";
                        }
                        else if (commandWords[2] == "CQC")
                        {
                            ModalCombinationMethod = "CQC";
                            ModalCombinationType = "FORCE";
                        }
                    }
                    else if (commandWords[1] == "MODE-SHAPE")
                    {
                        // Modes are collected until a word equal to ALL in any case, which resets
                        // AllModeShapes to true and ends the scan. Example: SELECT MODE-SHAPE ONLY
                        // 1 3 ALL 5 leaves SelectedMode = [1, 3] and AllModeShapes true, with 5
                        // ignored.
                        if ((commandWords[2] == "ONLY") || (commandWords[2] == "INCLUDE"))
                        {
                            AllModeShapes = false;
                            for (int i = 3; i < commandWords.Count; i++)
                            {
                                if (commandWords[i].ToUpper() == "ALL")
                                {
                                    AllModeShapes = true;
                                    break;
                                }
                                else SelectedMode.Add(commandWords[i]);  //selected mode
                            }
                        }
                    }
                    else if (commandWords[1] == "MEMBERS")
                    {
                        // EXCLUDE only adds to SkippedElements and leaves AllMembers unchanged.
                        if (commandWords[2] == "EXCLUDE")
                        {
                            for (int i = 3; i < commandWords.Count; i++)
                            {
                                SkippedElements.Add(commandWords[i]);
                            }
                        }
                        else if ((commandWords[2] == "INCLUDE") || (commandWords[2] == "ONLY"))
                        {
                            // Unlike the mode-shape branch, ALL does not stop the loop and is
                            // itself added to the list. Example: SELECT MEMBERS ONLY 10 ALL 12
                            // gives AllMembers true and SelectedElement = [10, ALL, 12]. A later
                            // INCLUDE or ONLY command sets AllMembers back to false.
                            AllMembers = false;
                            for (int i = 3; i < commandWords.Count; i++)
                            {
                                if (commandWords[i].ToUpper() == "ALL") AllMembers = true;
                                SelectedElement.Add(commandWords[i]);
                            }
                        }
                    }
                    else if (commandWords[1] == "LOAD-CASE")
                    {
                        // Same rule as for members: ALL sets AllLoadcases true, is kept in
                        // SelectedLoadcase, and scanning goes on.
                        if ((commandWords[2] == "INCLUDE") || (commandWords[2] == "ONLY"))
                        {
                            AllLoadcases = false;
                            for (int i = 3; i < commandWords.Count;i++)
                            {
                                if (commandWords[i].ToUpper() == "ALL") AllLoadcases = true;
                                SelectedLoadcase.Add(commandWords[i]);
                            }
                        }
                    }
                }

                else if(commandWords[0] == "ASSIGN")
                {
                    // Word 2 must be exactly X, Y or Z and word 3 the damping function name; the
                    // name is stored upper-cased, so it matches keys in DampingConstants.
                    if (commandWords[1] == "EARTHQUAKE-DAMPING-FUNCTION")
                    {
                        if (commandWords[2] == "X")
                        {
                            if (debug) logFile.WriteLine("ASSIGN DAMPING-FUNCTION - cmdstr[3]" + commandWords[3]);
                            string damtype = commandWords[3];
                            if (damtype.Length > 0) DirectionalDampName[0] = damtype.ToUpper().Trim();
                        }
                        if (commandWords[2] == "Y")
                        {
                            if (debug) logFile.WriteLine("ASSIGN DAMPING-FUNCTION - cmdstr[3]" + commandWords[3]);
                            string damtype = commandWords[3];
                            if (damtype.Length > 0) DirectionalDampName[1] = damtype.ToUpper().Trim();
                        }
                        if (commandWords[2] == "Z")
                        {
                            if (debug) logFile.WriteLine("ASSIGN DAMPING-FUNCTION - cmdstr[3]" + commandWords[3]);
                            string damtype = commandWords[3];
                            if (damtype.Length > 0) DirectionalDampName[2] = damtype.ToUpper().Trim();
                        }
                    }
                    else if (commandWords[1] == "EARTHQUAKE-SPECTRUM")
                    {
                        // Word 3 is the spectrum name and word 4 its scale factor; the command
                        // needs at least five words.
                        if (commandWords[2] == "X")
                        {
                            string spmth = commandWords[3];
                            if (spmth.Length > 0)
                            {
                                DirectionalSpecName[0] = spmth.ToUpper().Trim();
                                if (commandWords[4].Length > 0)
                                {
                                    // When parsing fails, TryParse still writes 0 into the scale
                                    // factor, so a bad number replaces any earlier factor with 0.
                                    if (double.TryParse(commandWords[4],out DirectionalScaleFactor[0]) == false)
                                    {
                                        if (debug) logFile.WriteLine(" EARTHQUAKE-SPECTRUM X Direction error ");
                                    }
                                }
                            }
                        }
                        if (commandWords[2] == "Y")
                        {
                            string spmth = commandWords[3];
                            if (spmth.Length > 0)
                            {
                                DirectionalSpecName[1] = spmth.ToUpper().Trim();
                                if (commandWords[4].Length > 0)
                                {
                                    if (double.TryParse(commandWords[4], out DirectionalScaleFactor[1]) == false)
                                    {
                                        if (debug) logFile.WriteLine(" EARTHQUAKE-SPECTRUM Y Direction error ");
                                    }
                                }
                            }
                        }
                        if (commandWords[2] == "Z")
                        {
                            string spmth = commandWords[3];
                            if (spmth.Length > 0)
                            {
                                DirectionalSpecName[2] = spmth.ToUpper().Trim();
                                if (commandWords[4].Length > 0)
                                {
                                    if (double.TryParse(commandWords[4], out DirectionalScaleFactor[2]) == false)
                                    {
                                        if (debug) logFile.WriteLine(" EARTHQUAKE-SPECTRUM Z Direction error ");
                                    }
                                }
                            }
                        }
                    }

                }
                else if(commandWords[0] == "CREATE")
                {
                    // Example: CREATE EARTHQUAKE-DAMPING-FUNCTION D1 CONSTANT 0.05 stores D1 ->
                    // 0.05 in DampingConstants.
                    if (commandWords[1] == "EARTHQUAKE-DAMPING-FUNCTION")
                    {
                        double dampingconstant = 0.0;
                        string dampname = commandWords[2];
                        // Only a value directly after "CONSTANT" is taken, so "CONSTANT" must not
                        // be the last word. A repeated name keeps its first constant.
                        for (int i = 3; i < commandWords.Count;i++)
                        {
                            if (commandWords[i] == "CONSTANT")
                            {
                                if (commandWords[i+1].Length>0)
                                {
                                    // A failed parse sets dampingconstant to 0 and adds nothing,
                                    // so the debug line below may show 0 for a name that got no
                                    // entry.
                                    if (double.TryParse(commandWords[i+1],out dampingconstant) == false)
                                    {
                                        if (debug) logFile.WriteLine(" DAMPING-FUNCTION constant error ");
                                    }
                                    else if (DampingConstants.ContainsKey(dampname.ToUpper().Trim()) == false) DampingConstants.Add(dampname.ToUpper().Trim(), dampingconstant);
                                }
                            }
                        }
                        if (debug) logFile.WriteLine("damp_name =" + dampname + " damp_const " + dampingconstant);
                    }
                    else if (commandWords[1] == "EARTHQUAKE-SPECTRUM")
                    {
                        if (debug) logFile.WriteLine("\n-EARTHQUAKE-SPECTRUM is found");
                        // Period type and function type come from a keyword scan; the numbers come
                        // from a second, separate scan of the same words.
                        string spname = commandWords[2];
                        string functiontype = "ACCELERATION";
                        string periodtype = "PERIOD";

                        // The scan stops at the first VELOCITY, DISPLACEMENT or ACCELERATION, so a
                        // FREQUENCY or PERIOD word after it is not seen. Matching for the period
                        // type is by substring, and the last match before the stop wins.
                        for (int i = 3; i < commandWords.Count; i++)
                        {
                            if (commandWords[i].Contains("FREQUENCY")) periodtype = "FREQUENCY";
                            if (commandWords[i].Contains("PERIOD")) periodtype = "PERIOD";

                            if (commandWords[i] == "VELOCITY")
                            {
                                functiontype = "VELOCITY";
                                break;
                            }
                            else if (commandWords[i] == "DISPLACEMENT")
                            {
                                functiontype = "DISPLACEMENT";
                                break;
                            }
                            else if (commandWords[i] == "ACCELERATION")
                            {
                                functiontype = "ACCELERATION";
                                break;
                            }
                        }

                        EarthquakeSpectrumUser spec = new EarthquakeSpectrumUser(spname.ToUpper(), functiontype, periodtype);
                        int cnt = 0;
                        // Every word from index 3 that parses as a number is taken in order,
                        // alternately as a period and as a spectrum value. Example: CREATE
                        // EARTHQUAKE-SPECTRUM S1 FREQUENCY VELOCITY 0.1 0.5 1.0 0.3 gives Period
                        // [0.1, 1.0] and Spectrum [0.5, 0.3].
                        for (int i = 3; i < commandWords.Count; i++)
                        {
                            if (debug) logFile.WriteLine("- cmdstr " + i + " <" + commandWords[i] + ">");
                            double pstemp;
                            if (double.TryParse(commandWords[i], out pstemp))
                            {
                                cnt++;
                                if (cnt % 2 == 1) spec.Period.Add(pstemp);
                                else spec.Spectrum.Add(pstemp);
                            }
                        }

                        if (EarthquakeSpectrum.ContainsKey(spec.Name) == false) EarthquakeSpectrum.Add(new KeyValuePair<string, EarthquakeSpectrumUser>(spec.Name, spec));
                        else
                        {
                            if (debug) logFile.WriteLine(" *** Error - the same spectrum name " + spec.Name + " exists already.");
                        }
                        if (debug)
                        {
                            // An odd count of numbers leaves one more period than spectrum values;
                            // that mismatch is only reported in debug mode.
                            if (spec.Period.Count != spec.Spectrum.Count)
                            {
                                logFile.WriteLine(" *** Error - T/OMG vs spectrum S pairing is wrong.");
                            }
                            else
                            {
                                logFile.WriteLine("spectrum Name - " + spname + "\n  Period  -  Function");
                                for (int i = 0; i < spec.Period.Count;i++)
                                logFile.WriteLine("   " + spec.Period[i] + "    " + spec.Spectrum[i]);
                            }
                        }
                    }
                    else if (commandWords[1] == "LOAD-COMBINATION")
                    {
                        // Option and combination type stay a single space when the command names
                        // neither EARTHQUAKE nor STATIC.
                        string loadcomb_name = commandWords[2];
                        string option = " ";
                        string comb_type = " ";
                        if (debug) logFile.WriteLine("- LOAD-COMBINATION " + loadcomb_name + " is found");
                        LoadCombinationExist = true;
                        // The first EARTHQUAKE or STATIC word decides the option. For EARTHQUAKE,
                        // the first of TENSION, COMPRESSION or MAXIMUM found from that word on
                        // gives the type, otherwise it stays a space. STATIC always means LINEAR.
                        for (int i = 3; i < commandWords.Count; i++)
                        {
                            if (commandWords[i] == "EARTHQUAKE")
                            {
                                option = "EARTHQUAKE";
                                for (int j = i; j < commandWords.Count; j++)
                                {
                                    if (commandWords[j] == "TENSION") { comb_type = "TENSION"; break; }
                                    else if (commandWords[j] == "COMPRESSION") { comb_type = "COMPRESSION"; break; }
                                    else if (commandWords[j] == "MAXIMUM") { comb_type = "MAXIMUM"; break; }
                                }
                                break;
                            }
                            else if (commandWords[i] == "STATIC")
                            {
                                option = "STATIC";
                                comb_type = "LINEAR";
                                break;
                            }
                        }

                        LoadCombination loCombo = new LoadCombination(loadcomb_name);
                        loCombo.Option = option;
                        loCombo.EQKCombinationType = comb_type;

                        // Factors are read only when the last word is a separate ")". The walk
                        // goes backward two words at a time and takes each numeric word with the
                        // word before it as the load case. Example: CREATE LOAD-COMBINATION C1
                        // STATIC ( DL 1.2 LL 1.6 ) has 10 words; i = 8 gives LL 1.6, i = 6 gives
                        // DL 1.2, i = 4 is "(" and is skipped.
                        int cmdWdLength = commandWords.Count;
                        //--------------------------------
                        if (commandWords[cmdWdLength-1] == ")")
                        {
                            for (int i = cmdWdLength-2; i > 3; i=i-2)
                            {
                                if (debug) logFile.WriteLine("- cmdstr " + i + " <" + commandWords[i] + ">");
                                double tempstet;
                                if (double.TryParse(commandWords[i], out tempstet))
                                {
                                    string tts = commandWords[i - 1];
                                    // Because the walk runs backward, a load case named twice
                                    // keeps the factor written later in the command.
                                    if (loCombo.LoadcaseFactor.ContainsKey(tts) == false)
                                        loCombo.LoadcaseFactor.Add(new KeyValuePair<string, double>(tts, tempstet));
                                }
                            }
                        }

                        LoadCombinations.Add(loCombo);
                    }
                }
                else if(commandWords[0] == "DEFINE")
                {
                    // Any word after NAMING-CONVENTION other than INTERNAL-RESULT-ID selects NAME;
                    // the command needs at least four words.
                    if (commandWords[1] == "LOAD")
                    {
                        if (commandWords[2] == "NAMING-CONVENTION")
                        {
                            if (commandWords[3] == "RESULT-CASE-NAME")
                            {
                                LoadCaseNameOption = "NAME";
                            }
                            else if (commandWords[3] == "INTERNAL-RESULT-ID")
                            {
                                LoadCaseNameOption = "NUMBER";
                            }
                            else
                            {
                                LoadCaseNameOption = "NAME";
                            }
                        }
                    }
                }

                else if(commandWords[0] == "PRINT")
                {
                    // Expects exactly this layout: three switches for modal-static printing, the
                    // framework method and debug output, then a direction word and the x, y, z
                    // origin, nine words in all. Example: PRINT EARTHQUAKE-BASE-LOADS ON OFF ON XY
                    // 1 2 3 turns only the framework method off and sets origin (1, 2, 3).
                    if(commandWords[1] == "EARTHQUAKE-BASE-LOADS")
                    {
                        PrintBaseload = true;
                        printModalStatic = true;
                        debugBaseload = true;
                        useFwkBaseLoadMethod = true;
                        string printModalSt = commandWords[2];
                        string useFwkBL = commandWords[3];
                        string debugOutput = commandWords[4];
                        string direc = commandWords[5];
                        Baseload_Dir = direc.ToUpper().Trim();
                        //Get the adjusting point
                        Baseload_Origin = new double[3];
                        double x, y, z;
                        // All three coordinates must parse; if any one fails, the whole origin
                        // falls back to (0, 0, 0), even for values that did parse.
                        if (double.TryParse(commandWords[6].Trim(),out x) && double.TryParse(commandWords[7].Trim(),out y) && double.TryParse(commandWords[8].Trim(),out z))
                        {
                            Baseload_Origin[0] = x;
                            Baseload_Origin[1] = y;
                            Baseload_Origin[2] = z;
                        }
                        else
                        {
                            Baseload_Origin[0] = 0;
                            Baseload_Origin[1] = 0;
                            Baseload_Origin[2] = 0;
                        }

                        // Only the exact word OFF turns a switch off; any other word, including
                        // lower-case off, leaves it on.
                        if (useFwkBL == "OFF") useFwkBaseLoadMethod = false;
                        if (printModalSt == "OFF") printModalStatic = false;
                        if (debugOutput == "OFF") debugBaseload = false;
                    }
                    else if (commandWords[1] == "FORCE")
                    {
                        PrintMemberForce = true;
                    }
                    else if (commandWords[1] == "MODAL-MASS")
                    {
                        PrintEffectModalMass = true;
                    }
                    else if ((commandWords[1] == "MODE-SHAPE") || (commandWords[1] == "MODE-LOAD-FACTOR"))
                    {
                        PrintModalLoadFactor = true;
                    }
                }

                else if (commandWords[0] == "RUN")
                {
                    // Only RUN EARTHQUAKE-CHECK turns on the modal combination; other RUN commands
                    // are ignored without a warning.
                    if (commandWords[1] == "EARTHQUAKE-CHECK")
                    {
                        RunModalCombination = true;
                    }
                }

                else
                {
                    // Reached for the six action keywords with no branch above, and for a first
                    // command that does not begin with an action keyword.
                    if (debug) logFile.WriteLine(" * Warning - Command " + cmd + " is not supported.");
                }
            }
        }

        /// <summary>
        /// Writes every interpreted setting to the log writer in a fixed order; SetLogFile must
        /// have been called first, though the debug flag is not checked.
        /// </summary>
        public void EchoPrintOptions()
        {
            logFile.WriteLine("\n- InputOptions ECHO printout  ");

            logFile.WriteLine(" ModalCombinationMethod   " + ModalCombinationMethod);
            logFile.WriteLine(" ModalCombinationType     " + ModalCombinationType);
            logFile.WriteLine(" LoadCaseNameOption       " + LoadCaseNameOption);
            logFile.WriteLine(" DirectionalSpecName X    " + DirectionalSpecName[0] + "   " + DirectionalScaleFactor[0]);
            logFile.WriteLine(" DirectionalSpecName Y    " + DirectionalSpecName[1] + "   " + DirectionalScaleFactor[1]);
            logFile.WriteLine(" DirectionalSpecName Z    " + DirectionalSpecName[2] + "   " + DirectionalScaleFactor[2]);
            logFile.WriteLine(" DirectionalDampName X    " + DirectionalDampName[0]);
            logFile.WriteLine(" DirectionalDampName Y    " + DirectionalDampName[1]);
            logFile.WriteLine(" DirectionalDampName Z    " + DirectionalDampName[2]);
            foreach (KeyValuePair<string, double> dc in DampingConstants)
            {
                logFile.WriteLine(" ModalDampConstants   " + dc.Key + "  " + dc.Value);
            }

            //--------------------------
            if (EarthquakeSpectrum != null)
            {
                // Pairs are printed by period index, so each spectrum is expected to have as many
                // values as periods.
                foreach (KeyValuePair<string, EarthquakeSpectrumUser> spst in EarthquakeSpectrum)
                {
                    string spname = spst.Key;
                    EarthquakeSpectrumUser spectrumvalue = spst.Value;
                    logFile.WriteLine("spectrum Name - " + spname + " \n   " + spectrumvalue.FunctionType + "  Function");
                    for (int i = 0; i < spectrumvalue.Period.Count; i++)
                        logFile.WriteLine("   " + spectrumvalue.Period[i] + "    " + spectrumvalue.Spectrum[i]);
                }
            }

            //------------------------
            if (LoadCombinationExist)
            {
                // LoadCombinationExist is set by any CREATE LOAD-COMBINATION, so this block prints
                // whenever at least one combination was read.
                foreach (LoadCombination lo_com in LoadCombinations)
                {
                    logFile.WriteLine("\n- Load Combination Name - " + lo_com.Name + "\n    Option - " + lo_com.Option + "\n    EqkComb Type - " + lo_com.EQKCombinationType);
                    logFile.WriteLine("    Loadcase  -   Factor");
                    foreach (KeyValuePair<string, Double> lt_st in lo_com.LoadcaseFactor)
                    {
                        logFile.WriteLine("   " + lt_st.Key + "      " + lt_st.Value);
                    }
                }
            }

            logFile.WriteLine("\n- Print Baseload - " + PrintBaseload);
            if (PrintBaseload)
            {
                // A false useFwkBaseLoadMethod, from an OFF in the second switch, selects the
                // effective static loads method; true keeps the framework base reaction method.
                if (useFwkBaseLoadMethod == false)
                {
                    logFile.WriteLine(" use New effective static loads method   ");
                }
                else
                {
                    logFile.WriteLine(" use Old Framework Base reaction Method  ");
                }
                logFile.WriteLine("  Baseload directions : " + Baseload_Dir);
                logFile.WriteLine("  Baseload Origin x: " + Baseload_Origin[0] + "  y: " + Baseload_Origin[1] + "  z: " + Baseload_Origin[2]);
            }

            // The selection lists are printed even when the matching All flag is true, because ALL
            // may sit in them next to explicit names.
            logFile.WriteLine("\n- Is All ModeShape selected? " + AllModeShapes);
            logFile.WriteLine("- Selected Mode Shape: ");
            foreach (string msel in SelectedMode)
            {
                logFile.Write("   " + msel);
            }
            logFile.Write('\n');

            logFile.WriteLine("\n- PrintEffectModalMass - " + PrintEffectModalMass);
            logFile.WriteLine("\n- PrintModalLoadFactor - " + PrintModalLoadFactor);

            logFile.WriteLine("\n- PrintMemberForce - " + PrintMemberForce);
            logFile.WriteLine("  Is All Members selected? " + AllMembers);
            logFile.WriteLine("- Selected Members: ");
            foreach (string ckname in SelectedElement)
            {
                logFile.Write("   " + ckname);
            }
            logFile.Write('\n');
            logFile.WriteLine("\n- Is All loadcase selected? " + AllLoadcases);
            logFile.WriteLine("- Selected Loadcases: ");
            foreach (string ckloadcase in SelectedLoadcase)
            {
                logFile.Write("   " + ckloadcase);
            }
            logFile.Write('\n');

            logFile.WriteLine("\n--------------- InputOptions ECHO done ---------------- ");
        }
    }
}
