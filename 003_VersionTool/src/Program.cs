using System;

namespace VersionTool
{
	class Program
	{
		static void Main(string[] args)
		{
			// app.manifest declares support up to Windows 10 (which covers 11), so Windows 8.1
			// and later report their real version, not 6.2.
			Console.WriteLine(Environment.OSVersion.VersionString);
		}
	}
}
