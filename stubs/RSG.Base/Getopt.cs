// Stand-in for RSG.Base's Getopt, which no registry serves.
using System;
using System.Collections.Generic;
using Mono.Options;

namespace RSG.Base.OS
{
	public class Getopt
	{
		public Getopt(string[] args, LongOption[] opts)
		{
			OptionSet optionSet = new OptionSet();
			foreach (LongOption opt in opts)
			{
				string name = opt.Name;
				bool required = (LongOption.ArgType.Required == opt.Type);
				optionSet.Add(name + "|" + opt.ShortName + (required ? "=" : ""), value => Options[name] = required ? value : String.Empty);
			}
			optionSet.Parse(args);
		}

		public Dictionary<string, string> Options { get; } = new Dictionary<string, string>();

		public bool HasOption(string name)
		{
			return Options.ContainsKey(name);
		}
	}

} // RSG.Base.OS namespace
