/*
 * Pixel limits that Resize uses when a caller gives no width or height.
 */
namespace ET.ImageManipulation.Options
{
    public class ImageManipulationSettings
    {
        public int MaxWidth { get; set; }
        public int MaxHeight { get; set; }
    }

}
