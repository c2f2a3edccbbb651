/*
 * Resolves the working folder, parses the commands, opens the result file and writes the listing,
 * in that order, handing the one log writer to both the options and the analysis. A failing
 * Process or OpenSifModel returns 1 before frame.LIS is created. Each of the three return paths
 * closes the log first, so its buffered text reaches the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SINReadAndProcessing.Example
{
    /// <summary>
    /// Reads commands.inp and frame.SIF from the folder given as the first argument, and writes the
    /// load case names and the member forces of the selected members and cases to frame.LIS there.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // With no argument the current directory is used, made absolute.
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
            StreamWriter logFile = Tools.OpenFile(folder, "example.log");

            InputOptions options = new InputOptions(Path.Combine(folder, "commands.inp"));
            options.SetLogFile(logFile);
            if (options.Process() != 0)
            {
                logFile.Close();
                return 1;
            }
            options.EchoPrintOptions();

            StaticAnalysis analysis = new StaticAnalysis();
            analysis.SetLogFile(logFile);
            if (analysis.OpenSifModel(folder, Path.Combine(folder, "frame.SIF")) != 0)
            {
                logFile.Close();
                return 1;
            }
            FEModel model = analysis.GetFEModel();
            // Runs before the load case keys are taken from GetBeamEndForces below.
            model.ExtractBeamEndForces();

            // With AllMembers every key of Concept_Name_Id is listed; otherwise the selected names
            // are used as given.
            List<string> members = options.AllMembers ? model.Concept_Name_Id.Keys.ToList() : options.SelectedElement;
            List<string> loadcases = options.AllLoadcases ? model.GetBeamEndForces().Keys.ToList() : options.SelectedLoadcase;

            using (StreamWriter listing = Tools.OpenFile(folder, "frame.LIS"))
            {
                analysis.PrintLCNames(listing);
                model.PrintMemberForces(members, loadcases, true, listing);
            }
            logFile.Close();
            Console.WriteLine("Listing: " + Path.Combine(folder, "frame.LIS"));
            return 0;
        }
    }
}
