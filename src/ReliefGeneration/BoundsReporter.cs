/*
 * Reports collision metrics for a level folder: Parse lists its .zip files in ordinal name order
 * and raises ZipFile once per zip, with a BoundsEventArgs that summarises a CollisionData loaded
 * from it. A missing folder only logs a warning.
 */
using System;
using System.IO;
using RSG.Base.Logging;

namespace ReliefGeneration
{
	public delegate void BoundsEventHandler(object sender, BoundsEventArgs e);

	public class BoundsReporter
	{
		private string m_gameLevel;

		public event BoundsEventHandler ZipFile;

		public BoundsReporter(string gameLevel)
		{
			m_gameLevel = gameLevel;
		}

		public void Parse()
		{
			if (!Directory.Exists(m_gameLevel))
			{
				Log.Log__Warning("Level folder not found {0}. Could not report collision metrics.", m_gameLevel);
				return;
			}

			string[] zips = Directory.GetFiles(m_gameLevel, "*.zip");
			Array.Sort(zips, StringComparer.Ordinal);
			foreach (string zip in zips)
			{
				// The null-conditional call skips its arguments when nothing is subscribed, so no
				// zip is opened or parsed without a handler.
				ZipFile?.Invoke(this, new BoundsEventArgs(Path.GetFileName(zip), new CollisionData(zip)));
			}
		}
	}

	public class BoundsEventArgs : EventArgs
	{
		private string m_metrics;

		internal BoundsEventArgs(string zipName, CollisionData data)
		{
			m_metrics = FormattableString.Invariant($"{zipName}: {data.BoundsFiles} bounds files, {data.Triangles.Count} triangles, min {data.Min}, max {data.Max}");
		}

		public override string ToString()
		{
			return m_metrics;
		}
	}

} // ReliefGeneration namespace
