/*
 * Command-line tool that reads an image file, runs one manipulation chosen by the first argument
 * on its bytes, and writes the result to the output path. Main builds a service provider with
 * 1920x1080 maximum size settings and resolves the manipulator. It then maps the command to a
 * delegate, printing the usage text and returning 1 when there are fewer than three arguments or
 * the command is unknown.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ET.ImageManipulation.Enums;
using ET.ImageManipulation.Interfaces;
using ET.ImageManipulation.Options;
using ET.ImageManipulation.Services;
using Microsoft.Extensions.DependencyInjection;

namespace ET.ImageManipulation.Example
{
    public static class Program
    {
        private const string Usage = @"usage: COMMAND IN OUT ...; a number left off, or written as -, is passed as null
  micro IN OUT [W] [H]
  resize IN OUT [FitInSize|FitOutSize|Fill] [W] [H]
  crop IN OUT W H [X] [Y]
  compress IN OUT
  jpeg IN OUT [QUALITY]";

        public static async Task<int> Main(string[] args)
        {
            var manipulator = new ServiceCollection()
                .Configure<ImageManipulationSettings>(s =>
                {
                    s.MaxWidth = 1920;
                    s.MaxHeight = 1080;
                })
                .AddSingleton<IImageManipulator, ImageMagickManipulatorService>()
                .BuildServiceProvider()
                .GetRequiredService<IImageManipulator>();
            // A missing argument or "-" becomes null, so "resize in out - 200" gives the default
            // FitInSize mode with width 200 and no height.
            string Arg(int i) => args.Length > i && args[i] != "-" ? args[i] : null;
            // int.Parse throws on non-numeric text and nothing catches it, so bad input ends the
            // program with an exception.
            int? Number(int i) => Arg(i) == null ? null : int.Parse(Arg(i));
            // Each delegate parses its arguments only when invoked, which is after the input file
            // has been read. For crop, .Value throws if W or H is missing.
            Func<byte[], Task<byte[]>> call = args.Length < 3 ? null : args[0] switch
            {
                "micro" => data => manipulator.MakeMicroPreview(data, Number(3), Number(4)),
                "resize" => data => manipulator.Resize(data, Number(4), Number(5), Arg(3) == null ? ResizeType.FitInSize : Enum.Parse<ResizeType>(Arg(3))),
                "crop" => data => manipulator.Crop(data, Number(3).Value, Number(4).Value, Number(5), Number(6)),
                "compress" => data => manipulator.OptimalCompress(data),
                "jpeg" => data => manipulator.ConvertToJpeg(data, Number(3) ?? 90),
                _ => null
            };
            if (call == null)
            {
                Console.WriteLine(Usage);
                return 1;
            }
            // The output file is written only after the manipulation completes, so a failing call
            // leaves it untouched.
            File.WriteAllBytes(args[2], await call(File.ReadAllBytes(args[1])));
            return 0;
        }
    }
}
