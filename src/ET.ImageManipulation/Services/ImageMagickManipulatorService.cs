/*
 * Wraps Magick.NET so that each operation decodes the input bytes, transforms the image and
 * re-encodes it into a new byte array. The methods share no state apart from the settings object,
 * which only Resize reads, for default dimensions and its no-op threshold. The parameterless
 * constructor leaves MaxWidth and MaxHeight at zero.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ET.ImageManipulation.Enums;
using ET.ImageManipulation.Interfaces;
using ET.ImageManipulation.Options;
using ImageMagick;
using Microsoft.Extensions.Options;

namespace ET.ImageManipulation.Services
{
    public class ImageMagickManipulatorService : IImageManipulator
    {
        /// <summary>
        /// Read only by Resize.
        /// </summary>
        private readonly ImageManipulationSettings _options;

        /// <summary>
        /// ИСПОЛЬЗОВАТЬ ТОЛЬКО ДЛЯ ТЕСТОВ
        /// </summary>
        public ImageMagickManipulatorService()
        {
            _options = new ImageManipulationSettings();
        }

        public ImageMagickManipulatorService(ImageManipulationSettings options)
        {
            _options = options;
        }
        /// <summary>
        /// Copies CurrentValue once, so later option reloads do not reach an existing instance.
        /// </summary>
        public ImageMagickManipulatorService(IOptionsMonitor<ImageManipulationSettings> options) : this(options.CurrentValue)
        {
        }

        public async Task<byte[]> MakeMicroPreview(byte[] data, int? width = null, int? height = null)
        {
            using (var image = new MagickImage(data))
            {
                // Passing 0 for a side lets ImageMagick derive it from the aspect ratio, so
                // 4000x3000 with width 200 becomes 200x150.
                image.Resize((uint)(width ?? 0), (uint)(height ?? 0));
                image.Format = MagickFormat.Jpeg;
                // Strip drops profiles and metadata, which makes the low-quality preview even
                // smaller.
                image.Strip();
                image.Quality = 20;
                using (var memStream = new MemoryStream())
                {
                    image.Write(memStream);
                    await memStream.FlushAsync();
                    memStream.Position = 0;
                    return memStream.ToArray();
                }
            }
        }

        public async Task<byte[]> Resize(byte[] data, int? width = null, int? height = null, ResizeType type = ResizeType.FitInSize)
        {
            using (var image = new MagickImage(data))
            {
                // Returns the original bytes without re-encoding when the image is strictly
                // smaller than every requested bound, so 800x600 against 1024x768 comes back as
                // is. A dimension equal to its bound still gets resized.
                if (width != null && image.Width < width && height != null && image.Height < height)
                    return data;

                if (width == null && height != null && image.Height < height)
                    return data;

                if (width != null && image.Width < width && height == null)
                    return data;

                // With the zero defaults of the parameterless constructor, this check never
                // succeeds.
                if (width == null && height == null && image.Width < _options.MaxWidth && image.Height < _options.MaxHeight)
                    return data;

                // A missing side is taken from the settings, so passing only a height still bounds
                // the width by MaxWidth.
                int newWidth = width ?? _options.MaxWidth;
                int newHeight = height ?? _options.MaxHeight;
                switch (type)
                {
                    case ResizeType.FitInSize:
                        // Keeps the aspect ratio and fits inside the box: 4000x3000 into 1000x1000
                        // gives 1000x750.
                        image.Resize((uint)newWidth, (uint)newHeight);
                        break;
                    case ResizeType.FitOutSize:
                        // Picks the side that makes the other side overflow the box. For 4000x3000
                        // (ratio 1.333) in 1000x1000, 1000*1.333 > 1000, so height becomes 1000
                        // and the result is 1333x1000. A 3000x4000 image takes the width branch
                        // and becomes 1000x1333.
                        var aspectRatio = (float) image.Width / image.Height;
                        if (newHeight * aspectRatio > newWidth)
                        {
                            image.Resize(0, (uint)newHeight);
                        }
                        else
                        {
                            image.Resize((uint)newWidth, 0);
                        }
                        break;
                    case ResizeType.Fill:
                        // Stretches to exactly newWidth x newHeight, distorting the proportions.
                        image.Resize(new MagickGeometry((uint)newWidth, (uint)newHeight) { IgnoreAspectRatio = true });
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(type), type, null);
                }
                using (var memStream = new MemoryStream())
                {
                    image.Write(memStream);
                    await memStream.FlushAsync();
                    memStream.Position = 0;
                    return memStream.ToArray();
                }
            }
        }

        public async Task<byte[]> Crop(byte[] data, int width, int height, int? x = null, int? y = null)
        {
            using (var image = new MagickImage(data))
            {
                // Crop size is clamped to the image, so an oversized request keeps the full
                // dimension.
                var newWidth = width > image.Width ? (int)image.Width : width;
                var newHeight = height > image.Height ? (int)image.Height : height;
                // A null x centres the crop: for width 1000 and crop 300, x is 500-150=350. A
                // given x that would run past the edge is pulled back, so x 800 becomes
                // 1000-300=700.
                var newX = x == null ? ((image.Width / 2) - (newWidth / 2)) : (x.Value + newWidth > image.Width ? image.Width - newWidth : x.Value);
                var newY = y == null ? ((image.Height / 2) - (newHeight / 2)) : (y.Value + newHeight > image.Height ? image.Height - newHeight : y.Value); 
                image.Crop(new MagickGeometry((int)newX, (int)newY, (uint)newWidth, (uint)newHeight));
                using (var memStream = new MemoryStream())
                {
                    image.Write(memStream);
                    await memStream.FlushAsync();
                    memStream.Position = 0;
                    return memStream.ToArray();
                }
            }
        }

        public async Task<byte[]> OptimalCompress(byte[] data)
        {
            using (var memStream = new MemoryStream())
            {
                // Unlike the other methods, this works on the raw bytes without decoding them into
                // a MagickImage.
                memStream.Write(data, 0, data.Length);
                await memStream.FlushAsync();
                // Rewinds so the optimizer reads the copied bytes from the start.
                memStream.Position = 0;
                var optimizer = new ImageOptimizer
                {
                    OptimalCompression = true,
                };
                // The optimizer works on the stream itself, so the result is read back from the
                // same stream.
                optimizer.Compress(memStream);
                await memStream.FlushAsync();
                memStream.Position = 0;
                return memStream.ToArray();
            }
        }


        public async Task<byte[]> ConvertToJpeg(byte[] data, int quality = 90)
        {
            using (var image = new MagickImage(data))
            {
                // Pjpeg writes progressive JPEG; Strip then removes metadata from the output.
                image.Format = MagickFormat.Pjpeg;
                image.Quality = (uint)quality;
                image.Strip();
                using (var memStream = new MemoryStream())
                {
                    image.Write(memStream);
                    await memStream.FlushAsync();
                    memStream.Position = 0;
                    return memStream.ToArray();
                }
            }
        }


    }
}
