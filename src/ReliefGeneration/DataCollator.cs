/*
 * Merges relief data: Collate reads every .csv in the output folder, in ordinal name order, and
 * overwrites the report file with all their lines.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ReliefGeneration
{
	public class DataCollator
	{
		private string m_reportFile;
		private string m_outDir;

		public DataCollator(string reportFile, string outDir)
		{
			m_reportFile = reportFile;
			m_outDir = outDir;
		}

		public void Collate()
		{
			List<string> lines = new List<string>();
			foreach (string file in ReliefFiles(m_outDir))
			{
				// Comparing full paths leaves out the report itself even when it is named
				// relatively, so its old contents are not carried forward.
				if (Path.GetFullPath(file) != Path.GetFullPath(m_reportFile))
				{
					lines.AddRange(File.ReadAllLines(file));
				}
			}
			File.WriteAllLines(m_reportFile, lines);
		}

		public static string[] ReliefFiles(string folder)
		{
			string[] files = Directory.GetFiles(folder, "*.csv");
			Array.Sort(files, StringComparer.Ordinal);
			return files;
		}
	}

} // ReliefGeneration namespace
