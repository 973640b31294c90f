/*
 * Command-line entry point that splits a root\prog<id>\<model> path, compares the A and B run
 * outputs for that model, and writes tab-separated report files and a summary. Main parses options
 * and the path into the static root and resultPath fields, which GenerateReport and
 * GenerateSummary read afterwards. GenerateReport loads each output XML into a ProgramResult and
 * compares the two; these comparisons fill ZoneResult's static difference counters, which
 * GenerateSummary reads, so the summary must come after the report. The outcome is given by the
 * exit code and a console line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace PricingCompare
{
    class Program
    {

        /// <summary>
        /// Default root; Main replaces it with the root taken from the path argument, or exits.
        /// </summary>
        static string root = @"\\fileserver.example\work\project\pricingtest\";
        /// <summary>
        /// Folder for all output files when -r is given; when it is null, files go to a results
        /// folder under the program folder.
        /// </summary>
        static string resultPath = null;
        static string HELP = @"NAME
	PricingCompare.exe - Compare the output of two pricing executables

SYNOPSIS
	PricingCompare.exe  [OPTION] [ROOT]\prog[PROGRAMID]\[MODEL](required)

OPTIONS

	-t
		Compare impact files as well

	-r [PATH]
		Specify a location where the results will be stored.
        If the folder does not exist it will be created
        If no folder is specified the given path will be used	

	-h 
		Print this message and exits

RETURNS
	0 < Indicates an exectution error. The details are written to the console
	0 = No problem
	1 = Could not find the output.xml file(s) for A
	2 = Could not find the output.xml file(s) for B
	3 = Could not find the output.xml file(s) for A or B";

        /// <summary>
        /// Exits through Environment.Exit with the report's code (1 to 3) when an output file is
        /// missing, or with -1 on any error; a normal run returns 0 after printing the difference
        /// count.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                if (args.Length == 0)
                {
                    Console.WriteLine(HELP);
                    return;
                }
                bool testImpact = false;
                //parse the options
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == "-t")
                    {
                        testImpact = true;
                    }
                    if (args[i] == "-r")
                    {
                        // -r takes the next argument as its value and skips it; if nothing follows
                        // -r, the index throws and the outer catch exits with -1.
                        resultPath = args[i + 1];
                        i++;
                    }
                    else if (args[i] == "-h")
                    {
                        Console.WriteLine(HELP);
                        return;
                    }

                }
                // create the location if it does not exist
                if (resultPath != null)
                {
                    // CreateDirectory does nothing when the folder already exists.
                    Directory.CreateDirectory(resultPath);
                }
                //read the last argument as the model path
                string reverse = Reverse(args[args.Length - 1]);
                // Splits the reversed path into at most three pieces, counted from the end: model,
                // program folder and root. For C:\data\prog42\m1, the pieces reversed back are m1,
                // prog42 and C:\data; a trailing backslash makes the model piece empty.
                string[] reverseSplit = reverse.Split(new char[] { '\\' }, 3);
                if (reverseSplit.Length < 3)
                {
                    Console.Error.WriteLine("A root must be given. Use -h for help");
                    Environment.Exit(-1);
                }
                reverse = Reverse(reverseSplit[2]);
                if (reverse.Length != 0 && Directory.Exists(reverse))
                {
                    root = reverse;
                }
                else
                {
                    Console.Error.WriteLine("Error invalid root: " + reverse);
                    Environment.Exit(-1);
                }

                // Drops the first four characters of the program folder name, so prog42 gives 42;
                // a name shorter than four characters makes Remove throw, which ends in exit code
                // -1.
                string programID = Reverse(reverseSplit[1]).Remove(0, 4);

                string model = Reverse(reverseSplit[0]);


                //generate a report
                int reportCode = GenerateReport(programID, model, testImpact);
                int summaryCode = 0;
                // A missing file (code 1, 2 or 3) or an error (-1) ends the process with that
                // code, and no summary is written.
                if (reportCode == 0)
                {
                    summaryCode = GenerateSummary(programID, model);
                }
                else
                {
                    Environment.Exit(reportCode);
                }

                // A positive total is printed as the count, zero is printed as No, and a failed
                // summary (-1) exits with -1 before the message.
                if (summaryCode > 0)
                {
                    Console.Write(summaryCode);
                }
                else if (summaryCode == 0)
                {
                    Console.Write("No");
                }
                else
                {
                    Environment.Exit(-1);
                }
                Console.WriteLine(string.Format(" difference(s) found for Program {0} Model {1}", programID, model));

            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Critical Error");
                Console.Error.WriteLine(e.ToString());
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Returns 0 on success, 1 if run A's file is missing, 2 if run B's is missing, 3 if both
        /// are (1 from error++ plus 2), or -1 on an exception. The pricing pair always runs first;
        /// with -t the impact pair follows, and a missing impact file stops the loop after the
        /// pricing files have already been written.
        /// </summary>
        public static int GenerateReport(string programID, string model, bool testImpact)
        {
            int error = 0;
            try
            {
                
                string directoryPath = Path.Combine(root, "prog" + programID + "\\");
                // The results folder under the program folder is created even when -r sends the
                // output elsewhere.
                Directory.CreateDirectory(directoryPath + "results");

                List<String> testTypes = new List<String> { "pricing" };
                if (testImpact)
                {
                    testTypes.Add("impact");
                }
                foreach (String testType in testTypes)
                {
                    // get the paths
                    string outputAPath = Path.Combine(directoryPath, model + "_run_A", testType + "-output.xml");
                    string outputBPath = Path.Combine(directoryPath, model + "_run_B", testType + "-output.xml");
                    //read the xml files
                    if (!File.Exists(outputAPath))
                    {
                        Console.WriteLine("Error could not find " + outputAPath);
                        error++;
                    }
                    if (!File.Exists(outputBPath))
                    {
                        Console.WriteLine("Error could not find " + outputBPath);
                        error += 2;
                    }
                    //some error occured
                    if (error != 0)
                    {
                        break;
                    }
                    //read the results
                    ProgramResult A = new ProgramResult(outputAPath);
                    // Both files are fully parsed before the comparison; a malformed file throws
                    // into the catch and gives -1.
                    ProgramResult B = new ProgramResult(outputBPath);
                    //compare the results
                    ProgramResult diff = A.Compare(B);


                    //write the results
                    string outputFileName = "";
                    // The base name is results\pricing_result_m1 under the program folder, or
                    // pricing_result_prog42_m1 under resultPath; the _A, _B and _Diff suffixes are
                    // added below.
                    if (resultPath == null)
                    {
                        outputFileName = Path.Combine(directoryPath, "results", string.Format("{0}_result_{1}", testType, model));
                    }
                    else
                    {
                        outputFileName = Path.Combine(resultPath, string.Format("{0}_result_prog{1}_{2}", testType, programID, model));
                    }
                    SaveToFile(outputFileName + "_A.txt", A.ToArray());
                    SaveToFile(outputFileName + "_B.txt", B.ToArray());
                    // Only the diff is transposed, so it has one line per zone with the field
                    // names on the first line, while the A and B files keep one line per field.
                    SaveToFile(outputFileName + "_Diff.txt", diff.ToArray(), true);
                    

                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error creating result files");
                Console.Error.WriteLine(e.ToString());
                error = -1;
            }
            return error;
        }

        /// <summary>
        /// Creates a summary file from diffrences placed in the field diffrences dictionary
        /// </summary>
        /// <returns>Count of the total number of diffs</returns>
        public static int GenerateSummary(string programID, string model)
        {
            // Ends as the sum of every field's difference count, which Main prints, or -1 on
            // failure.
            int error = 0;
            try
            {
                // Each inner list becomes one tab-separated line: the programId, model and
                // Different? rows first, then one row per field that any comparison encountered.
                List<List<String>> output = new List<List<String>>();
                string[] headers = new string[] { "programId", "model", "Different?" };
                for (int i = 0; i < headers.Length; i++)
                {
                    output.Add(new List<String>());
                    output[i].Add(headers[i]);
                }
                output[0].Add(programID);
                output[1].Add(model);
                if (ZoneResult.AnyFieldDiffs())
                {
                    output[2].Add("Yes");
                }
                else
                {
                    output[2].Add("");
                }
                int currentSpot = 3;
                // fieldDiff holds every field seen, including those with a count of zero, and
                // covers all comparisons made in this process, pricing and impact together under
                // -t.
                foreach (KeyValuePair<string, int> pair in ZoneResult.GetFieldDiff())
                {
                    output.Add(new List<String>());
                    output[currentSpot].Add(pair.Key);
                    // Before its count, the riskgroup row also lists the risk groups of zones with
                    // any difference, joined by commas; the last comma is removed by shortening
                    // the builder.
                    if (pair.Key == "riskgroup")
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (string rg in ZoneResult.GetDiffRiskGroup())
                        {
                            sb.Append(rg);
                            sb.Append(",");
                        }
                        if (sb.Length > 0)
                        {
                            sb.Length -= 1;
                            output[currentSpot].Add(sb.ToString());
                        }
                    }
                    // A zero count is written as an empty cell and adds nothing to the total.
                    if (pair.Value > 0)
                    {
                        output[currentSpot].Add(pair.Value.ToString());
                        error += pair.Value;
                    }
                    else
                    {
                        output[currentSpot].Add("");
                    }
                    currentSpot++;
                }
                string path = "prog" + programID;
                string file = @"summary_"+ path + "_" + model + ".txt";
                if (resultPath == null)
                {
                    // The summary is written next to the report files, as
                    // root\prog42\results\summary_prog42_m1.txt, or directly under resultPath.
                    file = Path.Combine(root, path, "results", file);
                }
                else
                {
                    file = Path.Combine(resultPath, file);
                }

                SaveToFile(file, output);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error creating summary file");
                Console.Error.WriteLine(e.ToString());
                error = -1;
            }
            return error;
        }

        /// <summary>
        /// Without transpose, each inner list is written as one line. With transpose, line i holds
        /// item i of every inner list, so each list needs at least as many items as the first;
        /// ToArray's rows all have the same length, one cell per zone plus the header.
        /// </summary>
        private static void SaveToFile(string path, List<List<string>> table, bool transpose = false)
        {
            StreamWriter writer = new StreamWriter(path);
            if (!transpose)
            {
                foreach (List<String> line in table)
                {
                    StringBuilder sb = new StringBuilder();
                    int count = 0;
                    foreach (String word in line)
                    {
                        sb.Append(word);
                        if (count != line.Count - 1)
                        {
                            sb.Append("\t");
                        }
                        count++;
                    }
                    writer.WriteLine(sb.ToString());
                }
            }
            else // transpose
            {
                //create for each column
                for (int i = 0; i < table[0].Count; i++)
                {
                    StringBuilder sb = new StringBuilder();
                    //each row ( newline is the old column index)
                    for (int j = 0; j < table.Count; j++)
                    {
                        sb.Append(table[j][i]);
                        if(j != table.Count - 1)
                        {
                            sb.Append("\t");
                        }
                    }
                    writer.WriteLine(sb.ToString());
                }
            }
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Main uses this to split the path argument starting from its end.
        /// </summary>
        private static string Reverse(string s)
        {
            char[] reverseChars = s.ToCharArray();
            Array.Reverse(reverseChars);
            return new string(reverseChars);
        }
    }
}
