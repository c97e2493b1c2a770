/*
 * Defines an abstract Windows Forms control for a text editing surface. Text can be read,
 * inserted, deleted, selected and searched either by a line/position pair or by a flat character
 * index, and it can be marked with syntax errors. Events report caret moves, typed characters,
 * dwell over text and key presses. Subclasses supply all of this. The base class itself only
 * routes every key to the control and runs a resource-release step before base disposal.
 */
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace Garrirel.Reporting.Design
{
	public abstract class EditorBase : Control
	{
		/// <summary>
		/// Pairs a line with a position inside that line. PositionFromIndex and IndexFromPosition
		/// convert between this form and the flat character index that other members take.
		/// </summary>
		public struct PositionInfo
		{
			public int Line;

			public int LinePosition;

			public PositionInfo(int lineParam, int linePositionParam)
			{
				Line = lineParam;
				LinePosition = linePositionParam;
			}
		}

		public delegate void CaretPositionChangedHandler(object sender, PositionInfo pi);

		public delegate bool CharAddedHandler(object sender, char ch);

		public delegate void DwellEndHandler(object sender);

		public delegate void DwellStartHandler(object sender, PositionInfo pi);

		public delegate bool EditorKeyPressedHandler(object sender, KeyEventArgs keyEventArgs);

		/// <summary>
		/// Stored as ushort, so None, the tenth member, has the value 9. NodeTypeFromIndex reports
		/// the section a character index falls in using these values.
		/// </summary>
		public enum SectionType : ushort
		{
			Element,
			Attribute,
			SpecialChar,
			AttributeValue,
			Type,
			Code,
			Default,
			Comment,
			Namespace,
			None
		}

		public abstract void MarkAsSyntaxError(PositionInfo pi, int length);

		public abstract void ClearSyntaxErrors();

		public abstract void UsePopUp(bool value);

		public abstract void InsertText(PositionInfo pi, string text);

		public abstract void DeleteText(PositionInfo pi, int length);

		public abstract void InsertElement(PositionInfo pi, string startTag, string endTag);

		public abstract int ReplaceText(string text);

		public abstract void SetSelection(int anchor, int position);

		public abstract PositionInfo PositionFromIndex(int index);

		public abstract int IndexFromPosition(PositionInfo pi);

		public abstract string TextAtPosition(PositionInfo pi, int length);

		public abstract string TextAtIndex(int index, int length);

		public abstract string TextAtLine(int line);

		/// <summary>
		/// Both accessors forward unchanged to Control.Text, so the inherited storage and
		/// TextChanged behaviour apply unless a subclass overrides this property again.
		/// </summary>
		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				base.Text = value;
			}
		}

		public abstract bool EndElementOnNewLine { get; set; }

		public abstract bool IsTextSelected { get; }

		public abstract int TextHeight { get; }

		public abstract PositionInfo CurrentPosition { get; set; }

		public abstract int CurrentPositionIndex { get; set; }

		public abstract string SelectedText { get; }

		public abstract int AnchorPositionIndex { get; }

		public abstract BorderStyle BorderStyle { get; set; }

		public abstract event EventHandler DataChanged;

		public abstract event CaretPositionChangedHandler CaretPositionChanged;

		public abstract event CharAddedHandler CharAdded;

		public abstract event DwellStartHandler DwellStart;

		public abstract event DwellEndHandler DwellEnd;

		public abstract event EditorKeyPressedHandler EditorKeyPressed;

		public abstract SectionType NodeTypeFromIndex(int index);

		public abstract string ValueFromPosition(PositionInfo pi);

		public abstract PositionInfo PositionFromPoint(Point pt);

		public abstract Point PointFromPosition(PositionInfo pi);

		public abstract string GetParentElementName(PositionInfo pi);

		/// <summary>
		/// startFrom and end are flat character indexes, the same kind that IndexFromPosition
		/// returns and SetSelection takes.
		/// </summary>
		public abstract bool FindText(string findWhat, int startFrom, int end, bool matchWholdWord, bool matchCase, bool setSelection);

		public abstract bool FindNext(string findWhat, bool matchWholdWord, bool matchCase);

		public abstract bool FindPrev(string findWhat, bool matchWholdWord, bool matchCase);

		public abstract void GetCurrentMethodData(object receiver);

		public abstract void InsertTextAndPosition(PositionInfo pi, string strText, int posOffset);

		public abstract void AutoCompleteCheck();

		public abstract void InsertElementText(PositionInfo pi, string startElement, string endElement);

		protected abstract void OnDataChanged();

		protected abstract bool OnCharAdded(char ch);

		protected abstract bool OnEditorKeyPressed(KeyEventArgs eventArgs);

		protected abstract void OnCaretPositionChanged(PositionInfo pi);

		protected abstract void OnDwellStart(PositionInfo pi);

		protected abstract void OnDwellEnd();

		/// <summary>
		/// These overrides only call the base implementation, so they add no behaviour of their own
		/// here.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);
		}

		protected override void WndProc(ref Message pMessage)
		{
			base.WndProc(ref pMessage);
		}

		/// <summary>
		/// Returning true for every key makes Tab, Enter, Escape and the arrow keys reach the
		/// control's own key handling, so the form does not consume them for focus moves or dialog
		/// buttons.
		/// </summary>
		protected override bool IsInputKey(Keys key)
		{
			return true;
		}

		protected override void OnSizeChanged(EventArgs pE)
		{
			base.OnSizeChanged(pE);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
		}

		protected override CreateParams CreateParams => base.CreateParams;

		/// <summary>
		/// Called only from Dispose when disposing is true, meaning an explicit Dispose call and
		/// not finalization.
		/// </summary>
		private void ReleaseResources()
		{
		}

		public EditorBase()
		{
		}

		/// <summary>
		/// The attribute lets corrupted-state exceptions reach this method's handlers. The finally
		/// block makes base.Dispose run even if ReleaseResources throws, so the window handle and
		/// base resources are still released.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing == true)
				{
					ReleaseResources();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
