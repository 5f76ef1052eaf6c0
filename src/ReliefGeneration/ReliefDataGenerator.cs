/*
 * Turns a section zip into a height grid. Grid points are spaced m_stepValue apart, starting from
 * the triangles' minimum corner. Each triangle is probed only at grid points inside its XY
 * bounding box, and the highest z found is kept for each point. GenerateData writes one "x,y,z"
 * line per hit point to a .csv named after the section in outDir, and returns false without
 * writing anything when there are no triangles.
 */
using System;
using System.IO;
using System.Numerics;
using RSG.Base.Logging;

namespace ReliefGeneration
{
	public class ReliefDataGenerator
	{
		private static readonly float TOLERANCE = 1e-4f;

		private string m_section;
		private string m_outDir;
		private float m_stepValue;

		public ReliefDataGenerator(string section, string outDir, float stepValue)
		{
			m_section = section;
			m_outDir = outDir;
			m_stepValue = stepValue;
		}

		public bool GenerateData(bool writeTriData)
		{
			CollisionData data = new CollisionData(m_section);
			if (0 == data.Triangles.Count)
			{
				Log.Log__Warning("No collision triangles in {0}. Could not generate relief data.", m_section);
				return false;
			}

			// With an extent of 2 and step 1, GridIndex gives 2, so 3 points per axis cover both
			// ends.
			float?[,] heights = new float?[GridIndex(data.Max.X - data.Min.X) + 1, GridIndex(data.Max.Y - data.Min.Y) + 1];
			foreach (Vector3[] tri in data.Triangles)
			{
				Vector3 min = Vector3.Min(Vector3.Min(tri[0], tri[1]), tri[2]) - data.Min;
				Vector3 max = Vector3.Max(Vector3.Max(tri[0], tri[1]), tri[2]) - data.Min;
				for (int i = GridIndex(min.X); i <= GridIndex(max.X); ++i)
				{
					for (int j = GridIndex(min.Y); j <= GridIndex(max.Y); ++j)
					{
						// A lifted comparison with a null cell is false, so the first hit is
						// always stored and later hits only when higher.
						if (Probe(tri, data.Min.X + i * m_stepValue, data.Min.Y + j * m_stepValue, out float z) && !(heights[i, j] >= z))
						{
							heights[i, j] = z;
						}
					}
				}
			}

			using (StreamWriter writer = new StreamWriter(Path.Combine(m_outDir, Path.GetFileNameWithoutExtension(m_section) + ".csv")))
			{
				for (int j = 0; j < heights.GetLength(1); ++j)
				{
					for (int i = 0; i < heights.GetLength(0); ++i)
					{
						if (heights[i, j].HasValue)
						{
							writer.WriteLine(FormattableString.Invariant($"{data.Min.X + i * m_stepValue},{data.Min.Y + j * m_stepValue},{heights[i, j]}"));
						}
					}
				}
			}
			return true;
		}

		private int GridIndex(float offset)
		{
			// TOLERANCE lets an offset just under a whole step, such as 0.99999 with step 1, floor
			// to 1 rather than 0.
			return (int)MathF.Floor(offset / m_stepValue + TOLERANCE);
		}

		private static bool Probe(Vector3[] tri, float x, float y, out float z)
		{
			Vector3 a = tri[0], ab = tri[1] - a, ac = tri[2] - a;
			float px = x - a.X, py = y - a.Y;
			float area = ab.X * ac.Y - ab.Y * ac.X;
			float wb = (px * ac.Y - py * ac.X) / area;
			float wc = (py * ab.X - px * ab.Y) / area;
			z = a.Z + wb * ab.Z + wc * ac.Z;
			// wb and wc are barycentric weights along ab and ac in the XY plane: the point is
			// inside when both are at least zero and they sum to at most 1, within tolerance. A
			// triangle with zero XY area never counts as a hit.
			return 0 != area && wb >= -TOLERANCE && wc >= -TOLERANCE && wb + wc <= 1 + TOLERANCE;
		}
	}

} // ReliefGeneration namespace
