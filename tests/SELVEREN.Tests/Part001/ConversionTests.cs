/*
 * Checks the conversion, parsing, reflection and collection helpers from the aliased library
 * against the framework types they mirror. Each test builds a value, passes it through a helper
 * and compares the result with the expected form. One test covers good input, one covers bad input
 * that must be refused rather than thrown, and one covers a string handed out as a native pointer.
 * The nested enum and the marked class at the end give the reflection helpers fixed names, values
 * and a GUID attribute to read.
 */
extern alias lib;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using Xunit;
using ColorTranslator = lib::System.Drawing.ColorTranslator;
using RectangleExtensions = lib::System.Drawing.RectangleExtensions;
using SizeExtensions = lib::System.Drawing.SizeExtensions;
using SafeParse = lib::System.SafeParse;
using Activator2 = lib::System.Activator2;
using MobileEnum = lib::System.MobileEnum;
using GuidExtensions = lib::System.GuidExtensions;
using DelegateExtensions = lib::System.DelegateExtensions;
using FuncExtensions = lib::System.FuncExtensions;
using DisposableExtensions = lib::System.DisposableExtensions;
using DictionaryExtensions = lib::System.Collections.Generic.DictionaryExtensions;
using ListExtensions = lib::System.Collections.Generic.ListExtensions;

namespace SELVEREN.Tests.Part001
{
    public class ConversionTests
    {
        // Job 5: convert colours and geometry.
        [Fact]
        public void ColoursAndRectanglesConvertBetweenTheirForms()
        {
            var colour = ColorTranslator.FromArgb(255, 0x12, 0x34, 0x56);
            // Opaque colours go out as six hex digits for red, green and blue, with no alpha.
            Assert.Equal("#123456", ColorTranslator.ToHtml(colour));
            Assert.Equal(colour.ToArgb(), ColorTranslator.FromHtml(ColorTranslator.ToHtml(colour)).ToArgb());
            // A fully transparent colour must keep alpha 0 through ToHtml and FromHtml, so the
            // HTML form carries alpha when it is not 255.
            Assert.Equal(0, ColorTranslator.FromHtml(ColorTranslator.ToHtml(Color.FromArgb(0, 0x12, 0x34, 0x56))).A);
            // The short form doubles each digit, so "#123" gives 0x11, 0x22 and 0x33 with full
            // alpha.
            Assert.Equal(Color.FromArgb(0x11, 0x22, 0x33).ToArgb(), ColorTranslator.FromHtml("#123").ToArgb());
            // With four short digits the first one is alpha, so "#8123" gives A 0x88 and then
            // 0x11, 0x22, 0x33.
            Assert.Equal(Color.FromArgb(0x88, 0x11, 0x22, 0x33).ToArgb(), ColorTranslator.FromHtml("#8123").ToArgb());
            // A colour name such as "red" is not resolved and yields Color.Empty.
            Assert.Equal(Color.Empty, ColorTranslator.FromHtml("red"));
            // The Win32 form packs the bytes as 0x00BBGGRR, so 0x12, 0x34, 0x56 becomes 0x563412
            // and alpha is dropped.
            Assert.Equal(0x563412, ColorTranslator.ToWin32(colour));
            Assert.Equal(colour.ToArgb(), ColorTranslator.FromWin32(0x563412).ToArgb());
            Assert.Equal(colour.ToArgb(), ColorTranslator.ToArgb(colour));

            var rect = RectangleExtensions.ToRECT(new Rectangle(10, 20, 30, 40));
            // RECT holds edges rather than a size: right = 10 + 30 = 40 and bottom = 20 + 40 = 60,
            // and the next line turns it back into the same width and height.
            Assert.Equal(new[] { 10, 20, 40, 60 }, new[] { rect.left, rect.top, rect.right, rect.bottom });
            Assert.Equal(new Rectangle(10, 20, 30, 40), rect.ToRectangle());
            // The COM size keeps width and height as cx and cy.
            var size = SizeExtensions.ToComSize(new Size(3, 4));
            Assert.Equal(new[] { 3, 4 }, new[] { size.cx, size.cy });
        }

        // Job 6: parse and reflect safely.
        [Fact]
        public void TextParsesAndTypesAreBuiltAndCalledByReflection()
        {
            Assert.True(SafeParse.TryParseInt32("42", out var number));
            Assert.Equal(42, number);
            Assert.True(SafeParse.TryParseDouble("1.5", NumberStyles.Float, CultureInfo.InvariantCulture, out var real));
            Assert.Equal(1.5, real);
            // A null format provider is accepted, and "FF" read as hex is 255.
            Assert.True(SafeParse.TryParseByte("FF", NumberStyles.HexNumber, null, out var hex));
            Assert.Equal(255, hex);
            // The text must match the yyyy-MM-dd pattern exactly, and the invariant culture keeps
            // the result independent of the machine's settings.
            Assert.True(SafeParse.TryParseDateTimeExact("2026-12-18", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day));
            Assert.Equal(new DateTime(2026, 12, 18), day);

            // The sequence argument selects the List<int>(IEnumerable<int>) constructor, so the
            // list starts with 1 and 2.
            var built = Activator2.CreateInstance<List<int>>(new[] { 1, 2 } as IEnumerable<int>);
            Assert.Equal(new[] { 1, 2 }, built);
            // The arguments 'a' and 1 match the string(char, int) constructor, giving "a", so
            // appending "b" makes "ab".
            Assert.Equal("ab", Activator2.CreateInstance(typeof(string), 'a', 1).ToString() + "b");

            // Names come back in declaration order.
            Assert.Equal(new[] { "Read", "Write" }, MobileEnum.GetNames(typeof(Access)));
            Assert.Equal("Write", new MobileEnum().GetName(typeof(Access), Access.Write));
            Assert.Equal(new object[] { Access.Read, Access.Write }, new MobileEnum().GetValues(typeof(Access)));

            // The GUID is read from the Guid attribute on Marked and must equal the one written
            // there.
            Assert.Equal(new Guid("036DD438-D968-4454-849C-271C86A3E8B4"), GuidExtensions.GetGUID(typeof(Marked)));
            Func<int, int> twice = x => 2 * x;
            // DynamicInvoke passes 4 to the lambda, giving 2 * 4 = 8.
            Assert.Equal(8, DelegateExtensions.DynamicInvoke(twice, 4));
            var seven = 7;
            // A parameterless Func is called through the helper and returns the captured local.
            Assert.Equal(7, FuncExtensions.DynamicInvoke(new Func<int>(() => seven)));

            var map = new Dictionary<string, int>();
            Assert.True(DictionaryExtensions.TryAdd(map, "a", 1));
            // Override replaces the value of an existing key, where TryAdd would refuse that key.
            DictionaryExtensions.Override(map, "a", 2);
            Assert.Equal(2, map["a"]);
            Assert.True(DictionaryExtensions.TryRemove(map, "a"));
            var list = new List<int> { 1 };
            Assert.True(ListExtensions.TryRemove(list, 1));
            var stream = new System.IO.MemoryStream();
            // CanRead turning false shows the stream was disposed.
            DisposableExtensions.DisposeIfNotNull(stream);
            Assert.False(stream.CanRead);
        }

        [Fact]
        public void BadInputIsRefusedWithoutThrowing()
        {
            // Each TryParse call here returns false instead of throwing: trailing letters, a byte
            // above 255, a null string, and char strings whose length is not one.
            Assert.False(SafeParse.TryParseInt32("4x", out var number));
            Assert.False(SafeParse.TryParseByte("256", out var overflow));
            Assert.False(SafeParse.TryParseDouble(null, out var none));
            Assert.False(SafeParse.TryParseChar("ab", out var c));
            Assert.False(SafeParse.TryParseChar("", out c));
            // A failed char parse leaves the out value as '\0'.
            Assert.Equal('\0', c);
            Assert.False(SafeParse.TryParseDateTime("not a day", out var day));
            // A failed date parse leaves DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, day);

            // No constructor of Marked takes a string, so the helper throws MissingMethodException
            // rather than returning null.
            Assert.Throws<MissingMethodException>(() => Activator2.CreateInstance(typeof(Marked), "no such constructor"));
            // 7 is not a defined Access value, so the name comes back empty rather than as "7".
            Assert.Equal(string.Empty, new MobileEnum().GetName(typeof(Access), 7));
            // A type without a Guid attribute yields Guid.Empty.
            Assert.Equal(Guid.Empty, GuidExtensions.GetGUID(typeof(ConversionTests)));
            var map = new Dictionary<string, int> { { "a", 1 } };
            // TryAdd on an existing key returns false and leaves the stored 1 in place.
            Assert.False(DictionaryExtensions.TryAdd(map, "a", 3));
            Assert.Equal(1, map["a"]);
            Assert.False(DictionaryExtensions.TryRemove(map, "b"));
            Assert.False(ListExtensions.TryRemove(new List<int>(), 1));
            // Removing from a null list throws ArgumentNullException rather than returning false.
            Assert.Throws<ArgumentNullException>(() => ListExtensions.TryRemove((IList<int>)null, 1));
            // Passing null must not throw.
            DisposableExtensions.DisposeIfNotNull(null);
        }

        [Fact]
        public void AStringIsHandedOverAsABstr()
        {
            // PointerToObject hands the string out as a native BSTR at Pointer, and the using
            // block disposes it after the read.
            using (var text = new lib::System.Runtime.InteropServices.PointerToObject<string>("abc"))
                Assert.Equal("abc", Marshal.PtrToStringBSTR(text.Pointer));
        }

        /// <summary>
        /// Read and Write give MobileEnum two names and two values in a known order.
        /// </summary>
        public enum Access { Read, Write }

        /// <summary>
        /// This attribute holds the value the GUID test expects back.
        /// </summary>
        [Guid("036DD438-D968-4454-849C-271C86A3E8B4")]
        public class Marked { }
    }
}
