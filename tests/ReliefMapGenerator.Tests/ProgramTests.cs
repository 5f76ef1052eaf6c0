/*
 * Runs the built ReliefMapGenerator.dll through dotnet in a fresh temporary directory and checks
 * its exit codes, standard output and written files. MakeZip stores its texts as entries 0.bnd,
 * 1.bnd and so on. Dispose clears the immutable flag recursively before deleting, since one test
 * sets it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SkiaSharp;
using Xunit;

namespace ReliefMapGenerator.Tests
{
	public class ProgramTests : IDisposable
	{
		private const string HIGH = "v 0 0 3\nv 1 0 3\nv 0 1 3\ntri 0 1 2\n";
		/// <summary>
		/// RAMP's z equals x over a right triangle with legs of 2, while HIGH is flat at 3 over the
		/// unit corner.
		/// </summary>
		private const string RAMP = "v 0 0 0\nv 2 0 2\nv 0 2 0\ntri 0 1 2\n";

		private string m_dir = Directory.CreateTempSubdirectory().FullName;

		public void Dispose()
		{
			Process.Start("chattr", "-R -i " + m_dir).WaitForExit();
			Directory.Delete(m_dir, true);
		}

		private string Run(int exitCode, params string[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet", args.Prepend(Path.Combine(AppContext.BaseDirectory, "ReliefMapGenerator.dll")));
			info.RedirectStandardOutput = true;
			info.WorkingDirectory = m_dir;
			using (Process process = Process.Start(info))
			{
				// Standard output is read to the end before waiting, so a full pipe cannot stall
				// the child.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				Assert.Equal(exitCode, process.ExitCode);
				return output;
			}
		}

		private string Write(string name, string text)
		{
			string path = Path.Combine(m_dir, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		private void MakeZip(string name, params string[] bounds)
		{
			using (ZipArchive zip = ZipFile.Open(Write(name, ""), ZipArchiveMode.Update))
			{
				for (int i = 0; i < bounds.Length; ++i)
				{
					using (StreamWriter writer = new StreamWriter(zip.CreateEntry(i + ".bnd").Open()))
					{
						writer.Write(bounds[i]);
					}
				}
			}
		}

		[Fact]
		public void Help_IsShownWithoutOptionsAndForShortOption()
		{
			Assert.StartsWith("Collision Relief Map Generator", Run(0));
			Assert.StartsWith("Collision Relief Map Generator", Run(0, "-h"));
		}

		[Fact]
		public void Clean_EmptiesOutdir_AndNeedsOutdir()
		{
			Write("out/a.csv", "");
			Process.Start("chattr", "+i " + Write("out/b.csv", "")).WaitForExit();
			// b.csv is immutable, so exit code 0 with one file left shows that a failed deletion
			// does not fail the command.
			Run(0, "--clean", "--outdir", "out");
			Assert.Single(Directory.GetFiles(m_dir + "/out"));
			Run(1, "--clean");
		}

		[Fact]
		public void Section_WritesHighestHitPerGridPoint_AndFailsWithoutTriangles()
		{
			MakeZip("s.zip", HIGH, RAMP);
			Run(0, "--section", "s.zip", "--outdir", "out", "--step", "1");
			// At (0,0) HIGH's 3 beats RAMP's 0, while only RAMP reaches (1,1), giving 1.
			Assert.Equal("0,0,3\n1,0,3\n2,0,2\n0,1,3\n1,1,1\n0,2,0\n", File.ReadAllText(m_dir + "/out/s.csv"));
			MakeZip("e.zip", "v 0 0 0\n");
			Run(2, "--section", "e.zip", "--outdir", "out");
		}

		[Fact]
		public void Metrics_PrintsOneLinePerZoneZip_AndNothingForMissingLevel()
		{
			MakeZip("level/b.zip", RAMP);
			MakeZip("level/a.zip", HIGH, RAMP);
			// a.zip is listed first although b.zip was made first, because the zips are sorted by
			// ordinal name.
			Assert.Equal("a.zip: 2 bounds files, 2 triangles, min <0, 0, 0>, max <2, 2, 3>\nb.zip: 1 bounds files, 1 triangles, min <0, 0, 0>, max <2, 2, 2>\n", Run(0, "--metrics", "level"));
			Assert.Empty(Run(0, "--metrics", "missing"));
		}

		[Fact]
		public void MakeReport_CollatesReliefFilesButNotItself_AndNeedsExistingReport()
		{
			Write("out/b.csv", "2,2,2\n");
			Write("out/a.csv", "1,1,1\n");
			string report = Write("out/report.csv", "old\n");
			Run(0, "--makereport", "out/report.csv", "--outdir", "out");
			Assert.Equal("1,1,1\n2,2,2\n", File.ReadAllText(report));
			Run(1, "--makereport", "none.csv", "--outdir", "out");
		}

		[Fact]
		public void MakeImage_KeepsProportionsAndIsLighterWhereHigher()
		{
			Write("out/s.csv", "0,0,3\n2,0,2\n0,2,0\n");
			Run(0, "--makeimage", "map.png", "--outdir", "out", "--width", "30", "--step", "1");
			SKBitmap image = SKBitmap.Decode(m_dir + "/map.png");
			Assert.Equal((30, 30), (image.Width, image.Height));
			// With scale 10, (5,25) lies in the square for z 3, giving 255. (25,25) is z 2, giving
			// 64+191*2/3, about 191. (5,5) is z 0, giving 64, and (25,5) has no point, so it stays
			// black.
			Assert.Equal(new byte[] { 255, 191, 64, 0 }, new[] { image.GetPixel(5, 25).Red, image.GetPixel(25, 25).Red, image.GetPixel(5, 5).Red, image.GetPixel(25, 5).Red });
		}
	}

} // ReliefMapGenerator.Tests namespace
