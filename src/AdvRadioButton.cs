/*
 * Adds custom drawing to a standard RadioButton: when ExtraColor is not Transparent, a gradient
 * circle with an outline is drawn over the glyph area, plus a smaller gradient dot when the button
 * is checked. All drawing goes through UpdatePaint. OnPaint calls it during the normal paint
 * cycle. The click, mouse and key overrides call it with a Graphics from CreateGraphics, right
 * after the base handler has run. Mouse and click events draw the outer circle starting from
 * hoverColor. Key events and painting start from ExtraColor.
 */
#region "Using"

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

#endregion

namespace HelperLibrary
{
    /// <summary>
    ///     Advanced Radio Button
    /// </summary>
    public class AdvRadioButton : RadioButton
    {
        #region Members

        /// <summary>
        /// Used directly as both width and height of the outer circle, so the circle is 14 by 14
        /// pixels.
        /// </summary>
        private const int R = 14; // R * 2 = Ellipse Width
        /// <summary>
        /// Inset of the inner dot on every side, so the dot is R - 2*S wide: 14 - 10 = 4 pixels.
        /// Any S of 7 or more leaves no positive size.
        /// </summary>
        private const int S = 5; // S * 2 = Ellipse Width, S >= 1
        /// <summary>
        /// With the default Transparent value, UpdatePaint draws nothing, so only the base
        /// RadioButton rendering shows.
        /// </summary>
        private Color extraColor = Color.Transparent;
        /// <summary>
        /// Pen colour for the one-pixel outline of the outer circle.
        /// </summary>
        private Color outerCircleColor = Color.FromArgb(157, 176, 196);
        /// <summary>
        /// Start colour of the outer gradient in the click, mouse-down, mouse-up and hover
        /// handlers, in place of ExtraColor.
        /// </summary>
        private Color hoverColor = Color.FromArgb(240, 183, 69);

        #endregion Controls definitions

        #region Properties

        /// <summary>
        ///     Gets/Sets the ExtraColor
        /// </summary>
        public Color ExtraColor
        {
            get { return extraColor; }

            set
            {
                // Only a real change invalidates, so setting the same colour again causes no
                // repaint.
                if (extraColor != value)
                {
                    extraColor = value; //Insert new value for ExtraColor
                    Invalidate(); //Tell controll to redraw itself
                }
            }
        }

        #endregion Custom properties

        #region Methods

        /// <summary>
        /// The ExtraColor parameter hides the property of the same name, so every use inside this
        /// method refers to the passed colour. IExtraColor is used only for the inner dot, which is
        /// drawn only when Checked is true.
        /// </summary>
        protected void UpdatePaint(Graphics graphics, Rectangle rectangle, Color ExtraColor, Color IExtraColor, bool Checked)
        {
            try
            {
                if (ExtraColor != Color.Transparent)
                {
                    //Set the Graphics to render with HighQuality 
                    graphics.SmoothingMode = SmoothingMode.HighQuality;
                    //Define first Elipse
                    Rectangle outerRectangle;
                    // In right-to-left layout the circle is placed against the right edge. For
                    // example, with Width 100 and Padding.Right 0 it starts at X = 86 and ends at
                    // 100.
                    if (RightToLeft == RightToLeft.Yes)
                    {
                        outerRectangle = new Rectangle(rectangle.X + Width - Padding.Right - R, rectangle.Y + (Height - R)/2, R, R);
                    }
                    else
                    {
                        // Vertical centering: with Height 24 the circle's Y is (24 - 14) / 2 = 5.
                        // With Padding.Left 0 it starts at X = 0.
                        outerRectangle = new Rectangle(rectangle.X + Padding.Left, rectangle.Y + (Height - R)/2, R, R);
                    }
                    //Define second Elipse
                    Rectangle innerRectangle;
                    //Create  Brushes
                    using (Brush backgroundBrush = new SolidBrush(BackColor))
                    {
                        //Fill the background
                        graphics.FillRectangle(backgroundBrush, outerRectangle);
                    }
                    // The gradient runs diagonally from ExtraColor at the top-left to WhiteSmoke
                    // at the bottom-right. This is the reverse of the inner dot's gradient.
                    using (Brush outerCircleBrush = new LinearGradientBrush(outerRectangle, ExtraColor, Color.WhiteSmoke, LinearGradientMode.ForwardDiagonal))
                    {
                        //Fill the gradient circle
                        graphics.FillEllipse(outerCircleBrush, outerRectangle);
                    }
                    using (Pen outerPen = new Pen(outerCircleColor, 1))
                    {
                        //Render the outer circle
                        graphics.DrawEllipse(outerPen, outerRectangle);
                    }
                    //Checked?
                    if (Checked)
                    {
                        // Worked example: an outer circle at (0, 5) of size 14 gives an inner
                        // rectangle at (5, 10) of size 4 by 4.
                        innerRectangle = new Rectangle(outerRectangle.X + S, outerRectangle.Y + S, outerRectangle.Width - (S*2), outerRectangle.Height - (S*2));
                        //Inner circle Brush
                        using (Brush innerCircleBrush = new LinearGradientBrush(innerRectangle, Color.WhiteSmoke, IExtraColor, LinearGradientMode.ForwardDiagonal))
                        {
                            //Render the inner circle rectangle
                            graphics.FillEllipse(innerCircleBrush, innerRectangle);
                        }
                        using (Pen innerPen = new Pen(IExtraColor))
                        {
                            //Inner circle Border
                            graphics.DrawEllipse(innerPen, innerRectangle);
                        }
                    }
                }
            }
            catch (Exception)
            {
                //Don't throw any exception no matter what, those can break the design of the clients
            }
        }

        /// <summary>
        ///     De onPaint-methode die wordt aangeroepen door het systeem (runtime)
        /// </summary>
        protected override void OnPaint(PaintEventArgs pevent)
        {
            //NOTE: No try/catch here. Do not swallow exceptions or we cannot debug.

            base.OnPaint(pevent);
            //Render control
            UpdatePaint(pevent.Graphics, new Rectangle(new Point(0, 0), Size), ExtraColor, ExtraColor.InvertColor(), Checked);
        }

        /// <summary>
        /// Drawing here happens outside the paint cycle and lasts only until the next OnPaint
        /// redraws the control. The base call comes first so the Checked value passed is the one
        /// after the base click handling.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            Graphics graphics = null;
            try
            {
                graphics = CreateGraphics();
                base.OnClick(e);
                UpdatePaint(graphics, new Rectangle(new Point(0, 0), Size), hoverColor, ExtraColor.InvertColor(), Checked);
            }
            finally
            {
                if (graphics != null)
                {
                    // The Graphics from CreateGraphics is owned by this method, so the finally
                    // block releases it even when UpdatePaint or the base handler throws.
                    graphics.Dispose();
                }
            }
        }

        /// <summary>
        /// Same pattern as OnClick: the base handler runs, then the circle is redrawn with
        /// hoverColor on a Graphics that is disposed afterwards.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            Graphics graphics = null;
            try
            {
                graphics = CreateGraphics();
                base.OnMouseDown(mevent);
                UpdatePaint(graphics, new Rectangle(new Point(0, 0), Size), hoverColor, ExtraColor.InvertColor(), Checked);
            }
            finally
            {
                if (graphics != null)
                    graphics.Dispose();
            }
        }

        /// <summary>
        /// Redraws with hoverColor after the base mouse-up handling.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            Graphics graphics = null;
            try
            {
                graphics = CreateGraphics();
                base.OnMouseUp(mevent);
                UpdatePaint(graphics, new Rectangle(new Point(0, 0), Size), hoverColor, ExtraColor.InvertColor(), Checked);
            }
            finally
            {
                if (graphics != null)
                    graphics.Dispose();
            }
        }

        /// <summary>
        /// Redraws with hoverColor when the pointer rests over the control.
        /// </summary>
        protected override void OnMouseHover(EventArgs e)
        {
            Graphics graphics = null;
            try
            {
                graphics = CreateGraphics();
                base.OnMouseHover(e);
                UpdatePaint(graphics, new Rectangle(new Point(0, 0), Size), hoverColor, ExtraColor.InvertColor(), Checked);
            }
            finally
            {
                if (graphics != null)
                    graphics.Dispose();
            }
        }

        /// <summary>
        /// Key events redraw with ExtraColor rather than hoverColor, so the circle goes back to its
        /// normal colour.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs kevent)
        {
            Graphics graphics = null;
            try
            {
                graphics = CreateGraphics();
                base.OnKeyDown(kevent);
                UpdatePaint(graphics, new Rectangle(new Point(0, 0), Size), ExtraColor, ExtraColor.InvertColor(), Checked);
            }
            finally
            {
                if (graphics != null)
                    graphics.Dispose();
            }
        }

        /// <summary>
        /// Same as OnKeyDown but after the base key-up handling.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs kevent)
        {
            Graphics graphics = null;
            try
            {
                graphics = CreateGraphics();
                base.OnKeyUp(kevent);
                UpdatePaint(graphics, new Rectangle(new Point(0, 0), Size), ExtraColor, ExtraColor.InvertColor(), Checked);
            }
            finally
            {
                if (graphics != null)
                    graphics.Dispose();
            }
        }

        #endregion Methods

        #region ConstructorsDestructors

        /// <summary>
        ///     Initialiseer een nieuwe instantie van de <see cref="AdvRadioButton" /> class.
        /// </summary>
        public AdvRadioButton()
        {
        }

        #endregion
    }
}
