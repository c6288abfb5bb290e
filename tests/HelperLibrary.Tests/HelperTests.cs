/*
 * Checks the small helpers: wildcard matching, rounded fills and colour arithmetic, Item ordering
 * and formatting, version parsing and comparison, ProgramException's message, and the splitter
 * designer's property filter. Each test builds its own objects and shows no form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel.Design;
using Xunit;

namespace HelperLibrary.Tests
{
    public class HelperTests
    {
        [Fact]
        public void Wildcard_MatchesStarsAtStartMiddleAndEnd()
        {
            // '*' matches any run of characters, including none, and case is ignored by default.
            // The pattern must cover the whole string, so "ab" fails on "abc" and "ab*" fails on
            // "xabc".
            Assert.True(AdvString.CompareStringLike("report-2026.pdf", "report*.PDF"));
            Assert.True(AdvString.CompareStringLike("abc", "*b*"));
            Assert.True(AdvString.CompareStringLike("abc", "a**c"));
            Assert.True(AdvString.CompareStringLike("", ""));
            Assert.False(AdvString.CompareStringLike("abc", "ab"));
            Assert.False(AdvString.CompareStringLike("xabc", "ab*"));
            // "a*a" needs two a's; a single "a" cannot satisfy both ends.
            Assert.False(AdvString.CompareStringLike("a", "a*a"));
            // Passing Ordinal makes case count.
            Assert.False(AdvString.CompareStringLike("ABC", "a*", StringComparison.Ordinal));
            // A null input throws ProgramException; it does not return false.
            Assert.Throws<ProgramException>(() => AdvString.CompareStringLike(null, "*"));
        }

        [Fact]
        public void DrawingHelpers_FillRoundShapes_AndMixColours()
        {
            using (Bitmap bmp = new Bitmap(100, 40))
            using (ExtendedGraphics g = new ExtendedGraphics(Graphics.FromImage(bmp)))
            {
                g.Graphics.Clear(Color.White);
                // Both fills start at the origin: the full 100x40 with radius 8, and a 40x40
                // square with radius 30. Their rounding leaves the bottom-left corner pixel (0,
                // 39) white, while the centre and the right edge at mid height are black.
                g.FillRoundRectangle(Brushes.Black, 0, 0, 100, 40, 8);
                g.FillRoundRectangle(Brushes.Black, 0f, 0f, 40f, 40f, 30f);
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(0, 39).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(50, 20).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(99, 20).ToArgb());
            }

            // Six hex digits give an opaque colour, one pair per channel.
            Assert.Equal(Color.FromArgb(255, 0x12, 0x34, 0x56), ExtendedGraphics.GetColorFromHex("123456"));
            // Each channel becomes 255 minus itself, and the alpha of 100 is not kept: the
            // expected colour is opaque.
            Assert.Equal(Color.FromArgb(0, 255, 127), Color.FromArgb(100, 255, 0, 128).InvertColor());
            // With amount 64 the results match scaling by 64/255: 200 × (1 − 64/255) ≈ 150 when
            // darker, and 200 + 55 × 64/255 ≈ 214 when lighter.
            Assert.Equal(Color.FromArgb(150, 150, 150), ExtendedGraphics.DarkerColor(Color.FromArgb(200, 200, 200), 64));
            Assert.Equal(Color.FromArgb(214, 214, 214), ExtendedGraphics.LighterColor(Color.FromArgb(200, 200, 200), 64));
            // Pure red becomes 85, a third of 255, which matches an equal-weight average of the
            // three channels.
            Assert.Equal(Color.FromArgb(85, 85, 85), ExtendedGraphics.ConvertToGrayScale(Color.FromArgb(255, 0, 0)));
        }

        [Fact]
        public void Items_SortByTagThenValue_AndConvert()
        {
            // Items sort by tag first: tags 1, 2 and 3 put c, b and a in that order, whatever
            // their text.
            ArrayList items = new ArrayList { new Item("b", 2), new Item("a", 3), new Item("c", 1) };
            items.Sort();
            Assert.Equal("c b a", string.Join(" ", items.ToArray()));

            // null sorts before DBNull, both sort before any Item, and untagged Items fall back to
            // their text.
            items = new ArrayList { new Item("b"), DBNull.Value, new Item("a"), null };
            items.Sort();
            Assert.Null(items[0]);
            Assert.Equal(DBNull.Value, items[1]);
            Assert.Equal("a", items[2].ToString());

            Item<int, string>.CompareItemValue byValue = new Item<int, string>.CompareItemValue();
            Assert.True(byValue.Compare(new Item<int, string>(1, "z"), new Item<int, string>(2, "a")) < 0);
            // Two empty Items compare equal, and an empty Item sorts before one that has a value.
            Assert.Equal(0, new Item().CompareTo(new Item()));
            Assert.True(new Item().CompareTo(new Item("a")) < 0);

            // Items with equal tags, such as a value-type tag left unset, sort by value.
            List<Item<string, int>> untagged = new List<Item<string, int>> { new Item<string, int>("b"), new Item<string, int>("a") };
            // List.Sort uses the Item's own comparison here, the same one ArrayList.Sort used
            // above.
            untagged.Sort();
            Assert.Equal("a b", string.Join(" ", untagged));
            // An Item formats as its value's text, for strings and numbers alike.
            Assert.Equal("text 7", string.Format("{0} {1}", new Item("text"), new Item(7)));

            Item<double, object> number = new Item<double, object>(2.5);
            // The format and provider overload formats the numeric value.
            Assert.Equal("2.50", number.ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
            // Convert.ToInt32 accepts the Item, so Item goes through the IConvertible path to
            // reach its long value.
            Assert.Equal(2, Convert.ToInt32(new Item(2L)));
            // An empty Item prints as an empty string.
            Assert.Equal(string.Empty, new Item().ToString());
        }

        [Fact]
        public void Versions_ParseCompareAndFormat()
        {
            // An empty part between two dots counts as 0, so "1.10..2" is 1, 10, 0, 2. Minor is
            // the second part.
            PVersion version = new PVersion("1.10..2");
            Assert.Equal(new[] { 1, 10, 0, 2 }, version.ToArray());
            Assert.Equal(10, version.Minor);
            Assert.Equal("1-10-0-2", version.ToString('-'));
            // Parts compare as numbers, so 10 > 9.
            Assert.True(new PVersion("1.10") > new PVersion("1.9"));
            // Missing trailing parts count as zero, so 1.2 equals 1.2.0. A non-zero extra part
            // still makes versions differ.
            Assert.True(new PVersion("1.2") == new PVersion("1.2.0"));
            Assert.True(new PVersion("1.2.1") != new PVersion("1.2"));
            // An empty version sorts below "0", and null sorts below any version.
            Assert.True(new PVersion("") < new PVersion("0"));
            Assert.True(null < new PVersion("0"));
            Assert.Equal("2.0.1", new PVersion(2, 0, 1).ToString());
            Assert.Throws<FormatException>(() => new PVersion("1.a"));
            // Hash codes agree with equality, so 1.2.0 is found in a set that holds 1.2.
            Assert.Contains(new PVersion("1.2.0"), new HashSet<PVersion> { new PVersion("1.2") });
        }

        [Fact]
        public void ProgramException_KeepsTheGivenMessage()
        {
            InvalidOperationException inner = new InvalidOperationException("inner");
            ProgramException ex = new ProgramException("outer", inner);
            Assert.Equal("outer", ex.Message);
            // The inner exception is read through ProgramException and through the Exception base,
            // and both must give the same object.
            Assert.Same(inner, ex.InnerException);
            Assert.Same(inner, ((Exception)ex).InnerException);
            // Message is null here, so ProgramException does not fall back to the default text
            // that System.Exception gives.
            Assert.Null(new ProgramException().Message);
        }

        [Fact]
        public void SplitterDesigner_HidesThreePropertiesFromThePropertyGrid()
        {
            IDesignerFilter designer = new CollapsibleSplitterDesigner();
            // The values are placeholders; only the keys matter to the filter.
            Hashtable properties = new Hashtable { { "IsCollapsed", 1 }, { "BorderStyle", 2 }, { "Size", 3 }, { "Dock", 4 } };
            // PreFilterProperties removes entries from the dictionary in place, and keys it does
            // not target, such as Dock, stay.
            designer.PreFilterProperties(properties);
            Assert.False(properties.Contains("IsCollapsed") || properties.Contains("BorderStyle") || properties.Contains("Size"));
            Assert.True(properties.Contains("Dock"));
        }
    }
}
