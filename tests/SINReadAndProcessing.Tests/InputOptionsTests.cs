/*
 * Writes a command file with one line of each command kind, runs InputOptions.Process on it and
 * checks every option it sets. It then checks the return code for a file that does not exist. No
 * log file is set on either InputOptions.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace SINReadAndProcessing.Tests
{
    public class InputOptionsTests
    {
        [Fact]
        public void ProcessParsesEveryKindOfCommandAndRefusesAMissingFile()
        {
            string file = Path.Combine(Sample.NewFolder(), "commands.inp");
            // Names are stored upper-case, so damp5 and DAMP5 are one function, and the
            // expectations keep 0.05 from the first CREATE line. The indented line after CREATE
            // EARTHQUAKE-SPECTRUM adds one more period and value pair.
            File.WriteAllLines(file, new[]
            {
                "% a comment line",
                "SELECT EARTHQUAKE-CHECK-TYPE CQC",
                "SELECT MODE-SHAPE INCLUDE 1 2 3",
                "SELECT MEMBERS INCLUDE C1 B1",
                "SELECT LOAD-CASE ONLY DEAD",
                "ASSIGN EARTHQUAKE-DAMPING-FUNCTION X damp5",
                "ASSIGN EARTHQUAKE-SPECTRUM Y spec1 0.7",
                "CREATE EARTHQUAKE-DAMPING-FUNCTION DAMP5 CONSTANT 0.05",
                "CREATE EARTHQUAKE-DAMPING-FUNCTION damp5 CONSTANT 0.03",
                "CREATE EARTHQUAKE-SPECTRUM spec1 FREQUENCY VELOCITY 0.1 2.5",
                "  1.0 1.2",
                "CREATE LOAD-COMBINATION EQ1 EARTHQUAKE TENSION ( DEAD 1.0 EQK 1.5 )",
                "DEFINE LOAD NAMING-CONVENTION RESULT-CASE-NAME",
                "PRINT EARTHQUAKE-BASE-LOADS ON OFF ON XYZ 1.0 2.0 3.0",
                "PRINT FORCE",
                "RUN EARTHQUAKE-CHECK",
            });
            var options = new InputOptions(file);

            Assert.Equal(0, options.Process());

            Assert.Equal("CQC", options.ModalCombinationMethod);
            // FORCE appears in the file only in the PRINT FORCE line.
            Assert.Equal("FORCE", options.ModalCombinationType);
            Assert.False(options.AllModeShapes);
            Assert.Equal(new List<string> { "1", "2", "3" }, options.SelectedMode);
            Assert.False(options.AllMembers);
            Assert.Equal(new List<string> { "C1", "B1" }, options.SelectedElement);
            Assert.False(options.AllLoadcases);
            Assert.Equal(new List<string> { "DEAD" }, options.SelectedLoadcase);
            // The slots are X, Y and Z in that order. A slot with no ASSIGN holds a single space
            // for names and 0 for the scale factor.
            Assert.Equal(new[] { "DAMP5", " ", " " }, options.DirectionalDampName);
            Assert.Equal(new[] { " ", "SPEC1", " " }, options.DirectionalSpecName);
            Assert.Equal(new[] { 0, 0.7, 0 }, options.DirectionalScaleFactor);
            Assert.Equal(0.05, options.DampingConstants["DAMP5"]);
            EarthquakeSpectrumUser spectrum = options.EarthquakeSpectrum["SPEC1"];
            Assert.Equal("VELOCITY", spectrum.FunctionType);
            Assert.Equal("FREQUENCY", spectrum.PeriodType);
            Assert.Equal(new List<double> { 0.1, 1.0 }, spectrum.Period);
            Assert.Equal(new List<double> { 2.5, 1.2 }, spectrum.Spectrum);
            LoadCombination combination = Assert.Single(options.LoadCombinations);
            Assert.Equal("EQ1", combination.Name);
            Assert.Equal("EARTHQUAKE", combination.Option);
            Assert.Equal("TENSION", combination.EQKCombinationType);
            Assert.Equal(new Dictionary<string, double> { { "EQK", 1.5 }, { "DEAD", 1.0 } }, combination.LoadcaseFactor);
            // RESULT-CASE-NAME in the DEFINE line is expected as NAME.
            Assert.Equal("NAME", options.LoadCaseNameOption);
            Assert.True(options.PrintBaseload);
            // The three ON/OFF words of the base load line are expected in order as
            // printModalStatic, useFwkBaseLoadMethod and debugBaseload: ON, OFF, ON.
            Assert.True(options.printModalStatic);
            Assert.False(options.useFwkBaseLoadMethod);
            Assert.True(options.debugBaseload);
            Assert.Equal("XYZ", options.Baseload_Dir);
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, options.Baseload_Origin);
            Assert.True(options.PrintMemberForce);
            // Expected true from the RUN EARTHQUAKE-CHECK line.
            Assert.True(options.RunModalCombination);

            // A missing file gives 1 rather than an exception.
            Assert.Equal(1, new InputOptions(file + ".missing").Process());
        }
    }
}
