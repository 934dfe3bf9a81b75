namespace System.Windows.Forms
{
    public static class ScreenOrientationExtensions
    {
        /// <summary>
        /// A screen turned by 90 or 270 degrees shows its content in landscape.
        /// </summary>
        public static FormOrientation ToOrientation(this ScreenOrientation orientation)
        {
            return orientation == ScreenOrientation.Angle90 || orientation == ScreenOrientation.Angle270
                ? FormOrientation.Landscape
                : FormOrientation.Portrait;
        }
    }
}
