using System;

namespace VersionTool
{
	class Program
	{
		static void Main(string[] args)
		{
			// Without a manifest declaring newer Windows support, Windows 8.1 and later report
			// 6.2.
			Console.WriteLine(Environment.OSVersion.VersionString);
		}
	}
}
