namespace BelbeTro.Mobile
{
    /// <summary>
    /// The last screen size that a page was given; portrait until a wider one is set.
    /// </summary>
    public class DeviceInfo
    {
        static double _width, _height;

        public static bool IsOrientationPortrait()
        {
            return _width <= _height;
        }

        public static void SetSize(double width, double height)
        {
            _width = width;
            _height = height;
        }
    }
}
