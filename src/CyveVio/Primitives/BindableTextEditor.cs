/*
 * An AvalonEdit editor that exposes its text as the bindable dependency property BindableText and
 * keeps the two in step in both directions. Highlighting comes from an embedded XSHD resource,
 * which is loaded once per process and shared by every instance. Ctrl+Up and Ctrl+Down scroll by
 * one line, and Ctrl+Shift+Z is added as a second key for Redo. Helper methods convert between
 * zero-based line indexes and character offsets.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

namespace CyveVio.Primitives
{
	public class BindableTextEditor : TextEditor
	{
		static BindableTextEditor()
		{
			FennelinHighlighting = LoadFennelinHighlighting();
			// The coerce callback turns a null value into an empty string, so Text is never set to
			// null through the binding.
			BindableTextProperty = DependencyProperty.Register(
				"BindableText",
				typeof(String),
				typeof(BindableTextEditor),
				new UIPropertyMetadata(String.Empty, BindableTextChangedShim, BindableTextCoerce));
		}

		public String BindableText
		{
			get { return (String)GetValue(BindableTextProperty); }
			set { SetValue(BindableTextProperty, value); }
		}

		public static readonly DependencyProperty BindableTextProperty;

		private static void BindableTextChangedShim(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var editor = (BindableTextEditor)d;
			editor.OnBindableTextChanged();
		}

		public BindableTextEditor()
		{
			// Shares the single definition loaded in the static constructor.
			SyntaxHighlighting = FennelinHighlighting;

			var options = Options;
			options.AllowScrollBelowDocument = true;
			options.ConvertTabsToSpaces = true;

			var commands = TextArea.CommandBindings;
			commands.Add(new CommandBinding(ComponentCommands.MoveUp, MoveUpExecuted));
			commands.Add(new CommandBinding(ComponentCommands.MoveDown, MoveDownExecuted, MoveDownCanExecute));

			var inputs = TextArea.InputBindings;
			inputs.Add(new KeyBinding(ComponentCommands.MoveUp, Key.Up, ModifierKeys.Control));
			inputs.Add(new KeyBinding(ComponentCommands.MoveDown, Key.Down, ModifierKeys.Control));
			inputs.Add(new KeyBinding(ApplicationCommands.Redo, Key.Z, ModifierKeys.Control | ModifierKeys.Shift));
		}

		public String GetLineText(Int32 lineIndex)
		{
			// Document.Lines is a zero-based list, so index 0 is the first line.
			var line = Document.Lines[lineIndex];
			return Document.GetText(line);
		}

		public Int32 GetCharacterIndexFromLineIndex(Int32 lineIndex)
		{
			var line = Document.Lines[lineIndex];
			return line.Offset;
		}

		public Int32 GetLineIndexFromCharacterIndex(Int32 charIndex)
		{
			var line = Document.GetLineByOffset(charIndex);
			return line.LineNumber - 1;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			var scrollViewer = Template.FindName("PART_ScrollViewer", this) as ScrollViewer;
			if(scrollViewer.HasValue())
			{
				scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
			}
		}

		private static Object BindableTextCoerce(DependencyObject d, Object value)
		{
			return value ?? "";
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);

			if(!IsReadOnly)
			{
				// A read-only editor does not push its text back, so the bound source is only
				// written by user edits.
				BindableText = Text;
			}
		}

		private void OnBindableTextChanged()
		{
			var text = BindableText;
			// The comparison stops the loop: setting Text raises OnTextChanged, which writes back
			// the same string, and this check then finds nothing to do.
			if(Text != text)
			{
				Text = text;
			}
		}

		private void MoveDownCanExecute(Object sender, CanExecuteRoutedEventArgs e)
		{
			var textView = TextArea.TextView;
			var lastVisual = textView.VisualLines.Last();
			var lastLine = lastVisual.LastDocumentLine;
			var last = Document.Lines.Last();
			// Scrolling down is offered while the view is scrolled at all or while the last
			// document line is not yet visible.
			if(textView.VerticalOffset != 0 || lastLine != last)
			{
				e.CanExecute = true;
			}
		}

		private void MoveDownExecuted(Object sender, ExecutedRoutedEventArgs e)
		{
			LineDown();
		}

		private void MoveUpExecuted(Object sender, ExecutedRoutedEventArgs e)
		{
			LineUp();
		}

		private static IHighlightingDefinition LoadFennelinHighlighting()
		{
			// The resource name must match the embedded file's namespace and path, or no stream is
			// found.
			using(var stream = typeof(BindableTextEditor).Assembly.GetManifestResourceStream("CyveVio.Properties.Fennelin.xshd"))
			using(var reader = new XmlTextReader(stream))
			{
				var xshd = HighlightingLoader.LoadXshd(reader);
				return HighlightingLoader.Load(xshd, null);
			}
		}

		private static readonly IHighlightingDefinition FennelinHighlighting;
	}
}
