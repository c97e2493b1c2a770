/*
 * xUnit tests that drive an XMLEditor control through its public API. They cover editing, mapping
 * between indexes, positions and points, reading section types and values from the XML, finding
 * method calls, search, syntax-error marking and events. Typing, key and mouse input are simulated
 * by using reflection to call the protected input methods of the inner RichTextBox. Each test
 * builds its own editor with the Editor helper, except the syntax-error test, which sets the text
 * before the handle exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Garrirel.Reporting.Design;
using Xunit;
using PositionInfo = Garrirel.Reporting.Design.EditorBase.PositionInfo;
using SectionType = Garrirel.Reporting.Design.EditorBase.SectionType;

namespace Marvel.Tests
{
    public class XMLEditorTests
    {
        /// <summary>
        /// Six lines (0 to 5) separated by '\n', holding a declaration, a DOCTYPE, a prefixed root
        /// with a namespace, an entity inside an attribute value, a comment and an escaped
        /// character in element text; tests find indexes in it with IndexOf.
        /// </summary>
        private const string Report = "<?xml version=\"1.0\"?>\n<!DOCTYPE Report>\n"
            + "<r:Report xmlns:r=\"urn:r\" Name='A &amp; B'>\n  <!-- note -->\n  <Field>1 &lt; 2</Field>\n</r:Report>";

        // Created with its handle on the test thread
        private static XMLEditor Editor(string text)
        {
            XMLEditor editor = new XMLEditor { Size = new Size(400, 300) };
            // The handle is created before Text is assigned; the fixed size gives the
            // point-mapping tests a real layout.
            editor.CreateControl();
            editor.Text = text;
            return editor;
        }

        /// <summary>
        /// Relies on the editor's first child being the RichTextBox; any other child makes the cast
        /// throw.
        /// </summary>
        private static RichTextBox Box(XMLEditor editor) => (RichTextBox)editor.Controls[0];

        // Raises a protected input method of the editor's text box, as the window's messages do
        private static void Raise(XMLEditor editor, string method, EventArgs e)
        {
            // GetMethod finds non-public instance methods such as OnKeyPress on Control; a
            // misspelled name returns null and Invoke then throws.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Box(editor), new object[] { e });
        }

        [Fact]
        public void TextIsInsertedDeletedAndReplacedAroundTheCaret()
        {
            using XMLEditor editor = Editor("<a>\r\n</a>");
            editor.InsertText(new PositionInfo(1, 0), "  <b/>\r\n");
            Assert.Equal("  <b/>", editor.TextAtLine(1));
            // Removes the two-space indent, giving "<a>\n<b/>\n</a>", where line breaks have
            // become '\n'; index 5 is the 'b' that the next selection covers.
            editor.DeleteText(new PositionInfo(1, 0), 2);
            editor.SetSelection(5, 6);
            Assert.Equal(1, editor.ReplaceText("c"));
            Assert.Equal("<a>\n<c/>\n</a>", editor.Text);
            editor.EndElementOnNewLine = true;
            // With EndElementOnNewLine set, "</d>" goes on the following line, as the
            // TextAtPosition check at the end confirms; the caret lands after "<d>" at 3 + 3 = 6.
            editor.InsertElement(new PositionInfo(0, 3), "<d>", "</d>");
            Assert.Equal(6, editor.CurrentPositionIndex);
            editor.EndElementOnNewLine = false;
            // Builds "<e></e>" from the names, on one line this time, and leaves the caret after
            // "<e>" at 6 + 3 = 9.
            editor.InsertElementText(editor.CurrentPosition, "e", "e");
            Assert.Equal(9, editor.CurrentPositionIndex);
            // Index 8 is the '>' of "<e>"; the five characters go in there and the caret moves 4
            // into them, to 12, between the quotes.
            editor.InsertTextAndPosition(new PositionInfo(0, 8), " k=\"\"", 4);
            Assert.Equal("<a><d><e k=\"\"></e>", editor.TextAtLine(0));
            Assert.Equal(12, editor.CurrentPositionIndex);
            Assert.Equal("</d>", editor.TextAtPosition(new PositionInfo(1, 0), 4));
            // Asking for 10 characters where only 4 remain returns just those 4.
            Assert.Equal("</a>", editor.TextAtIndex(editor.Text.Length - 4, 10));
        }

        [Fact]
        public void PositionsAreLinesAndLinePositionsOfIndexes()
        {
            using XMLEditor editor = Editor("<a>\n  <b/>\n</a>");
            PositionInfo position = editor.PositionFromIndex(6);
            Assert.Equal((1, 2), (position.Line, position.LinePosition));
            Assert.Equal(6, editor.IndexFromPosition(position));
            // A line position past the line's end clamps to the end of the line, here the '\n' at
            // index 3; a line past the last clamps to the text length, 15.
            Assert.Equal(3, editor.IndexFromPosition(new PositionInfo(0, 40)));
            Assert.Equal(15, editor.IndexFromPosition(new PositionInfo(9, 0)));
            // The anchor may lie after the caret; the selection still covers indexes 6 to 10,
            // "<b/>".
            editor.SetSelection(10, 6);
            Assert.Equal((10, 6, "<b/>", true), (editor.AnchorPositionIndex, editor.CurrentPositionIndex, editor.SelectedText, editor.IsTextSelected));
            editor.CurrentPosition = new PositionInfo(2, 1);
            Assert.Equal((12, 12, false), (editor.AnchorPositionIndex, editor.CurrentPositionIndex, editor.IsTextSelected));
            Point point = editor.PointFromPosition(new PositionInfo(1, 3));
            Assert.True(point.Y > editor.PointFromPosition(new PositionInfo(0, 3)).Y);
            // Adding half the text height moves the point inside the line, so it maps back to the
            // same position.
            position = editor.PositionFromPoint(new Point(point.X + 1, point.Y + editor.TextHeight / 2));
            Assert.Equal((1, 3), (position.Line, position.LinePosition));
        }

        [Theory]
        [InlineData("?xml", SectionType.Code)]
        [InlineData("DOCTYPE", SectionType.Type)]
        [InlineData("r:Report xmlns", SectionType.Namespace)]
        [InlineData("Report xmlns", SectionType.Element)]
        [InlineData("r=\"urn", SectionType.Attribute)]
        [InlineData("Name=", SectionType.Attribute)]
        [InlineData("='A", SectionType.Element)]
        [InlineData("amp; B'", SectionType.AttributeValue)]
        [InlineData("note", SectionType.Comment)]
        [InlineData("&lt;", SectionType.SpecialChar)]
        [InlineData("1 &lt;", SectionType.Default)]
        [InlineData("/Field", SectionType.Element)]
        public void EachCharacterHasTheSectionTypeOfItsXml(string at, SectionType expected)
        {
            using XMLEditor editor = Editor(Report);
            // Each case checks the character at the start of its search string: the prefix "r:" is
            // Namespace while the local name is Element, '=' belongs to Element, an entity inside
            // an attribute value stays AttributeValue, and only in element text is it SpecialChar.
            Assert.Equal(expected, editor.NodeTypeFromIndex(Report.IndexOf(at)));
        }

        [Fact]
        public void ValuesAndParentElementsAreReadFromTheXml()
        {
            using XMLEditor editor = Editor(Report);
            // The index just past the end has no section.
            Assert.Equal(SectionType.None, editor.NodeTypeFromIndex(Report.Length));
            // The whole attribute value is returned with its entity left undecoded, and inside a
            // prefixed name only the local name is returned.
            Assert.Equal("A &amp; B", editor.ValueFromPosition(editor.PositionFromIndex(Report.IndexOf("amp;"))));
            Assert.Equal("Report", editor.ValueFromPosition(editor.PositionFromIndex(Report.IndexOf("port xmlns"))));
            Assert.Equal("Field", editor.ValueFromPosition(editor.PositionFromIndex(Report.IndexOf("/Field"))));
            Assert.Equal("", editor.GetParentElementName(new PositionInfo(1, 0)));
            Assert.Equal("r:Report", editor.GetParentElementName(new PositionInfo(3, 2)));
            Assert.Equal("Field", editor.GetParentElementName(editor.PositionFromIndex(Report.IndexOf("1 &lt;"))));
            Assert.Equal("r:Report", editor.GetParentElementName(new PositionInfo(4, 25)));
            Assert.Equal("r:Report", editor.GetParentElementName(new PositionInfo(4, 4)));
            Assert.Equal("", editor.GetParentElementName(new PositionInfo(5, 11)));
        }

        [Fact]
        public void TheMethodCallAtTheCaretGoesToTheReceiver()
        {
            using XMLEditor editor = Editor("<Cell Value=\"=Sum(Price(1), Qty)\"/>");
            List<object> data = new List<object>();
            editor.CurrentPositionIndex = editor.Text.IndexOf("Qty");
            // Inside "Sum(", after the closed Price(1) call, the caret is in argument 1, counting
            // from 0.
            editor.GetCurrentMethodData(data);
            Assert.Equal(new object[] { "Sum", 1 }, data);
            editor.CurrentPositionIndex = editor.Text.IndexOf("Sum");
            // The same list is passed again and comes back empty, so the call clears it before
            // filling it.
            editor.GetCurrentMethodData(data);
            Assert.Empty(data);
        }

        [Fact]
        public void FindSearchesARangeOrFromTheCaret()
        {
            using XMLEditor editor = Editor("Fields field\nField field");
            // The text is 24 long, with the '\n' at 12. This call finds a match but leaves nothing
            // selected.
            Assert.True(editor.FindText("field", 0, 24, true, true, false));
            Assert.False(editor.IsTextSelected);
            // In 0 to 12 "Field" occurs only inside "Fields", so with these flags nothing is
            // found.
            Assert.False(editor.FindText("Field", 0, 12, true, true, true));
            // With the start past the end, the match found is the last "field", at 19 to 24.
            Assert.True(editor.FindText("field", 24, 0, true, false, true));
            Assert.Equal((19, 24), (editor.AnchorPositionIndex, editor.CurrentPositionIndex));
            editor.CurrentPositionIndex = 0;
            // From the caret at 0 with both flags off, "Fields" matches at 0; with the last flag
            // on, the next match is the lowercase word at 7.
            Assert.True(editor.FindNext("field", false, false));
            Assert.Equal(0, editor.AnchorPositionIndex);
            Assert.True(editor.FindNext("field", false, true));
            Assert.Equal(7, editor.AnchorPositionIndex);
            Assert.True(editor.FindPrev("Field", false, true));
            Assert.Equal(0, editor.AnchorPositionIndex);
            // A failed search leaves the earlier selection untouched.
            Assert.False(editor.FindPrev("Field", false, true));
            Assert.Equal((0, "Field"), (editor.AnchorPositionIndex, editor.SelectedText));
        }

        [Fact]
        public void SyntaxErrorsAreMarkedKeptWhenShownAndCleared()
        {
            using XMLEditor editor = new XMLEditor { Text = "<a>\n<b></c>\n</a>" };
            RichTextBox box = Box(editor);
            int changes = 0;
            editor.DataChanged += (sender, e) => changes++;
            editor.CurrentPositionIndex = 2;
            editor.MarkAsSyntaxError(new PositionInfo(1, 3), 4);
            Assert.Equal((0, 2, false), (changes, editor.CurrentPositionIndex, editor.IsTextSelected));
            editor.CreateControl();
            // Reads the formatting by selecting in the box, so each call also moves the box's
            // selection.
            Func<int, int, (Color, bool)> format = (index, length) =>
            {
                box.Select(index, length);
                return (box.SelectionColor, box.SelectionFont.Underline);
            };
            Assert.Equal((Color.Red, true), format(7, 4));
            // Ranges 4 to 7 and 12 to 16 stay plain, so only the marked range is formatted.
            Assert.Equal((box.ForeColor, false), format(4, 3));
            Assert.Equal((box.ForeColor, false), format(12, 4));
            editor.ClearSyntaxErrors();
            Assert.Equal((box.ForeColor, false), format(7, 4));
        }

        [Fact]
        public void EditingAndTypingRaiseTheEditorEvents()
        {
            using XMLEditor editor = Editor("<a><b>\n</a>");
            List<string> raised = new List<string>();
            bool takeChars = false;
            editor.DataChanged += (sender, e) => raised.Add("data");
            editor.CaretPositionChanged += (sender, pi) => raised.Add("caret " + pi.Line + ":" + pi.LinePosition);
            editor.CharAdded += (sender, ch) => { raised.Add("char " + ch); return takeChars; };
            editor.EditorKeyPressed += (sender, e) => e.KeyCode == Keys.F1;
            editor.CurrentPosition = new PositionInfo(1, 0);
            Raise(editor, "OnKeyPress", new KeyPressEventArgs('<'));
            Raise(editor, "OnKeyPress", new KeyPressEventArgs('/'));
            Assert.Equal("</b></a>", editor.TextAtLine(1));
            // When CharAdded returns false, typing "</" completes the closing tag "</b>". This
            // raises a second DataChanged and moves the caret to 1:4.
            Assert.Equal(new[] { "caret 1:0", "caret 1:1", "data", "char <", "caret 1:2", "data", "char /", "data", "caret 1:4" }, raised);
            takeChars = true;
            editor.CurrentPosition = new PositionInfo(0, 3);
            Raise(editor, "OnKeyPress", new KeyPressEventArgs('<'));
            Raise(editor, "OnKeyPress", new KeyPressEventArgs('/'));
            // When CharAdded returns true, nothing is completed and "</" is left as typed at
            // position 3.
            Assert.Equal("<a></<b>", editor.TextAtLine(0));
            KeyEventArgs help = new KeyEventArgs(Keys.F1);
            KeyEventArgs other = new KeyEventArgs(Keys.F2);
            Raise(editor, "OnKeyDown", help);
            Raise(editor, "OnKeyDown", other);
            // Handled follows the EditorKeyPressed handler's return value: true for F1 only.
            Assert.Equal((true, false), (help.Handled, other.Handled));
        }

        [Fact]
        public void RestingTheMouseStartsADwellAndMovingEndsIt()
        {
            using XMLEditor editor = Editor("<a>\n  <b/>\n</a>");
            List<string> raised = new List<string>();
            editor.DwellStart += (sender, pi) => raised.Add("start " + pi.Line + ":" + pi.LinePosition);
            editor.DwellEnd += sender => raised.Add("end");
            Point point = editor.PointFromPosition(new PositionInfo(1, 3));
            Raise(editor, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, point.X + 1, point.Y + editor.TextHeight / 2, 0));
            Stopwatch waited = Stopwatch.StartNew();
            // Pumps window messages so the dwell can be raised on this thread; if none comes
            // within 3 seconds, the loop stops and the assertion below fails.
            while (raised.Count == 0 && waited.ElapsedMilliseconds < 3000)
            {
                Application.DoEvents();
            }
            // Moving the mouse away from the dwell point ends the dwell.
            Raise(editor, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            Assert.Equal(new[] { "start 1:3", "end" }, raised);
        }
    }
}
