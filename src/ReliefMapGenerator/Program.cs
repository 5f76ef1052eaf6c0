/*
 * Command-line tool that runs one action chosen from its long options: print help, print bounds
 * metrics for a level, empty an output folder, collate earlier output into a report, render relief
 * data into an image or, by default, generate relief data from a section file. Main reads every
 * option value up front through GetOptionValue, then tests the mode flags in a fixed order of
 * precedence. Bad or missing arguments log a warning and end the process with exit code 1. A
 * failed generation ends it with code 2, and a completed action falls through to code 0.
 */
using System;
using System.IO;
using ReliefGeneration;
using ReliefImageMapper;
using RSG.Base.Logging;
using RSG.Base.OS;

namespace ReliefMapGenerator
{
	class Program
	{
		#region Constants

		/// <summary>
		/// Exit codes handed to Environment.Exit: 0 on success, 1 for bad or missing arguments, 2
		/// when relief data generation fails.
		/// </summary>
		private static readonly int EXIT_SUCCESS = 0;
		private static readonly int EXIT_WARNING = 1;
		private static readonly int EXIT_ERROR = 2;

		/// <summary>
		/// Image width used when --width is absent or is not a valid integer.
		/// </summary>
		private static readonly int DEFAULT_IMAGE_WIDTH = 5940;

		/// <summary>
		/// Option names passed to Getopt and HasOption; each must match a long name in the opts
		/// table.
		/// </summary>
		private static readonly string OPTION_HELP = "help";
		private static readonly string OPTION_CLEAN = "clean";
		private static readonly string OPTION_IMAGE = "makeimage";
		private static readonly string OPTION_GEN_REPORT = "makereport";
		private static readonly string OPTION_OUTDIR = "outdir";
		private static readonly string OPTION_SECTION_DATA = "section";
		private static readonly string OPTION_STEP_VALUE = "step";
		private static readonly string OPTION_METRICS = "metrics";
		private static readonly string OPTION_WIDTH = "width";

		#endregion

		/// <summary>
		/// Application entry point.
		/// </summary>
		static void Main(string[] args)
		{
			// Every option except help and clean takes a required argument, including metrics,
			// whose argument ShowMetrics receives as the level name.
			LongOption[] opts = new LongOption[]
			{
				new LongOption(OPTION_HELP, LongOption.ArgType.None, 'h', "Show help"),
				new LongOption(OPTION_CLEAN, LongOption.ArgType.None, 'c', "Clean the output folder"),
				new LongOption(OPTION_IMAGE, LongOption.ArgType.Required, 'i', "Image file to write the relief map data"),
				new LongOption(OPTION_OUTDIR, LongOption.ArgType.Required, 'd', "Output folder where the .CSV files are written"),
				new LongOption(OPTION_GEN_REPORT, LongOption.ArgType.Required, 'g', "Generate report data file (.csv)"),
				new LongOption(OPTION_SECTION_DATA, LongOption.ArgType.Required, 's', "Section zip file"),
				new LongOption(OPTION_STEP_VALUE, LongOption.ArgType.Required, 'v', "Step value in metres"),
				new LongOption(OPTION_METRICS, LongOption.ArgType.Required, 'm', "Display metrics"),
				new LongOption(OPTION_WIDTH, LongOption.ArgType.Required, 'w', "Width of the image")
			};

			Getopt options = new Getopt(args, opts);
			
			string outDir = GetOptionValue(options, OPTION_OUTDIR);
			string image = GetOptionValue(options, OPTION_IMAGE);
			string genReport = GetOptionValue(options, OPTION_GEN_REPORT);
			string sectionData = GetOptionValue(options, OPTION_SECTION_DATA);
			string width = GetOptionValue(options, OPTION_WIDTH);
			string metricsOpt = GetOptionValue(options, OPTION_METRICS);
			// Step defaults to 0.1 metres, and a --step value that TryParse rejects is silently
			// ignored, so --step abc runs with 0.1.
			float stepValue = 0.1f;
			float tempStepValue = 0;
			int imageWidth = DEFAULT_IMAGE_WIDTH;

			string stepOpt = GetOptionValue(options, OPTION_STEP_VALUE);
			if (!String.IsNullOrEmpty(stepOpt))
			{
				if (float.TryParse(stepOpt, out tempStepValue))
				{
					stepValue = tempStepValue;
				}
			}

			if (!String.IsNullOrEmpty(width))
			{
				int tempImageWidth = 0;
				// A non-integer width likewise leaves the default of 5940 in place.
				if (int.TryParse(width, out tempImageWidth))
				{
					imageWidth = tempImageWidth;
				}
			}
			
			// No options at all, or --help, shows help. Otherwise metrics wins over clean, clean
			// over makereport, and makereport over makeimage, and section mode runs only when none
			// of these is present. So --clean --makeimage x cleans and renders nothing.
			if ((0 == options.Options.Count) || (options.HasOption(OPTION_HELP)))
			{
				ShowHelp();
			}
			else if (options.HasOption(OPTION_METRICS))
			{
				ShowMetrics(metricsOpt);
			}
			else if (options.HasOption(OPTION_CLEAN))
			{
				Clean(outDir);
			}
			else if (options.HasOption(OPTION_GEN_REPORT))
			{
				// Environment.Exit ends the process, so the file check and MakeReport run only
				// when both the report file and the output folder were given.
				if (String.IsNullOrEmpty(genReport) || String.IsNullOrEmpty(outDir))
				{
					Log.Log__Warning("Invalid parameter passed to relief generator. Collated file or source directory not supplied.");
					Environment.Exit(EXIT_WARNING);
				}

				if (!File.Exists(genReport))
				{
					Log.Log__Warning("File not found {0}. Could not process collision data.", genReport);
					Environment.Exit(EXIT_WARNING);
				}

				MakeReport(genReport, outDir);
			}
			else if (options.HasOption(OPTION_IMAGE))
			{
				if (String.IsNullOrEmpty(image) || String.IsNullOrEmpty(outDir))
				{
					Log.Log__Warning("Invalid parameter passed to relief generator. Image file or source directory not supplied.");
					Environment.Exit(EXIT_WARNING);
				}
				
				// The step value doubles as the dot size when rendering.
				MakeImage(image, imageWidth, outDir, stepValue);
			}
			else if (String.IsNullOrEmpty(sectionData) || String.IsNullOrEmpty(outDir))
			{
				Log.Log__Warning("Invalid parameter passed to relief generator. Section file or source directory not supplied.");
				Environment.Exit(EXIT_WARNING);
			}
			else
			{
				// Writing triangle data is always switched off from the command line.
				CreateReliefData(sectionData, outDir, stepValue, false);
			}

			Environment.Exit(EXIT_SUCCESS);
		}

		private static void ShowMetrics(string gameLevel)
		{
			BoundsReporter reporter = new BoundsReporter(gameLevel);
			// The handler is attached only while Parse runs, so every event raised during parsing
			// is printed. Removing it with a new delegate instance works because delegates compare
			// equal by target and method.
			reporter.ZipFile += new BoundsEventHandler(Reporter_ZipFile);
			reporter.Parse();
			reporter.ZipFile -= new BoundsEventHandler(Reporter_ZipFile);
		}

		private static void Reporter_ZipFile(object sender, BoundsEventArgs e)
		{
			// Console.WriteLine(object) prints the string returned by the event args' ToString.
			Console.WriteLine(e);
		}

		private static void MakeReport(String reportFile, String outDir)
		{
			// Main has already checked that reportFile exists; Collate does all the work.
			DataCollator data = new DataCollator(reportFile, outDir);			
			data.Collate();
		}

		private static void ShowHelp()
		{
			Console.WriteLine("Collision Relief Map Generator");
			Console.WriteLine();
			Console.WriteLine("--help       Show this message");
			Console.WriteLine("--clean      Clean the output folder. Removes all files from the output folder");
			Console.WriteLine("--makeimage  Specify the image to render the relief data");
			Console.WriteLine("--width      Set the width of the image. The height will be automatically calculated");
			Console.WriteLine("--makereport Generate a report file collated from the data created earlier");
			Console.WriteLine("--outdir     Specify the output folder");
			Console.WriteLine("--metrics    Display the collision data metrics for every zone in the level");
			Console.WriteLine("--section    The section file to extract collision data from");
			Console.WriteLine("--step       The step value in metres for the collision probe");
		}

		private static void CreateReliefData(string section, string outDir, float stepValue, bool writeTriData)
		{
			// The output folder is created before the section file is checked, so a missing
			// section still leaves the folder behind.
			if (!Directory.Exists(outDir)) 
			{
				Directory.CreateDirectory(outDir);
			}

			if (!File.Exists(section))
			{
				Log.Log__Warning("File not found {0}. Could not process collision data.", section);
				Environment.Exit(EXIT_SUCCESS);
			}

			ReliefDataGenerator data = new ReliefDataGenerator(section, outDir, stepValue);
			// A false result ends the process with code 2, which keeps generation failures apart
			// from argument warnings.
			if (false == data.GenerateData(writeTriData))
			{
				Environment.Exit(EXIT_ERROR);
			}
		}

		private static string GetOptionValue(Getopt options, string key)
		{
			// An absent option yields an empty string rather than null, which is why callers test
			// with String.IsNullOrEmpty.
			string optValue = string.Empty;
			if (options.HasOption(key) == true)
			{
				optValue = options.Options[key].ToString();
			}
			
			return optValue;
		}

		private static void MakeImage(String filename, int imageWidth, String reliefDataFolder, float dotSize)
		{
			// The factory builds the mapper from the relief data folder and the image file name.
			ReliefMapper reliefMap = ReliefMapperFactory.Create(reliefDataFolder, filename);
			reliefMap.MakeImage(imageWidth, dotSize);
		}

		private static void Clean(string outDir)
		{
			if (String.IsNullOrEmpty(outDir))
			{
				Log.Log__Warning("Invalid parameter passed to relief generator. Output folder not supplied.");
				Console.WriteLine("Invalid parameter passed to relief generator. Output folder not supplied.");
				Environment.Exit(EXIT_WARNING);
			}

			if (Directory.Exists(outDir))
			{
				// GetFiles without a search option lists only the top-level files, so subfolders
				// and their contents are kept.
				string[] files = Directory.GetFiles(outDir);
				foreach (string file in files)
				{
					try
					{
						File.Delete(file);
					}
					catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
					{
						Log.Log__Warning("Could not remove {0}. The file may be locked by another process or you may not have permissions to delete it.", file);
						Console.WriteLine("Could not remove {0}. The file may be locked by another process or you may not have permissions to delete it.", file);
					}
				}
			}
		}
	}

} // ReliefMapGenerator namespace
