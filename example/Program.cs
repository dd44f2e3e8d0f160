using System;
using System.IO;
using ImageGear.Core;
using ImageGear.Formats;
using ImageGear.Processing;

namespace Example
{
	/// <summary>
	/// Loads an image, applies an optional operation and saves it in the format of the output's extension:
	/// Example.exe input output [rotate90|rotate180|rotate270|fliph|flipv]
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: Example.exe input output [rotate90|rotate180|rotate270|fliph|flipv]");
				return 2;
			}
			try
			{
				ImGearAdvancedFormats.Initialize();
				ImGearPage page;
				using (FileStream input = File.OpenRead(args[0]))
					page = ImGearFileFormats.LoadPage(input, 0);
				if (args.Length > 2)
					Apply((ImGearRasterPage)page, args[2]);
				using (FileStream output = File.Create(args[1]))
					ImGearFileFormats.SavePage(page, output, 0, ImGearSavingModes.OVERWRITE, (ImGearSavingFormats)FormatOf(args[1]));
				Console.WriteLine("{0}: {1} x {2}", args[1], page.DIB.Width, page.DIB.Height);
				return 0;
			}
			catch (ImGearException e)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}
			catch (ArgumentException e)
			{
				Console.Error.WriteLine(e.Message);
				return 2;
			}
		}

		private static void Apply(ImGearRasterPage page, string operation)
		{
			switch (operation)
			{
				case "rotate90": ImGearProcessing.Rotate(page, ImGearRotationValues.VALUE_90); break;
				case "rotate180": ImGearProcessing.Rotate(page, ImGearRotationValues.VALUE_180); break;
				case "rotate270": ImGearProcessing.Rotate(page, ImGearRotationValues.VALUE_270); break;
				case "fliph": ImGearProcessing.Flip(page, ImGearFlipModes.HORIZONTAL); break;
				case "flipv": ImGearProcessing.Flip(page, ImGearFlipModes.VERTICAL); break;
				default: throw new ArgumentException("unknown operation: " + operation);
			}
		}

		private static ImGearFormats FormatOf(string path)
		{
			switch (Path.GetExtension(path).ToLowerInvariant())
			{
				case ".ras": return ImGearFormats.IMG_FORMAT_RAS;
				case ".pnm": case ".pbm": case ".pgm": case ".ppm": return ImGearFormats.IG_FORMAT_PNM;
				case ".pcx": return ImGearFormats.PC_PAINTBRUSH;
				case ".cut": return ImGearFormats.PCX;
				case ".dcx": return ImGearFormats.DCX;
				case ".xwd": return ImGearFormats.XWD;
				case ".sgi": case ".rgb": return ImGearFormats.SGI;
				case ".psd": return ImGearFormats.PSD;
				case ".cal": return ImGearFormats.CAL;
				default: throw new ArgumentException("no format for " + path);
			}
		}
	}
}
