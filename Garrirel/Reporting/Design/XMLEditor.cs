/*
 * Edits XML in a RichTextBox behind the EditorBase interface. It converts between character
 * indexes and line/line-position pairs, lexes the text into section types, searches, marks syntax
 * errors, completes end tags and raises dwell events after the mouse rests. The box keeps only a
 * selection start and length, so the anchor and caret fields remember the direction that
 * SetSelection asked for, and Reconcile falls back to the box when the two disagree. The
 * formatting and holdCaret flags silence data-change and caret reports while the editor moves the
 * selection itself to insert or colour text. Printable keys are inserted by the editor, then
 * offered to CharAdded before any autocompletion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Garrirel.Reporting.Design
{
	// The concrete XML editor on a plain RichTextBox (the Scintilla engine that the original wrapped is
	// not rebuilt). Indexes count characters of Text, whose lines end in "\n"; lines and line positions
	// start at 0. Syntax errors are marked red and underlined.
	public class XMLEditor : EditorBase
	{
		// Under Mono a RichTextBox given its font before its window applies it to all its text after
		// OnHandleCreated, which clears the marks: they are made again then
		private sealed class MarkedRichTextBox : RichTextBox
		{
			/// <summary>
			/// Invoked without a null check, so it must be set before the window is created; the
			/// constructor does so.
			/// </summary>
			internal Action HandleReady;

			protected override void OnHandleCreated(EventArgs e)
			{
				base.OnHandleCreated(e);
				HandleReady();
			}
		}

		private readonly MarkedRichTextBox box = new MarkedRichTextBox();

		private readonly ContextMenu popUp = new ContextMenu();

		private readonly Timer dwellTimer = new Timer();

		/// <summary>
		/// Index and length, in characters, of each error marked since Text was last set or
		/// ClearSyntaxErrors ran. They are kept so HandleReady can apply them again.
		/// </summary>
		private readonly List<(int Index, int Length)> syntaxErrors = new List<(int Index, int Length)>();

		// The box's font in each style that marking uses, made once
		private readonly Dictionary<FontStyle, Font> styleFonts = new Dictionary<FontStyle, Font>();

		/// <summary>
		/// Where the selection began; caret is the moving end. Without these, a backward selection
		/// with anchor 10 and caret 4 would read back from the box as 4 to 10 with the caret at 10.
		/// </summary>
		private int anchor;

		private int caret;

		/// <summary>
		/// Starts at -1, which no caret can equal, so the first report always fires.
		/// </summary>
		private int reportedCaret = -1;

		/// <summary>
		/// True while Format recolours text. It suppresses DataChanged and caret reports.
		/// </summary>
		private bool formatting;

		/// <summary>
		/// True while the editor moves the box's selection itself, so those moves are not reported
		/// as caret changes.
		/// </summary>
		private bool holdCaret;

		/// <summary>
		/// DwellStart has been raised and DwellEnd not yet.
		/// </summary>
		private bool dwelling;

		private Point mousePoint;

		public override event EventHandler DataChanged;

		public override event CaretPositionChangedHandler CaretPositionChanged;

		public override event CharAddedHandler CharAdded;

		public override event DwellStartHandler DwellStart;

		public override event DwellEndHandler DwellEnd;

		public override event EditorKeyPressedHandler EditorKeyPressed;

		public XMLEditor()
		{
			box.Dock = DockStyle.Fill;
			box.WordWrap = false;
			box.AcceptsTab = true;
			box.DetectUrls = false;
			box.Font = new Font(FontFamily.GenericMonospace, 10f);
			// Changes made while Format runs are not reported as data changes.
			box.TextChanged += (sender, e) => { if (!formatting) OnDataChanged(); };
			box.SelectionChanged += (sender, e) => ReportCaret();
			// A handler that returns true consumes the key: Handled and SuppressKeyPress stop the
			// box from acting on it and stop its KeyPress.
			box.KeyDown += (sender, e) => { if (OnEditorKeyPressed(e)) e.Handled = e.SuppressKeyPress = true; };
			box.KeyPress += BoxKeyPress;
			box.MouseMove += BoxMouseMove;
			box.MouseLeave += (sender, e) => EndDwell();
			// Applies every stored error mark again once the window exists.
			box.HandleReady = () => syntaxErrors.ForEach(error => Format(error.Index, error.Length, Color.Red, FontStyle.Underline));
			dwellTimer.Interval = 500;
			// The timer stops itself, so DwellStart fires at most once per rest until the mouse
			// moves or leaves; the rest is 500 ms.
			dwellTimer.Tick += (sender, e) => { dwellTimer.Stop(); dwelling = true; OnDwellStart(PositionFromPoint(mousePoint)); };
			popUp.MenuItems.Add("Undo", (sender, e) => box.Undo());
			popUp.MenuItems.Add("-");
			popUp.MenuItems.Add("Cut", (sender, e) => box.Cut());
			popUp.MenuItems.Add("Copy", (sender, e) => box.Copy());
			popUp.MenuItems.Add("Paste", (sender, e) => box.Paste());
			// Delete replaces the selection with empty text through ReplaceText.
			popUp.MenuItems.Add("Delete", (sender, e) => ReplaceText(""));
			popUp.MenuItems.Add("-");
			popUp.MenuItems.Add("Select All", (sender, e) => box.SelectAll());
			UsePopUp(true);
			Controls.Add(box);
		}

		public override string Text
		{
			get
			{
				return box.Text;
			}
			set
			{
				// New text makes the stored marks meaningless. They are dropped before the
				// assignment, so HandleReady cannot apply old ones.
				syntaxErrors.Clear();
				box.Text = Lines(value);
			}
		}

		public override bool EndElementOnNewLine { get; set; }

		public override bool IsTextSelected => box.SelectionLength > 0;

		public override int TextHeight => box.Font.Height;

		public override PositionInfo CurrentPosition
		{
			get
			{
				return PositionFromIndex(CurrentPositionIndex);
			}
			set
			{
				CurrentPositionIndex = IndexFromPosition(value);
			}
		}

		public override int CurrentPositionIndex
		{
			get
			{
				// Reconciles first so a selection the user changed with the mouse or keys is seen.
				Reconcile();
				return caret;
			}
			set
			{
				SetSelection(value, value);
			}
		}

		public override string SelectedText => box.SelectedText;

		public override int AnchorPositionIndex
		{
			get
			{
				Reconcile();
				return anchor;
			}
		}

		public override BorderStyle BorderStyle
		{
			get
			{
				return box.BorderStyle;
			}
			set
			{
				box.BorderStyle = value;
			}
		}

		// "\r\n" becomes "\n", as the box keeps it
		private static string Lines(string text)
		{
			return (text ?? "").Replace("\r\n", "\n");
		}

		private int Clamp(int index)
		{
			// Keeps an index inside the text, e.g. -3 gives 0, and 50 gives 20 when TextLength is
			// 20.
			return Math.Max(0, Math.Min(index, box.TextLength));
		}

		// The anchor and caret of SetSelection while the box still shows that selection; else the box's own
		private void Reconcile()
		{
			int start = box.SelectionStart;
			int end = start + box.SelectionLength;
			// Example: after SetSelection(10, 4) the box shows start 4, length 6; min and max
			// match, so the caret stays 4. If the user then clicks at 7, neither end matches, both
			// become 7, and a forward selection is assumed from then on.
			if (Math.Min(anchor, caret) != start || Math.Max(anchor, caret) != end)
			{
				anchor = start;
				caret = end;
			}
		}

		private void ReportCaret()
		{
			if (formatting || holdCaret)
			{
				return;
			}
			// Without the holdCaret check, box.Select inside SetSelection would report an
			// intermediate caret; SetSelection reports once itself afterwards.
			Reconcile();
			// Only real moves are reported, so repeated SelectionChanged events at the same caret
			// raise nothing.
			if (caret != reportedCaret)
			{
				reportedCaret = caret;
				OnCaretPositionChanged(PositionFromIndex(caret));
			}
		}

		public override void SetSelection(int anchor, int position)
		{
			anchor = Clamp(anchor);
			position = Clamp(position);
			// The earlier value is restored rather than cleared, so a caller that is already
			// holding reports keeps holding them.
			bool held = holdCaret;
			holdCaret = true;
			box.Select(Math.Min(anchor, position), Math.Abs(position - anchor));
			holdCaret = held;
			// The fields are set after Select, so the Reconcile in ReportCaret finds them matching
			// the new box selection and keeps the direction.
			this.anchor = anchor;
			caret = position;
			ReportCaret();
		}

		public override PositionInfo PositionFromIndex(int index)
		{
			string text = box.Text;
			index = Clamp(index);
			int lineStart = index == 0 ? 0 : text.LastIndexOf('\n', index - 1) + 1;
			int line = 0;
			for (int i = 0; i < lineStart; i++)
			{
				if (text[i] == '\n')
				{
					line++;
				}
			}
			return new PositionInfo(line, index - lineStart);
		}

		// A line past the last gives the end of the text; a line position past its line, the line's end
		public override int IndexFromPosition(PositionInfo pi)
		{
			string text = box.Text;
			int lineStart = 0;
			for (int line = 0; line < pi.Line; line++)
			{
				lineStart = text.IndexOf('\n', lineStart) + 1;
				if (lineStart == 0)
				{
					return text.Length;
				}
			}
			int lineEnd = text.IndexOf('\n', lineStart);
			// For "ab\ncd", (0, 9) is cut to the '\n' at 2, and a negative line position counts as
			// 0.
			return Math.Min(lineStart + Math.Max(pi.LinePosition, 0), lineEnd < 0 ? text.Length : lineEnd);
		}

		public override string TextAtIndex(int index, int length)
		{
			index = Clamp(index);
			// Both ends are clamped, so a length running past the text is shortened.
			return box.Text.Substring(index, Clamp(index + length) - index);
		}

		public override string TextAtPosition(PositionInfo pi, int length)
		{
			return TextAtIndex(IndexFromPosition(pi), length);
		}

		public override string TextAtLine(int line)
		{
			int lineStart = IndexFromPosition(new PositionInfo(line, 0));
			int lineEnd = box.Text.IndexOf('\n', lineStart);
			// The line's text without its '\n'.
			return TextAtIndex(lineStart, (lineEnd < 0 ? box.TextLength : lineEnd) - lineStart);
		}

		// Inserts at a position; a selection after it moves with the text, as Scintilla's
		public override void InsertText(PositionInfo pi, string text)
		{
			text = Lines(text);
			int index = IndexFromPosition(pi);
			Reconcile();
			// Example: anchor 10, caret 12, inserting "abc" at 5 gives 13 and 15. An end exactly
			// at the insertion index does not move.
			int selectionAnchor = anchor > index ? anchor + text.Length : anchor;
			int selectionCaret = caret > index ? caret + text.Length : caret;
			holdCaret = true;
			try
			{
				box.Select(index, 0);
				box.SelectedText = text;
			}
			finally
			{
				holdCaret = false;
			}
			SetSelection(selectionAnchor, selectionCaret);
		}

		public override void DeleteText(PositionInfo pi, int length)
		{
			int index = IndexFromPosition(pi);
			// A length past the text is cut at its end.
			box.Select(index, Clamp(index + length) - index);
			box.SelectedText = "";
		}

		// Replaces the selection and returns the length of the replacement
		public override int ReplaceText(string text)
		{
			text = Lines(text);
			// Replaces what the box has selected, or inserts at the caret when nothing is. Returns
			// the normalised length, e.g. 3 for "a\r\nb".
			box.SelectedText = text;
			return text.Length;
		}

		public override void InsertTextAndPosition(PositionInfo pi, string strText, int posOffset)
		{
			// The index is taken before inserting, so posOffset counts from where the text starts.
			// Inserting at 20 with offset 3 puts the caret at 23.
			int index = IndexFromPosition(pi);
			InsertText(pi, strText);
			CurrentPositionIndex = index + posOffset;
		}

		// The start and end tags as given, the caret between them
		public override void InsertElement(PositionInfo pi, string startTag, string endTag)
		{
			startTag = Lines(startTag);
			// The caret lands right after the start tag, before the optional "\n".
			InsertTextAndPosition(pi, startTag + (EndElementOnNewLine ? "\n" : "") + endTag, startTag.Length);
		}

		// The tags made from the element texts: "<" + startElement + ">" and "</" + endElement + ">"
		public override void InsertElementText(PositionInfo pi, string startElement, string endElement)
		{
			// For example, "p" and "p" give "<p></p>" with the caret between the tags.
			InsertElement(pi, "<" + startElement + ">", "</" + endElement + ">");
		}

		public override PositionInfo PositionFromPoint(Point pt)
		{
			return PositionFromIndex(box.GetCharIndexFromPosition(pt));
		}

		public override Point PointFromPosition(PositionInfo pi)
		{
			return box.GetPositionFromCharIndex(IndexFromPosition(pi));
		}

		private static bool IsNameChar(char ch)
		{
			// ':' counts as a name character, so a prefixed name is read as one run, which
			// NameSections then splits.
			return char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' || ch == '.' || ch == ':';
		}

		private static int After(string text, int from, string terminator)
		{
			int at = text.IndexOf(terminator, from, StringComparison.Ordinal);
			// Returns the index just past the terminator, or the end of the text when there is
			// none, so an unclosed comment takes the rest.
			return at < 0 ? text.Length : at + terminator.Length;
		}

		private static int Fill(SectionType[] sections, int from, int to, SectionType type)
		{
			for (int i = from; i < to; i++)
			{
				sections[i] = type;
			}
			return to;
		}

		// A name; a prefix up to its ':' is a namespace
		private static int NameSections(string text, int from, SectionType[] sections, SectionType type)
		{
			int end = from;
			while (end < text.Length && IsNameChar(text[end]))
			{
				end++;
			}
			// For "xs:element" at 0, end is 10 and the last ':' is at 2, so "xs:" is Namespace and
			// "element" is the given type. With no ':', -1 + 1 falls below from and Max restores
			// it, so the whole run is the type.
			int prefixEnd = end > from ? Math.Max(text.LastIndexOf(':', end - 1, end - from) + 1, from) : from;
			Fill(sections, from, prefixEnd, SectionType.Namespace);
			return Fill(sections, prefixEnd, end, type);
		}

		// A tag from its '<': its punctuation, white space and name are the element
		private static int TagSections(string text, int from, SectionType[] sections)
		{
			// Marks the "<" or "</" as Element.
			int i = Fill(sections, from, text.Length > from + 1 && text[from + 1] == '/' ? from + 2 : from + 1, SectionType.Element);
			i = NameSections(text, i, sections, SectionType.Element);
			// The tag stops at '>' or at a new '<', so an unclosed tag ends where the next one
			// begins.
			while (i < text.Length && text[i] != '>' && text[i] != '<')
			{
				char ch = text[i];
				if (ch == '"' || ch == '\'')
				{
					int close = text.IndexOf(ch, i + 1);
					// A quoted value runs to its matching quote, even past a '>', or to the end of
					// the text when unclosed.
					i = Fill(sections, i, close < 0 ? text.Length : close + 1, SectionType.AttributeValue);
				}
				else if (IsNameChar(ch))
				{
					i = NameSections(text, i, sections, SectionType.Attribute);
				}
				else
				{
					// White space, '=', '/' and any other character inside the tag are Element.
					sections[i++] = SectionType.Element;
				}
			}
			// The '>' is included. A '<' is not consumed, so the main loop starts a new tag there.
			return i < text.Length && text[i] == '>' ? Fill(sections, i, i + 1, SectionType.Element) : i;
		}

		// The section type of every character, as an XML lexer styles it
		private static SectionType[] Sections(string text)
		{
			SectionType[] sections = new SectionType[text.Length];
			int i = 0;
			while (i < text.Length)
			{
				// The order matters: "<!--" and "<![CDATA[" are tested before the general "<!",
				// and all of them before a plain '<'.
				if (string.CompareOrdinal(text, i, "<!--", 0, 4) == 0)
				{
					// The search starts after "<!--", so "<!-->" is not closed by its own dashes.
					i = Fill(sections, i, After(text, i + 4, "-->"), SectionType.Comment);
				}
				else if (string.CompareOrdinal(text, i, "<![CDATA[", 0, 9) == 0)
				{
					i = Fill(sections, i, After(text, i, "]]>"), SectionType.Code);
				}
				else if (string.CompareOrdinal(text, i, "<?", 0, 2) == 0)
				{
					i = Fill(sections, i, After(text, i, "?>"), SectionType.Code);
				}
				else if (string.CompareOrdinal(text, i, "<!", 0, 2) == 0)
				{
					i = Fill(sections, i, After(text, i, ">"), SectionType.Type);
				}
				else if (text[i] == '<')
				{
					i = TagSections(text, i, sections);
				}
				else if (text[i] == '&' && text.IndexOf(';', i) > i)
				{
					int end = i + 1;
					while (end < text.Length && (IsNameChar(text[end]) || text[end] == '#'))
					{
						end++;
					}
					i = Fill(sections, i, end < text.Length && text[end] == ';' ? end + 1 : i + 1, end < text.Length && text[end] == ';' ? SectionType.SpecialChar : SectionType.Default);
				}
				else
				{
					sections[i++] = SectionType.Default;
				}
			}
			return sections;
		}

		public override SectionType NodeTypeFromIndex(int index)
		{
			string text = box.Text;
			// Lexes the whole text on each call; an index outside the text gives None.
			return index < 0 || index >= text.Length ? SectionType.None : Sections(text)[index];
		}

		// The run of one section type around a position: an attribute value without its quotes, a name
		// without the tag's punctuation, other text without surrounding white space
		public override string ValueFromPosition(PositionInfo pi)
		{
			string text = box.Text;
			int index = IndexFromPosition(pi);
			if (index >= text.Length)
			{
				return "";
			}
			SectionType[] sections = Sections(text);
			int start = index;
			int end = index;
			// Grows both ways while the section type matches the type at index.
			while (start > 0 && sections[start - 1] == sections[index])
			{
				start--;
			}
			while (end < text.Length && sections[end] == sections[index])
			{
				end++;
			}
			string value = text.Substring(start, end - start);
			switch (sections[index])
			{
			case SectionType.AttributeValue:
				return value.Trim('"', '\'');
			case SectionType.Element:
			case SectionType.Namespace:
				return value.Trim('<', '/', '>', '=', ':', ' ', '\t', '\n');
			default:
				return value.Trim();
			}
		}

		// The nearest element still open before a position; "" when none. Tags finished before it count.
		public override string GetParentElementName(PositionInfo pi)
		{
			string text = box.Text;
			int index = IndexFromPosition(pi);
			SectionType[] sections = Sections(text);
			ArrayList open = new ArrayList();
			for (int i = 0; i < index; i++)
			{
				// Only a '<' the lexer marked as Element starts a tag, so '<' inside comments,
				// CDATA or values is skipped.
				if (text[i] != '<' || sections[i] != SectionType.Element)
				{
					continue;
				}
				int close = i + 1;
				// Finds the tag's '>' or the '<' that cuts it off, counting only Element
				// characters, so a '>' in a quoted value does not end it.
				while (close < text.Length && !(sections[close] == SectionType.Element && (text[close] == '>' || text[close] == '<')))
				{
					close++;
				}
				// Tags not finished before the position, or cut off by '<', are ignored. The '>'
				// at close also stops the name loop below.
				if (close >= index || text[close] != '>')
				{
					continue;
				}
				bool endTag = text[i + 1] == '/';
				int nameEnd = endTag ? i + 2 : i + 1;
				while (IsNameChar(text[nameEnd]))
				{
					nameEnd++;
				}
				string name = text.Substring(endTag ? i + 2 : i + 1, nameEnd - (endTag ? i + 2 : i + 1));
				if (endTag)
				{
					// An end tag closes its latest matching open element and everything opened
					// after it; an unmatched one is ignored. "<a><b></a>" leaves nothing open.
					int at = open.LastIndexOf(name);
					if (at >= 0)
					{
						open.RemoveRange(at, open.Count - at);
					}
				}
				else if (text[close - 1] != '/')
				{
					open.Add(name);
				}
			}
			return open.Count > 0 ? (string)open[open.Count - 1] : "";
		}

		private static bool IsWordChar(string text, int index)
		{
			return index >= 0 && index < text.Length && (char.IsLetterOrDigit(text[index]) || text[index] == '_');
		}

		// Searches from startFrom towards end (backwards when end is before it); the match lies between them
		public override bool FindText(string findWhat, int startFrom, int end, bool matchWholdWord, bool matchCase, bool setSelection)
		{
			string text = box.Text;
			if (string.IsNullOrEmpty(findWhat))
			{
				return false;
			}
			int low = Clamp(Math.Min(startFrom, end));
			int high = Clamp(Math.Max(startFrom, end));
			int step = end < startFrom ? -1 : 1;
			StringComparison comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			// Forward search starts at low. Backward search starts at the last start that fits
			// before high; with high 10 and a two-character word, that is 8, moving down.
			for (int at = step > 0 ? low : high - findWhat.Length; at >= low && at + findWhat.Length <= high; at += step)
			{
				// For a whole word, the characters on each side of the match must not be letters,
				// digits or '_'.
				if (string.Compare(text, at, findWhat, 0, findWhat.Length, comparison) == 0 && (!matchWholdWord || (!IsWordChar(text, at - 1) && !IsWordChar(text, at + findWhat.Length))))
				{
					if (setSelection)
					{
						SetSelection(at, at + findWhat.Length);
					}
					return true;
				}
			}
			return false;
		}

		public override bool FindNext(string findWhat, bool matchWholdWord, bool matchCase)
		{
			// Starts after the selection, so the current match is not found again.
			return FindText(findWhat, box.SelectionStart + box.SelectionLength, box.TextLength, matchWholdWord, matchCase, true);
		}

		public override bool FindPrev(string findWhat, bool matchWholdWord, bool matchCase)
		{
			return FindText(findWhat, box.SelectionStart, 0, matchWholdWord, matchCase, true);
		}

		// Formats a range without changing the text, the selection or the caret
		private void Format(int index, int length, Color colour, FontStyle style)
		{
			// The selection is saved because Select below moves it to the range being coloured.
			Reconcile();
			int selectionAnchor = anchor;
			int selectionCaret = caret;
			formatting = true;
			try
			{
				box.Select(Clamp(index), Clamp(index + length) - Clamp(index));
				box.SelectionColor = colour;
				// One font per style, made once and disposed with the editor.
				if (!styleFonts.TryGetValue(style, out Font font))
				{
					styleFonts[style] = font = new Font(box.Font, style);
				}
				box.SelectionFont = font;
				// SetSelection's report is skipped while formatting is set, so colouring never
				// reports a caret move.
				SetSelection(selectionAnchor, selectionCaret);
			}
			finally
			{
				formatting = false;
			}
		}

		public override void MarkAsSyntaxError(PositionInfo pi, int length)
		{
			// The stored index is the position at marking time; later edits do not shift it.
			syntaxErrors.Add((IndexFromPosition(pi), length));
			Format(IndexFromPosition(pi), length, Color.Red, FontStyle.Underline);
		}

		public override void ClearSyntaxErrors()
		{
			syntaxErrors.Clear();
			// Resets the whole text to the box's ForeColor and regular style, not only the marked
			// ranges.
			Format(0, box.TextLength, box.ForeColor, FontStyle.Regular);
		}

		// The default editing menu on the right mouse button, as Scintilla's
		public override void UsePopUp(bool value)
		{
			box.ContextMenu = value ? popUp : null;
		}

		// After "</" completes the end tag of the element still open
		public override void AutoCompleteCheck()
		{
			PositionInfo position = CurrentPosition;
			// TextAtIndex clamps, so a caret at 0 or 1 yields fewer than two characters and no
			// match. For "<a>x</", the incomplete "</" does not count as a tag, "a" is open, and
			// "a>" is inserted with the caret after it.
			string name = TextAtIndex(CurrentPositionIndex - 2, 2) == "</" ? GetParentElementName(position) : "";
			if (name.Length > 0)
			{
				InsertTextAndPosition(position, name + ">", name.Length + 1);
			}
		}

		// The method call the caret is in, within the current expression (up to a tag or quote): a receiver
		// list gets the method's name and the index of the argument at the caret
		public override void GetCurrentMethodData(object receiver)
		{
			IList data = receiver as IList;
			if (data == null)
			{
				return;
			}
			data.Clear();
			string text = box.Text;
			int depth = 0;
			int argument = 0;
			// Walks back from the caret and stops at the start of the text or at <, >, " or '.
			for (int i = CurrentPositionIndex - 1; i >= 0 && "<>\"'".IndexOf(text[i]) < 0; i--)
			{
				// A ')' opens a nested call to skip over; commas count only at depth 0.
				if (text[i] == ')')
				{
					depth++;
				}
				else if (text[i] == ',' && depth == 0)
				{
					argument++;
				}
				else if (text[i] == '(' && depth-- == 0)
				{
					int nameStart = i;
					// The name takes in dots: "Math.Max(1, " with the caret at the end gives
					// "Math.Max" and argument 1.
					while (IsWordChar(text, nameStart - 1) || (nameStart > 0 && text[nameStart - 1] == '.'))
					{
						nameStart--;
					}
					if (nameStart < i)
					{
						data.Add(text.Substring(nameStart, i - nameStart));
						data.Add(argument);
						return;
					}
					// A '(' with no name before it is a grouping parenthesis; the counts restart
					// and the walk goes outward.
					depth = 0;
					argument = 0;
				}
			}
		}

		// A printed character goes in place of the selection; unless a CharAdded handler takes it, the
		// end tag is completed
		private void BoxKeyPress(object sender, KeyPressEventArgs e)
		{
			// Control characters such as Backspace, Enter and Tab are left to the box.
			if (char.IsControl(e.KeyChar))
			{
				return;
			}
			// Marked handled so the box does not insert the character a second time.
			e.Handled = true;
			ReplaceText(e.KeyChar.ToString());
			if (!OnCharAdded(e.KeyChar))
			{
				AutoCompleteCheck();
			}
		}

		private void BoxMouseMove(object sender, MouseEventArgs e)
		{
			// A MouseMove at the same point while waiting or dwelling does not restart the wait.
			if (e.Location == mousePoint && (dwelling || dwellTimer.Enabled))
			{
				return;
			}
			mousePoint = e.Location;
			EndDwell();
			dwellTimer.Start();
		}

		private void EndDwell()
		{
			dwellTimer.Stop();
			if (dwelling)
			{
				dwelling = false;
				OnDwellEnd();
			}
		}

		protected override void OnDataChanged()
		{
			DataChanged?.Invoke(this, EventArgs.Empty);
		}

		protected override bool OnCharAdded(char ch)
		{
			// With no handler this returns false, so autocompletion runs.
			return CharAdded != null && CharAdded(this, ch);
		}

		protected override bool OnEditorKeyPressed(KeyEventArgs eventArgs)
		{
			return EditorKeyPressed != null && EditorKeyPressed(this, eventArgs);
		}

		protected override void OnCaretPositionChanged(PositionInfo pi)
		{
			CaretPositionChanged?.Invoke(this, pi);
		}

		protected override void OnDwellStart(PositionInfo pi)
		{
			DwellStart?.Invoke(this, pi);
		}

		protected override void OnDwellEnd()
		{
			DwellEnd?.Invoke(this);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			// Focus is passed on to the inner box, which does the editing.
			box.Focus();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				dwellTimer.Dispose();
				popUp.Dispose();
				// The cached style fonts belong to the editor and are disposed here.
				foreach (Font font in styleFonts.Values)
				{
					font.Dispose();
				}
			}
			base.Dispose(disposing);
		}
	}
}
