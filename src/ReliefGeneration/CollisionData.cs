/*
 * Loads collision geometry from a zip: each entry whose name ends in .bnd is counted and read line
 * by line, where "v x y z" adds a vertex and "tri a b c" builds a triangle from vertex indices.
 * Min and Max track the componentwise extents of triangle corners only, so vertices no triangle
 * uses are ignored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Numerics;

namespace ReliefGeneration
{
	class CollisionData
	{
		public int BoundsFiles;
		public List<Vector3[]> Triangles = new List<Vector3[]>();
		/// <summary>
		/// Min and Max start at opposite extremes so the first corner sets both; with no triangles
		/// they keep these values.
		/// </summary>
		public Vector3 Min = new Vector3(float.MaxValue);
		public Vector3 Max = new Vector3(float.MinValue);

		public CollisionData(string section)
		{
			using (ZipArchive zip = ZipFile.OpenRead(section))
			{
				foreach (ZipArchiveEntry entry in zip.Entries)
				{
					if (entry.FullName.EndsWith(".bnd"))
					{
						BoundsFiles++;
						ReadBounds(entry);
					}
				}
			}
		}

		private void ReadBounds(ZipArchiveEntry entry)
		{
			// Each .bnd entry has its own vertex list, so triangle indices refer only to vertices
			// read earlier in the same entry.
			List<Vector3> vertices = new List<Vector3>();
			using (StreamReader reader = new StreamReader(entry.Open()))
			{
				string line;
				while (null != (line = reader.ReadLine()))
				{
					string[] fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					if (4 == fields.Length && "v" == fields[0])
					{
						vertices.Add(new Vector3(Parse(fields[1]), Parse(fields[2]), Parse(fields[3])));
					}
					else if (4 == fields.Length && "tri" == fields[0])
					{
						Vector3[] corners = new Vector3[3];
						for (int i = 0; i < 3; ++i)
						{
							corners[i] = vertices[int.Parse(fields[i + 1])];
							Min = Vector3.Min(Min, corners[i]);
							Max = Vector3.Max(Max, corners[i]);
						}
						Triangles.Add(corners);
					}
				}
			}
		}

		public static float Parse(string value)
		{
			return float.Parse(value, CultureInfo.InvariantCulture);
		}
	}

} // ReliefGeneration namespace
