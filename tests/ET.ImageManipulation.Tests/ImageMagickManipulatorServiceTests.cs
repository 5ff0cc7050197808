/*
 * xUnit tests that run ImageMagickManipulatorService on a generated 400x200 gradient encoded as
 * PNG or BMP. The results are decoded with Magick.NET to check format, dimensions, quality,
 * stripped metadata, crop offsets and compression size. Most tests use a default-constructed
 * service. Two tests build services from explicit settings or a hand-made options monitor.
 */
using System;
using System.Threading.Tasks;
using ET.ImageManipulation.Enums;
using ET.ImageManipulation.Options;
using ET.ImageManipulation.Services;
using ImageMagick;
using Microsoft.Extensions.Options;
using Xunit;

namespace ET.ImageManipulation.Tests
{
    public class ImageMagickManipulatorServiceTests
    {
        /// <summary>
        /// xUnit creates a new test class instance for each test, so this service is not carried
        /// between tests.
        /// </summary>
        private readonly ImageMagickManipulatorService _service = new ImageMagickManipulatorService();

        /// <summary>
        /// The 2:1 size makes resize results easy to predict. The comment gives a marker whose
        /// absence shows that metadata was stripped.
        /// </summary>
        private static byte[] MakeImage(MagickFormat format)
        {
            using (var image = new MagickImage("gradient:black-white", new MagickReadSettings { Width = 400, Height = 200 }))
            {
                image.Comment = "metadata";
                return image.ToByteArray(format);
            }
        }

        [Fact]
        public async Task MakeMicroPreview_GivesSmallStrippedJpegOfQuality20()
        {
            var image = new MagickImage(await _service.MakeMicroPreview(MakeImage(MagickFormat.Png), 40, 40));
            // 400x200 scaled to fit 40x40 gives 40x20. A null comment means the metadata was
            // removed.
            Assert.Equal((MagickFormat.Jpeg, 40u, 20u, 20u, null), (image.Format, image.Width, image.Height, image.Quality, image.Comment));
        }

        /// <summary>
        /// For 400x200 into 100x100: FitInSize scales to 100x50 inside the box, FitOutSize scales
        /// to 200x100 to cover it, and Fill gives exactly 100x100.
        /// </summary>
        [Theory]
        [InlineData(ResizeType.FitInSize, 100, 50)]
        [InlineData(ResizeType.FitOutSize, 200, 100)]
        [InlineData(ResizeType.Fill, 100, 100)]
        public async Task Resize_GivesSizeOfType(ResizeType type, uint width, uint height)
        {
            var image = new MagickImage(await _service.Resize(MakeImage(MagickFormat.Png), 100, 100, type));
            Assert.Equal((width, height), (image.Width, image.Height));
        }

        [Fact]
        public async Task Resize_GivesSameBytesWhenImageFits()
        {
            var data = MakeImage(MagickFormat.Png);
            // Assert.Same checks reference identity, so an image already inside the bounds must
            // come back as the same array, not re-encoded. A null side is left unbounded here.
            Assert.Same(data, await _service.Resize(data, 500, 300));
            Assert.Same(data, await _service.Resize(data, null, 300));
            Assert.Same(data, await _service.Resize(data, 500));
            Assert.Same(data, await new ImageMagickManipulatorService(new ImageManipulationSettings { MaxWidth = 500, MaxHeight = 300 }).Resize(data));
        }

        [Fact]
        public async Task Resize_DefaultsToMaxSizeOfSettingsGivenDirectlyOrThroughOptionsMonitor()
        {
            var configure = new ConfigureOptions<ImageManipulationSettings>(s => { s.MaxWidth = 100; s.MaxHeight = 100; });
            // Built by hand from a factory, no change sources and a cache, so it yields the same
            // 100x100 bounds without a DI container.
            var monitor = new OptionsMonitor<ImageManipulationSettings>(
                new OptionsFactory<ImageManipulationSettings>(new[] { configure }, Array.Empty<IPostConfigureOptions<ImageManipulationSettings>>()),
                Array.Empty<IOptionsChangeTokenSource<ImageManipulationSettings>>(), new OptionsCache<ImageManipulationSettings>());
            var settings = new ImageManipulationSettings { MaxWidth = 100, MaxHeight = 100 };
            foreach (var service in new[] { new ImageMagickManipulatorService(monitor), new ImageMagickManipulatorService(settings) })
            {
                var image = new MagickImage(await service.Resize(MakeImage(MagickFormat.Png)));
                Assert.Equal((100u, 50u), (image.Width, image.Height));
            }
        }

        [Theory]
        [InlineData(100, 100, null, null, 100, 100, 150, 50)]
        [InlineData(500, 100, 350, 150, 400, 100, 0, 100)]
        public async Task Crop_KeepsCropInsideImage(int width, int height, int? x, int? y, uint newWidth, uint newHeight, int newX, int newY)
        {
            var image = new MagickImage(await _service.Crop(MakeImage(MagickFormat.Png), width, height, x, y));
            // Page holds the cropped region's offset within the original canvas.
            Assert.Equal((newWidth, newHeight, newX, newY), (image.Width, image.Height, image.Page.X, image.Page.Y));
        }

        [Fact]
        public async Task OptimalCompress_CompressesLosslessly()
        {
            var data = MakeImage(MagickFormat.Png);
            var compressed = await _service.OptimalCompress(data);
            Assert.True(compressed.Length < data.Length);
            // The Absolute metric counts differing pixels, so 0 means the smaller output is
            // lossless.
            Assert.Equal(0, new MagickImage(data).Compare(new MagickImage(compressed), ErrorMetric.Absolute));
        }

        [Fact]
        public async Task OptimalCompress_RefusesFormatThatOptimizerDoesNotTake()
        {
            // ThrowsAnyAsync also accepts exceptions derived from MagickException.
            await Assert.ThrowsAnyAsync<MagickException>(() => _service.OptimalCompress(MakeImage(MagickFormat.Bmp)));
        }

        [Fact]
        public async Task ConvertToJpeg_GivesStrippedProgressiveJpegOfQuality()
        {
            var image = new MagickImage(await _service.ConvertToJpeg(MakeImage(MagickFormat.Png), 80));
            // Interlace.Jpeg marks a progressive JPEG.
            Assert.Equal((MagickFormat.Jpeg, Interlace.Jpeg, 80u, null), (image.Format, image.Interlace, image.Quality, image.Comment));
        }
    }
}
