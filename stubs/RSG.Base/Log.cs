// Stand-in for RSG.Base's Log, which no registry serves.
using System;

namespace RSG.Base.Logging
{
	public static class Log
	{
		public static void Log__Warning(string format, params object[] args)
		{
			Console.Error.WriteLine("Warning: " + format, args);
		}
	}

} // RSG.Base.Logging namespace
