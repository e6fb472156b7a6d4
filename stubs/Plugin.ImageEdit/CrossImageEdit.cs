// Stand-in for the Plugin.ImageEdit package (not served here): decodes, scales and encodes
// images, handing the work on to SkiaSharp.
using System;
using SkiaSharp;

namespace Plugin.ImageEdit
{
    public class CrossImageEdit
    {
        public static CrossImageEdit Current { get; } = new CrossImageEdit();

        public EditableImage CreateImage(byte[] imageArray) => new EditableImage(SKBitmap.Decode(imageArray));
    }

    public class EditableImage : IDisposable
    {
        SKBitmap _bitmap;

        internal EditableImage(SKBitmap bitmap) => _bitmap = bitmap;

        public int Height => _bitmap.Height;

        /// <summary>
        /// A width of 0 keeps the aspect ratio.
        /// </summary>
        public EditableImage Resize(int width, int height)
        {
            if (width == 0)
                width = (int)Math.Round(_bitmap.Width * (double)height / _bitmap.Height);
            var resized = _bitmap.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear));
            _bitmap.Dispose();
            _bitmap = resized;
            return this;
        }

        public byte[] ToPng()
        {
            using (var data = _bitmap.Encode(SKEncodedImageFormat.Png, 100))
                return data.ToArray();
        }

        public void Dispose() => _bitmap.Dispose();
    }
}
