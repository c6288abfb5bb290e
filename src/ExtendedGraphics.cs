using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace HelperLibrary
{
    /// <summary>
    /// Extended Graphics
    /// </summary>
    public class ExtendedGraphics : IDisposable
    {
        private Graphics mGraphics;
        /// <summary>
        /// Graphics
        /// </summary>
        public Graphics Graphics { get { return this.mGraphics; } set { this.mGraphics = value; } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="graphics"></param>
        public ExtendedGraphics(Graphics graphics)
        {
            this.Graphics = graphics;
        }
                
        /// <summary>
        /// Gambarkan persegi panjang dengan sudut bulat
        /// </summary>
        /// <param name="brush"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="radius"></param>
        public void FillRoundRectangle(Brush brush, int x, int y, int width, int height, int radius)
        {
            float fx = Convert.ToSingle(x);
            float fy = Convert.ToSingle(y);
            float fwidth = Convert.ToSingle(width);
            float fheight = Convert.ToSingle(height);
            float fradius = Convert.ToSingle(radius);
            // The integer overloads only convert to float and delegate.
            this.FillRoundRectangle(brush, fx, fy, fwidth, fheight, fradius);
        }
        /// <summary>
        /// Gambarkan persegi panjang dengan sudut bulat
        /// </summary>
        /// <param name="brush"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="radius"></param>
        public void FillRoundRectangle(Brush brush, float x, float y, float width, float height, float radius)
        {
            RectangleF rectangle = new RectangleF(x, y, width, height);
            // The path is rebuilt on each call and disposed once drawn.
            using (GraphicsPath path = this.GetRoundedRect(rectangle, radius))
            {
                this.Graphics.FillPath(brush, path);
            }
        }
        /// <summary>
        /// Gambarkan persegi panjang dengan sudut bulat
        /// </summary>
        /// <param name="pen"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="radius"></param>
        public void DrawRoundRectangle(Pen pen, int x, int y, int width, int height, int radius)
        {
            float fx = Convert.ToSingle(x);
            float fy = Convert.ToSingle(y);
            float fwidth = Convert.ToSingle(width);
            float fheight = Convert.ToSingle(height);
            float fradius = Convert.ToSingle(radius);
            this.DrawRoundRectangle(pen, fx, fy, fwidth, fheight, fradius);
        }
        /// <summary>
        /// Gambarkan persegi panjang dengan sudut bulat
        /// </summary>
        /// <param name="pen"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="radius"></param>
        public void DrawRoundRectangle(Pen pen, float x, float y, float width, float height, float radius)
        {
            RectangleF rectangle = new RectangleF(x, y, width, height);
            using (GraphicsPath path = this.GetRoundedRect(rectangle, radius))
            {
                this.Graphics.DrawPath(pen, path);
            }
        }

        /// <summary>
        /// Ambil GraphicsPath berbentuk persegi panjang dengan sudut bulat
        /// </summary>
        /// <param name="baseRect"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        private GraphicsPath GetRoundedRect(RectangleF baseRect, float radius)
        {
            GraphicsPath _res;
            // A zero or negative radius yields a plain rectangle.
            if (radius <= 0.0F)
            {
                _res = new GraphicsPath();
                _res.AddRectangle(baseRect);
                _res.CloseFigure();
                return _res;
            }

            // A radius of half the shorter side or more would make the corner arcs overlap, so a
            // capsule shape is used instead.
            if (radius >= (Math.Min(baseRect.Width, baseRect.Height) / 2.0))
                return this.GetCapsule(baseRect);

            // Each corner arc lies in a square of side twice the radius, e.g. radius 5 gives 10 by
            // 10 squares.
            float diameter = radius * 2.0F;
            SizeF sizeF = new SizeF(diameter, diameter);
            RectangleF arc = new RectangleF(baseRect.Location, sizeF);
            GraphicsPath path = new GraphicsPath();

            // Arcs go clockwise from the top-left corner, moving the arc square to each corner in
            // turn so that CloseFigure joins the straight edges.
            path.AddArc(arc, 180, 90);

            arc.X = baseRect.Right - diameter;
            path.AddArc(arc, 270, 90);

            arc.Y = baseRect.Bottom - diameter;
            path.AddArc(arc, 0, 90);

            arc.X = baseRect.Left;
            path.AddArc(arc, 90, 90);

            path.CloseFigure();

            return path;
        }
        /// <summary>
        /// Ambil GraphicsPath berbentuk persegi panjang dengan sudut membulat
        /// </summary>
        /// <param name="baseRect"></param>
        /// <returns></returns>
        private GraphicsPath GetCapsule(RectangleF baseRect)
        {
            GraphicsPath _res = new GraphicsPath();
            try
            {
                float diameter;
                RectangleF arc;
                // A wide rectangle gets semicircles at the left and right ends, a tall one at the
                // top and bottom, and a square becomes a circle.
                if (baseRect.Width > baseRect.Height)
                {
                    diameter = baseRect.Height;
                    SizeF sizeF = new SizeF(diameter, diameter);
                    arc = new RectangleF(baseRect.Location, sizeF);
                    _res.AddArc(arc, 90, 180);
                    arc.X = baseRect.Right - diameter;
                    _res.AddArc(arc, 270, 180);
                }
                else if (baseRect.Width < baseRect.Height)
                {
                    diameter = baseRect.Width;
                    SizeF sizeF = new SizeF(diameter, diameter);
                    arc = new RectangleF(baseRect.Location, sizeF);
                    _res.AddArc(arc, 180, 180);
                    arc.Y = baseRect.Bottom - diameter;
                    _res.AddArc(arc, 0, 180);
                }
                else
                {
                    _res.AddEllipse(baseRect);
                }
            }
            catch
            {
                // If adding arcs fails, an ellipse in the same bounds is used instead.
                _res.AddEllipse(baseRect);
            }
            finally
            {
                _res.CloseFigure();
            }
            return _res;
        }
      
        /// <summary>
        /// Ambil warna dari hex
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static Color GetColorFromHex(string hex)
        {
            // The hex string is taken as RRGGBB with full alpha prefixed; a string with its own
            // alpha or a leading '#' fails to parse.
            return Color.FromArgb(int.Parse("FF" + hex, System.Globalization.NumberStyles.HexNumber));
        }
        /// <summary>
        /// Inverse color
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static Color InvertColor(Color c)
        {
            // Alpha is dropped, so the result is always opaque.
            return Color.FromArgb(255 - c.R, 255 - c.G, 255 - c.B);
        }
        /// <summary>
        /// Ambil warna lebih gelap
        /// </summary>
        /// <param name="c"></param>
        /// <param name="factor"></param>
        /// <returns></returns>
        public static Color DarkerColor(Color c, byte factor)
        {
            return Color.FromArgb(c.A, CalcDarkerColorPart(c.R, factor), CalcDarkerColorPart(c.G, factor), CalcDarkerColorPart(c.B, factor));
        }
        /// <summary>
        /// Ambil warna lebih terang
        /// </summary>
        /// <param name="c"></param>
        /// <param name="factor"></param>
        /// <returns></returns>
        public static Color LighterColor(Color c, byte factor)
        {
            return Color.FromArgb(c.A, CalcLighterColorPart(c.R, factor), CalcLighterColorPart(c.G, factor), CalcLighterColorPart(c.B, factor));
        }

        /// <summary>
        /// Calculate part of color that would be darker
        /// </summary>
        /// <param name="cPart"></param>
        /// <param name="factor"></param>
        /// <returns></returns>
        public static int CalcDarkerColorPart(byte cPart, byte factor)
        {
            double result;
            result = cPart / 256.0;
            // Each channel is reduced in proportion to itself, e.g. 200 with factor 64 becomes 200
            // - 50 = 150; the result never goes below zero.
            return (int)(cPart - result * factor);
        }
        /// <summary>
        /// Calculate part of color that would be lighter
        /// </summary>
        /// <param name="cPart"></param>
        /// <param name="factor"></param>
        /// <returns></returns>
        public static int CalcLighterColorPart(byte cPart, byte factor)
        {
            double result;
            result = (256.0 - cPart) / 256;
            // Each channel moves toward white in proportion to the remaining distance, e.g. 200
            // with factor 64 becomes 200 + 14 = 214; dividing by 256 keeps the result at or below
            // 255.
            return (int)(cPart + result * factor);
        }

        /// <summary>
        /// Ambil warna abu-abu dari warna yang diinput
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static Color ConvertToGrayScale(Color c)
        {
            // An unweighted average of the channels, e.g. (255, 0, 0) gives 85.
            int avr = (c.R + c.G + c.B) / 3;
            return Color.FromArgb(c.A, avr, avr, avr);
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Disposing this object also disposes the Graphics it was given.
            if (this.mGraphics != null)
                this.mGraphics.Dispose();
        }

        #endregion
    }
}
