using System;

namespace Plugins
{
	// Writes to the device's own log (the native console), beside Unity's log; LogCollector listens to it.
	public static class IOSLogger
	{
		public static event Action<string> Logged;

		public static void Log(string message)
		{
			Console.WriteLine(message);

			if (Logged != null)
				Logged(message);
		}
	}
}
