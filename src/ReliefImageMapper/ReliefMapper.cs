/*
 * Renders relief data as a greyscale PNG. MakeImage reads every x,y,z line from the folder's .csv
 * files and scales the XY extents, plus one dot, to the requested width. It then paints each point
 * as a square on a black bitmap, lighter where higher. With no points it logs a warning and writes
 * no file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using ReliefGeneration;
using RSG.Base.Logging;
using SkiaSharp;

namespace ReliefImageMapper
{
	public static class ReliefMapperFactory
	{
		public static ReliefMapper Create(string reliefDataFolder, string filename)
		{
			return new ReliefMapper(reliefDataFolder, filename);
		}
	}

	public class ReliefMapper
	{
		private string m_reliefDataFolder;
		private string m_filename;

		public ReliefMapper(string reliefDataFolder, string filename)
		{
			m_reliefDataFolder = reliefDataFolder;
			m_filename = filename;
		}

		public void MakeImage(int imageWidth, float dotSize)
		{
			List<Vector3> points = new List<Vector3>();
			foreach (string file in DataCollator.ReliefFiles(m_reliefDataFolder))
			{
				foreach (string line in File.ReadAllLines(file))
				{
					string[] fields = line.Split(',');
					points.Add(new Vector3(CollisionData.Parse(fields[0]), CollisionData.Parse(fields[1]), CollisionData.Parse(fields[2])));
				}
			}

			if (0 == points.Count)
			{
				Log.Log__Warning("No relief data found in {0}. Could not make the image.", m_reliefDataFolder);
				return;
			}

			Vector3 min = points.Aggregate(Vector3.Min);
			Vector3 max = points.Aggregate(Vector3.Max);
			// dotSize is added because the last point's square starts at max.X. For example, x
			// from 0 to 2, dotSize 1 and width 30 give scale 10 and 10-pixel dots.
			float scale = imageWidth / (max.X - min.X + dotSize);
			int dot = (int)MathF.Ceiling(dotSize * scale);
			// float.Epsilon avoids dividing by zero when every height is equal; all points then
			// get grey 64.
			float range = MathF.Max(max.Z - min.Z, float.Epsilon);
			using (SKBitmap bitmap = new SKBitmap(imageWidth, (int)MathF.Round((max.Y - min.Y + dotSize) * scale)))
			{
				bitmap.Erase(SKColors.Black);
				foreach (Vector3 point in points)
				{
					byte grey = (byte)(64 + 191 * (point.Z - min.Z) / range);
					// The row uses max.Y minus the point's Y, so larger y is drawn nearer the top.
					bitmap.Erase(new SKColor(grey, grey, grey), SKRectI.Create((int)((point.X - min.X) * scale), (int)((max.Y - point.Y) * scale), dot, dot));
				}
				File.WriteAllBytes(m_filename, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
			}
		}
	}

} // ReliefImageMapper namespace
