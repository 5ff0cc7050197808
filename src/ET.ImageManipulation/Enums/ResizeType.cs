namespace ET.ImageManipulation.Enums
{
    public enum ResizeType
    {
        /// <summary>
        /// Изображение полностью умещается в заданные размеры
        /// соответствует ResizeMode.Max по размеру
        /// </summary>
        FitInSize,
        /// <summary>
        /// Изображение помещается в заданные размеры, но одна из сторон может превышать
        /// соответствует ResizeMode.Pad
        /// </summary>
        FitOutSize,
        /// <summary>
        /// Stretches the image to exactly the given width and height, ignoring aspect ratio.
        /// </summary>
        Fill
    }
}
