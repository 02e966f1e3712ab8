using System;
using System.IO;
using System.Text;

namespace JS5Host
{
	/// <summary>
	/// The start: builds the scene, then runs the commands from the file named as the first
	/// argument or from standard input.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			Console.OutputEncoding = Encoding.UTF8;
			Scene.Build();
			using (TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In) {
				Commands.Run(input, Console.Out);
			}
		}
	}
}
