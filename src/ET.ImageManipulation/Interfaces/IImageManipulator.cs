/*
 * Declares async image operations that take encoded image bytes and return image bytes, covering
 * previews, resizing, cropping, compression and JPEG conversion.
 */
using System.Threading.Tasks;
using ET.ImageManipulation.Enums;

namespace ET.ImageManipulation.Interfaces
{
    public interface IImageManipulator
    {
        Task<byte[]> MakeMicroPreview(byte[] data, int? width = null, int? height = null);

        /// <summary>
        /// Omitted dimensions are resolved by the implementation, which may return the input
        /// unchanged.
        /// </summary>
        Task<byte[]> Resize(byte[] data, int? width = null, int? height = null,ResizeType type = ResizeType.FitInSize);

        Task<byte[]> Crop(byte[] data, int width, int height, int? x = null, int? y = null);

        Task<byte[]> OptimalCompress(byte[] data);

        Task<byte[]> ConvertToJpeg(byte[] data, int quality = 90);
    }
}
