/*
 * Runs the PricingCompare executable end to end. Each test gets a fresh temp root holding a prog7
 * folder, writes A and B output XML under M1_run_A and M1_run_B with Write, Contract and Zone, and
 * then starts the exe through Run. It then checks the exit code, the console text and the
 * tab-separated result files. Dispose removes the whole root, and xUnit builds a new instance for
 * every test, so no test sees another's files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace PricingCompare.Tests
{
    /// <summary>
    /// Runs the built PricingCompare.exe under Mono as its users do, one process per run, on
    /// output files written into a folder of this test's own.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so every instance gets its own
        /// folder name.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "pricingcompare-" + Guid.NewGuid().ToString("N"));
        readonly string prog;

        public JobTests()
        {
            // The tests expect the program to report "Program 7 Model M1" from this prog7 folder
            // and the M1 model name.
            prog = Path.Combine(root, "prog7");
            Directory.CreateDirectory(prog);
        }

        public void Dispose()
        {
            // The delete is recursive, so it clears the written inputs and any results folder or
            // -r output inside root.
            Directory.Delete(root, true);
        }

        // The model path as users pass it: ROOT\progN\MODEL with backslashes.
        string ModelArg => (root + "/prog7/M1").Replace('/', '\\');

        /// <summary>
        /// Without -r the program writes into a results folder beside the run folders, named after
        /// the model only.
        /// </summary>
        string Results(string name) => File.ReadAllText(Path.Combine(prog, "results", name));

        /// <summary>
        /// Each field must be "name=value"; for example "premium=1.5" becomes
        /// &lt;premium&gt;1.5&lt;/premium&gt; and "empty=" becomes an empty element. Every zone
        /// carries modelFileId 1.
        /// </summary>
        static string Zone(string tag, string riskgroup, params string[] fields) =>
            "<" + tag + "><riskgroup>" + riskgroup + "</riskgroup><modelFileId>1</modelFileId>"
            + string.Concat(fields.Select(f => f.Split('=')).Select(f => "<" + f[0] + ">" + f[1] + "</" + f[0] + ">"))
            + "</" + tag + ">";

        /// <summary>
        /// idTag lets a test choose the id element name, such as "id" or "contract_id".
        /// </summary>
        static string Contract(string idTag, string id, params string[] zones) =>
            "<contractresult><" + idTag + ">" + id + "</" + idTag + "><name>n</name>" + string.Concat(zones) + "</contractresult>";

        void Write(string side, string testType, params string[] contracts)
        {
            // Both sides sit under prog7 as M1_run_A and M1_run_B, next to the model path that is
            // passed.
            string dir = Path.Combine(prog, "M1_run_" + side);
            Directory.CreateDirectory(dir);
            // Writing again to the same side and type replaces the earlier file.
            File.WriteAllText(Path.Combine(dir, testType + "-output.xml"),
                "<?xml version=\"1.0\"?>\n<result>\n  <version>1</version>\n  <date>today</date>\n"
                + string.Join("\n", contracts) + "\n</result>\n");
        }

        // A: C1 with RG1 and RG2, C2; B: C1 with a different RG1 premium, and C3.
        void WriteDifferingPricing()
        {
            // Against A, side B changes C1/RG1, drops C2 and adds C3, which the Diff and summary
            // tests count.
            Write("A", "pricing",
                Contract("contract_id", "C1", Zone("zonepricingresult", "RG1", "premium=1.5"), Zone("zonepricingresult", "RG2", "premium=8")),
                Contract("contract_id", "C2", Zone("zonepricingresult", "RG3", "premium=2")));
            Write("B", "pricing",
                Contract("contract_id", "C1", Zone("zonepricingresult", "RG1", "premium=1.7"), Zone("zonepricingresult", "RG2", "premium=8")),
                Contract("contract_id", "C3", Zone("zonepricingresult", "RG4", "premium=3")));
        }

        static int Run(out string output, params string[] args)
        {
            // The exe is looked up beside the test assembly, with the CodeBase URI turned into a
            // local path.
            string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(JobTests).Assembly.CodeBase).LocalPath), "PricingCompare.exe");
            // Single quotes keep the backslashes of the model path in Mono's argument parsing.
            ProcessStartInfo info = new ProcessStartInfo("mono", "'" + exe + "' " + string.Join(" ", args.Select(a => "'" + a + "'")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // MONO_IOMAP=all has Mono map backslash and case-differing paths onto the real files.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                // Stderr is read in the background while stdout is drained, so neither pipe can
                // fill and block the child. Output is stdout followed by stderr.
                var error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd() + error.Result;
                // The wait comes after both streams have ended, so ExitCode is set when it is
                // read.
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void HelpIsPrintedWithoutArgumentsAndForH()
        {
            // An empty argument list and "-h" must each print the same help and exit with 0.
            foreach (string[] args in new[] { new string[0], new[] { "-h" } })
            {
                Assert.Equal(0, Run(out string output, args));
                Assert.Contains("PricingCompare.exe - Compare the output of two pricing executables", output);
                Assert.Contains("3 = Could not find the output.xml file(s) for A or B", output);
            }
        }

        [Fact]
        public void PricingOutputsAreComparedIntoTables()
        {
            WriteDifferingPricing();
            Assert.Equal(0, Run(out _, ModelArg));

            // Side tables are transposed: each zone is a column and each field is a row, in the
            // order the fields appear.
            Assert.Equal("contract_id\tC1\tC1\tC2\nriskgroup\tRG1\tRG2\tRG3\nmodelFileId\t1\t1\t1\npremium\t1.5\t8\t2\n",
                Results("pricing_result_M1_A.txt"));
            Assert.Contains("premium\t1.7\t8\t3\n", Results("pricing_result_M1_B.txt"));
            // Equal cells stay empty, differing ones read "A/B", and rows present on only one side
            // get "x/" or "/x". Key columns keep their value when both sides match.
            Assert.Equal("contract_id\triskgroup\tmodelFileId\tpremium\n" + "C1\tRG1\t\t1.5/1.7\n" + "C1\tRG2\t\t\n"
                + "C2/\tRG3/\t1/\t2/\n" + "/C3\t/RG4\t/1\t/3\n",
                Results("pricing_result_M1_Diff.txt"));
        }

        [Fact]
        public void SummaryAndCountAreWritten()
        {
            WriteDifferingPricing();
            Assert.Equal(0, Run(out string output, ModelArg));

            // 7 is the sum of the summary counts: riskgroup 2 (the C2 and C3 rows), modelFileId 2,
            // premium 3 (RG1, C2, C3).
            Assert.Equal("7 difference(s) found for Program 7 Model M1\n", output);
            Assert.Equal("programId\t7\nmodel\tM1\nDifferent?\tYes\nriskgroup\tRG1,RG3,RG4\t2\nmodelFileId\t2\npremium\t3\n",
                Results("summary_prog7_M1.txt"));
        }

        [Fact]
        public void IdenticalOutputsGiveNoDifference()
        {
            foreach (string side in new[] { "A", "B" })
            {
                Write(side, "pricing", Contract("id", "C1", Zone("zonepricingresult", "RG1", "premium=1.5")));
            }
            Assert.Equal(0, Run(out string output, ModelArg));

            // When nothing differs, the summary rows are blank, including Different?.
            Assert.Equal("No difference(s) found for Program 7 Model M1\n", output);
            Assert.Equal("programId\t7\nmodel\tM1\nDifferent?\t\nriskgroup\t\nmodelFileId\t\npremium\t\n",
                Results("summary_prog7_M1.txt"));
            // Only the key columns and rows remain in the Diff file.
            Assert.Equal("contract_id\triskgroup\nC1\tRG1\n", Results("pricing_result_M1_Diff.txt"));
        }

        [Fact]
        public void ImpactOutputsAreComparedWithT()
        {
            foreach (string side in new[] { "A", "B" })
            {
                Write(side, "pricing", Contract("contract_id", "C1", Zone("zonepricingresult", "RG1", "premium=1.5")));
                Write(side, "impact", Contract("contract_id", "C1", Zone("zoneimpactresult", "RG1", "exposure=" + (side == "A" ? "4.5" : "9.5"))));
            }
            // "-t" adds the impact comparison alongside pricing. The pricing sides are equal, so
            // the only difference is exposure.
            Assert.Equal(0, Run(out string output, "-t", ModelArg));

            Assert.Equal("1 difference(s) found for Program 7 Model M1\n", output);
            Assert.Equal("contract_id\triskgroup\texposure\nC1\tRG1\t4.5/9.5\n", Results("impact_result_M1_Diff.txt"));
            Assert.Contains("exposure\t9.5\n", Results("impact_result_M1_B.txt"));
            Assert.Contains("Different?\tYes\nriskgroup\tRG1\t\nmodelFileId\t\npremium\t\nexposure\t1\n", Results("summary_prog7_M1.txt"));
        }

        [Fact]
        public void ResultsGoToTheFolderGivenWithR()
        {
            WriteDifferingPricing();
            string resultPath = Path.Combine(root, "out", "new");
            Assert.Equal(0, Run(out string output, "-r", resultPath, ModelArg));

            Assert.Equal("7 difference(s) found for Program 7 Model M1\n", output);
            // With -r, the files go straight into the given folder, it is created as needed, and
            // the names gain the prog7 part. Ordinal ordering keeps the comparison stable.
            Assert.Equal(new[] { "pricing_result_prog7_M1_A.txt", "pricing_result_prog7_M1_B.txt", "pricing_result_prog7_M1_Diff.txt", "summary_prog7_M1.txt" },
                Directory.GetFiles(resultPath).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            Assert.Contains("C1\tRG1\t\t1.5/1.7\n", File.ReadAllText(Path.Combine(resultPath, "pricing_result_prog7_M1_Diff.txt")));
        }

        [Fact]
        public void MissingFilesAndBadRootsGiveTheirExitCodes()
        {
            // With neither side written the program exits with 3.
            Assert.Equal(3, Run(out string output, ModelArg));
            Assert.Contains("Error could not find", output);

            Write("A", "pricing", Contract("id", "C1", Zone("zonepricingresult", "RG1")));
            // Only A exists, which gives exit code 2.
            Assert.Equal(2, Run(out _, ModelArg));

            Write("B", "pricing", Contract("id", "C1", Zone("zonepricingresult", "RG1")));
            File.Delete(Path.Combine(prog, "M1_run_A", "pricing-output.xml"));
            // Only B exists once A is deleted, which gives exit code 1.
            Assert.Equal(1, Run(out _, ModelArg));

            // Environment.Exit(-1) ends the process with 255 under Mono.
            Assert.Equal(255, Run(out output, (root + "/missing/prog7/M1").Replace('/', '\\')));
            Assert.Contains("Error invalid root", output);
            // A model path with no root gives the same 255 exit code.
            Assert.Equal(255, Run(out output, "prog7\\M1"));
            Assert.Contains("A root must be given", output);
        }

        [Fact]
        public void ZoneFieldsFollowTheToleranceRules()
        {
            // By the expected Diff below, the pairs relative, small, integer, cents and empty/0
            // count as equal, while zero, number and text differ.
            Write("A", "pricing", Contract("contract_id", "C1", Zone("zonepricingresult", "RG1",
                "relative=1000.05", "small=0.07", "zero=5000", "integer=101", "cents=5.25", "number=1.5", "text=abc", "empty=")));
            Write("B", "pricing", Contract("contract_id", "C1", Zone("zonepricingresult", "RG1",
                "relative=1000.12", "small=0.05", "zero=0", "integer=102", "cents=5.26", "number=1.7", "text=xyz", "empty=0")));
            Assert.Equal(0, Run(out _, ModelArg));

            // Fields that match under a rule leave only empty cells, so their rows are dropped.
            Assert.Equal("contract_id\triskgroup\tzero\tnumber\ttext\nC1\tRG1\t5000/0\t1.5/1.7\tabc/xyz\n",
                Results("pricing_result_M1_Diff.txt"));
        }
    }
}
