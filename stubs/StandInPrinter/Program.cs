// Stand-in printer (not product code): the console start. Usage: StandInPrinter [description.json]
using System;
using System.Threading;

namespace StandInPrinter
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var device = DeviceDescription.Load(args.Length > 0 ? args[0] : "sample-device.json");
			using (var printer = Printer.Start(device))
			{
				var stop = new ManualResetEventSlim();
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
				Console.WriteLine($"Stand-in printer {device.ModelName} on {device.Address}. Ctrl+C stops it.");
				stop.Wait();
			}
		}
	}
}
