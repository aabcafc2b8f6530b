// Stand-in for Nevron.Presentation (chart renderer's styles and geometry): plain value holders for the lengths, sizes and styles the charts set.
using System;
using System.Drawing;

namespace Nevron.GraphicsCore
{
    public enum NGraphicsUnit { Pixel }
    public enum NRelativeUnit { ParentPercentage }

    public readonly struct NLength
    {
        public NLength(double value) { Value = value; Unit = NGraphicsUnit.Pixel; }
        public NLength(double value, NGraphicsUnit unit) { Value = value; Unit = unit; }
        public NLength(double value, NRelativeUnit unit) { Value = value; Unit = unit; }
        public double Value { get; }
        public Enum Unit { get; }
    }

    public readonly record struct NPointL(NLength X, NLength Y);
    public readonly record struct NSizeL(NLength Width, NLength Height);
    public readonly record struct NMarginsL(NLength Left, NLength Top, NLength Right, NLength Bottom);
    public readonly record struct NSize(int Width, int Height);
    public readonly record struct NResolution(float DpiX, float DpiY);

    public class NPngImageFormat { }

    public class NColorFillStyle
    {
        public NColorFillStyle(Color color) { Color = color; }
        public Color Color { get; }
    }

    public class NStrokeStyle
    {
        public Color Color { get; set; } = Color.Black;
        public NLength Width { get; set; } = new NLength(1);
    }

    public class NFontStyle
    {
        public NFontStyle(string name, float emSize, FontStyle style = FontStyle.Regular) { Name = name; EmSize = emSize; Style = style; }
        public string Name { get; }
        public float EmSize { get; }
        public FontStyle Style { get; }
    }

    public class NTextStyle
    {
        public NTextStyle() : this(new NFontStyle("Arial", 9)) { }
        public NTextStyle(NFontStyle fontStyle) { FontStyle = fontStyle; }
        public NFontStyle FontStyle { get; set; }
    }

    public class NFrameStyle { public bool Visible { get; set; } = true; }
    public class NBackgroundStyle { public NFrameStyle FrameStyle { get; } = new NFrameStyle(); }
}

namespace Nevron.Dom
{
    public enum PanelDockMode { None, Fill }
}
