// Stand-in for RSG.Base's LongOption, which no registry serves.
namespace RSG.Base.OS
{
	public class LongOption
	{
		public enum ArgType
		{
			None,
			Required
		}

		public LongOption(string name, ArgType type, char shortName, string description)
		{
			Name = name;
			Type = type;
			ShortName = shortName;
		}

		public string Name { get; }
		public ArgType Type { get; }
		public char ShortName { get; }
	}

} // RSG.Base.OS namespace
