namespace SelriVio.Client
{
    /// <summary>
    /// Screen size and font sizes of the device, set by the platform at start.
    /// </summary>
    public static class StaticDeviceInfo
    {
        public static double Width { get; set; }
        public static double Height { get; set; }
        public static double SmallFontSize { get; set; }
        public static double MediumFontSize { get; set; }
    }
}
