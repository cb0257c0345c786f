// Stand-in for Xamarin.Mac's CoreGraphics geometry (CGRect, CGPoint): plain values.
namespace CoreGraphics
{
    public struct CGPoint
    {
        public CGPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// This CGRect has no Size member, unlike Xamarin.Mac's; width and height are stored directly.
    /// </summary>
    public struct CGRect
    {
        public CGRect(double x, double y, double width, double height)
        {
            Location = new CGPoint(x, y);
            Width = width;
            Height = height;
        }

        public CGPoint Location { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
