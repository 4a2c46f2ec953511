/*
 * Tests the rename window end to end. Each test builds a Form1 over a fresh temporary folder with
 * empty saved history, drops real files through the form's drag-and-drop handler, sets the
 * expression boxes and check boxes, then reads back the rows, the tooltip, the buttons and the
 * files on disk. Private controls and handlers are reached by reflection through Get and Call, so
 * the tests depend on those field and method names. Settings.Default is shared between tests: the
 * constructor clears both histories, and the closing tests reload it to see what the form saved.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NameTwister;
using NameTwister.Properties;
using Xunit;

/**
 * The jobs of the rename window, each through Form1 as Program builds it, on files made in a
 * temporary folder and dropped through Form1's own drag-and-drop handler.
 */
public class Form1Tests : IDisposable
{
	/// <summary>
	/// A random name under the temp path, so every test instance works in its own folder.
	/// </summary>
	readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
	Form1 _form;

	public Form1Tests()
	{
		// Created up front so Dispose can delete it even in tests that make no files.
		Directory.CreateDirectory(_dir);
		// No history from earlier runs
		Settings.Default.HistorySource = new StringCollection();
		Settings.Default.HistoryTarget = new StringCollection();
		// Built only after the history is cleared, because the boxes take their items from the
		// settings when the form is constructed.
		_form = new Form1();
		// Shown so its controls can take the focus, which Type relies on.
		_form.Show();
	}

	public void Dispose()
	{
		_form.Dispose();
		// Recursive, so sub-folders made through Make go too.
		Directory.Delete(_dir, true);
	}

	T Get<T>(string field)
	{
		// A wrong field name makes GetField return null and this line throw.
		return (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form);
	}

	void Call(string method, params object[] args)
	{
		// DeclaredOnly limits the search to Form1's own methods, so "OnDragDrop" finds the form's
		// two-argument handler instead of also matching the inherited Control method, which would
		// make the lookup ambiguous.
		typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).Invoke(_form, args);
	}

	ListView Files { get { return Get<ListView>("_lstFiles"); } }
	ComboBox Source { get { return Get<ComboBox>("_cboxSource"); } }
	ComboBox Target { get { return Get<ComboBox>("_cboxTarget"); } }
	Button Apply { get { return Get<Button>("_btnApply"); } }
	Button OK { get { return Get<Button>("_btnOK"); } }
	/// <summary>
	/// The status counts are read as the tooltip attached to the file list.
	/// </summary>
	string ToolTip { get { return Get<ToolTip>("_toolTip1").GetToolTip(Files); } }

	string Make(string name)
	{
		string path = Path.Combine(_dir, name);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		// Each file holds its own relative name, so reading a renamed file shows which original
		// moved there, such as z.txt holding "a.txt".
		File.WriteAllText(path, name);
		return path;
	}

	DragEventArgs Drag(string[] paths)
	{
		// Drop data with zero key state and position; all effects are allowed and none is chosen
		// yet, so the effect picked by OnDragEnter can be read back.
		return new DragEventArgs(new DataObject(DataFormats.FileDrop, paths), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
	}

	void Drop(params string[] paths)
	{
		Call("OnDragDrop", _form, Drag(paths));
	}

	void Preview(string source, string target)
	{
		Target.Text = target;
		Source.Text = source;
	}

	/** Types into an expression box and moves the focus away, as a user leaving the box */
	void Type(ComboBox box, string text)
	{
		box.Focus();
		// Lets the focus messages be handled before the text changes.
		Application.DoEvents();
		box.Text = text;
		Files.Focus();
		// Leaving the box makes it validate, which is where typed text enters its history.
		Application.DoEvents();
	}

	/** Current name, future name and colour of the row of a file */
	string Row(string currentName)
	{
		// Single fails the test if no row, or more than one row, has that name.
		ListViewItem item = Files.Items.Cast<ListViewItem>().Single(i => i.SubItems[0].Text == currentName);
		// For example "aNb1.txt WindowText"; the colour name is Red or Gray for highlighted or
		// unchanged rows.
		return item.SubItems[1].Text + " " + item.ForeColor.Name;
	}

	string[] CurrentNames()
	{
		return Files.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text).ToArray();
	}

	[Fact]
	public void StartShowsVersionTitleAndSavedHistory()
	{
		_form.Dispose();
		Settings.Default.HistorySource = new StringCollection { "new", "old" };
		Settings.Default.HistoryTarget = new StringCollection { "t" };
		_form = new Form1();

		Assert.Equal("Name Twister 1.0.0 by Name Twister developers", _form.Text);
		Assert.Equal(new object[] { "new", "old" }, Source.Items.Cast<object>());
		Assert.Equal(new object[] { "t" }, Target.Items.Cast<object>());
	}

	[Fact]
	public void AddFilesListsFolderTreeOnceAndGatesButtons()
	{
		string top = Make("a.txt");
		Make(Path.Combine("sub", "b.txt"));
		// Dragging a folder is offered as a copy.
		DragEventArgs enter = Drag(new[] { _dir });
		Call("OnDragEnter", _form, enter);
		Assert.Equal(DragDropEffects.Copy, enter.Effect);

		Drop(_dir);
		// The file and the folder are already listed, so this second drop adds no rows.
		Drop(top, _dir);

		Assert.Equal(new[] { "a.txt", "b.txt" }, CurrentNames());
		// A file from a sub-folder keeps that sub-folder in its third column.
		Assert.Equal(Path.Combine(_dir, "sub"), Files.Items[1].SubItems[2].Text);
		Assert.Equal("2 files: 0 will be renamed, 2 names will not change, 0 conflicts", ToolTip);
		// With empty expressions every name stays the same, and Apply stays off until a source
		// expression is entered.
		Assert.False(Apply.Enabled);
		Source.Text = "a";
		Assert.True(Apply.Enabled && OK.Enabled);
	}

	[Fact]
	public void PreviewFillsFutureNamesColoursAndCounts()
	{
		Drop(Make("a1b1.txt"), Make("c.txt"));

		// Only the first digit is replaced until Replace all is checked; c.txt has no digit and
		// turns grey.
		Preview("\\d", "N");
		Assert.Equal("aNb1.txt WindowText", Row("a1b1.txt"));
		Assert.Equal("c.txt Gray", Row("c.txt"));
		Assert.Equal("2 files: 1 will be renamed, 1 names will not change, 0 conflicts", ToolTip);

		Get<CheckBox>("_chkReplaceAll").Checked = true;
		Assert.Equal("aNbN.txt WindowText", Row("a1b1.txt"));

		// Matching ignores case by default, so "A" matches the leading "a" until Case sensitive is
		// checked.
		Preview("A", "x");
		Assert.Equal("x1b1.txt WindowText", Row("a1b1.txt"));
		Get<CheckBox>("_chkCaseSensitive").Checked = true;
		Assert.Equal("a1b1.txt Gray", Row("a1b1.txt"));
	}

	[Fact]
	public void SequenceNumbersFillFirstRunOfHashes()
	{
		Drop(Make("p1.jpg"), Make("p2.jpg"), Make("q.jpg"));
		Preview("^p\\d", "IMG_###-#");
		Assert.Equal("IMG_###-#.jpg WindowText", Row("p1.jpg"));

		// Starting at 7, the first run "###" becomes "007", padded to the run's length, and the
		// next row gets "008"; the lone "#" after it stays literal.
		Get<NumericUpDown>("_txtSequence").Value = 7;
		Get<CheckBox>("_chkSequence").Checked = true;
		Assert.Equal("IMG_007-#.jpg WindowText", Row("p1.jpg"));
		Assert.Equal("IMG_008-#.jpg WindowText", Row("p2.jpg"));
		Assert.Equal("q.jpg Gray", Row("q.jpg"));
	}

	[Fact]
	public void ConflictsOnDiskAndBetweenRowsTurnRedAndAreNotRenamed()
	{
		Make("x.txt");
		Drop(Make("a.txt"), Make("b.txt"), Make("c.txt"));

		// x.txt exists on disk without being listed, so the row turns red and counts as a
		// conflict.
		Preview("^a", "x");
		Assert.Equal("x.txt Red", Row("a.txt"));
		Assert.Equal("3 files: 0 will be renamed, 2 names will not change, 1 conflicts", ToolTip);

		// All three rows want z.txt; the first keeps it and the later two turn red.
		Preview("^.", "z");
		Assert.Equal("z.txt WindowText", Row("a.txt"));
		Assert.Equal("z.txt Red", Row("b.txt"));
		Assert.Equal("z.txt Red", Row("c.txt"));
		Assert.Equal("3 files: 1 will be renamed, 0 names will not change, 2 conflicts", ToolTip);

		Apply.PerformClick();
		Assert.True(File.Exists(Path.Combine(_dir, "b.txt")) && File.Exists(Path.Combine(_dir, "c.txt")));
		// Only the first row was renamed.
		Assert.Equal("a.txt", File.ReadAllText(Path.Combine(_dir, "z.txt")));
	}

	[Fact]
	public void InvalidExpressionsShowErrorOrDisableButtons()
	{
		Drop(Make("a.txt"));
		TextBox status = Get<TextBox>("_txtStatus");

		// An unbalanced group is an invalid pattern and shows a status message; a valid one clears
		// it.
		Preview("(", "x");
		Assert.NotEqual(string.Empty, status.Text);
		Preview("a", "x");
		Assert.Equal(string.Empty, status.Text);

		// A trailing backslash in either box turns off both buttons.
		Preview("a\\", "x");
		Assert.False(Apply.Enabled || OK.Enabled);
		Preview("a", "x\\");
		Assert.False(Apply.Enabled || OK.Enabled);
	}

	[Fact]
	public void ApplyRenamesOnDiskAndGreysRows()
	{
		Drop(Make("a1.txt"), Make("b.txt"));
		Preview("\\d", "_");

		Apply.PerformClick();

		Assert.Equal("a1.txt", File.ReadAllText(Path.Combine(_dir, "a_.txt")));
		Assert.False(File.Exists(Path.Combine(_dir, "a1.txt")));
		Assert.Equal("a_.txt Gray", Row("a_.txt"));
		Assert.Equal("2 files: 0 will be renamed, 2 names will not change, 0 conflicts", ToolTip);
	}

	[Fact]
	public void ApplyLeavesFileWhenTargetAppearsOrRenameFails()
	{
		Drop(Make("a.txt"), Make("b.txt"));
		Preview("^a", "x");
		// The target appears after the preview, so Apply checks again and turns the row red
		// instead of moving the file.
		Make("x.txt");
		Apply.PerformClick();
		Assert.Equal("x.txt Red", Row("a.txt"));

		// The move into a folder that does not exist fails, so the file and its row keep their old
		// name.
		Preview("^b", Path.Combine("missing", "b"));
		Apply.PerformClick();
		Assert.Equal("b.txt", File.ReadAllText(Path.Combine(_dir, "b.txt")));
		Assert.Contains("b.txt", CurrentNames());
	}

	[Fact]
	public void OkAppliesAndClosesSavingHistory()
	{
		Drop(Make("a.txt"));
		Type(Source, "a");
		Target.Text = "b";

		OK.PerformClick();

		Assert.True(_form.IsDisposed);
		Assert.True(File.Exists(Path.Combine(_dir, "b.txt")));
		// Reload rereads the stored settings, showing that closing saved the history rather than
		// only holding it in memory.
		Settings.Default.Reload();
		Assert.Equal(new[] { "a" }, Settings.Default.HistorySource.Cast<string>());
	}

	[Fact]
	public void CancelClosesWithoutRenamingSavingHistory()
	{
		Drop(Make("a.txt"));
		Source.Text = "a";
		Type(Target, "b");

		Get<Button>("_btnCancel").PerformClick();

		Assert.True(_form.IsDisposed);
		Assert.True(File.Exists(Path.Combine(_dir, "a.txt")));
		Settings.Default.Reload();
		Assert.Equal(new[] { "b" }, Settings.Default.HistoryTarget.Cast<string>());
	}

	[Fact]
	public void ListKeysSelectAllAndDeleteKeepingSelectionPlace()
	{
		Drop(Make("a"), Make("b"), Make("c"), Make("d"));

		Call("_lstFiles_KeyDown", Files, new KeyEventArgs(Keys.Control | Keys.A));
		Assert.Equal(4, Files.SelectedItems.Count);

		Files.SelectedItems.Clear();
		Files.Items[1].Selected = true;
		// Deleting the second row selects the row that moved into its place.
		Call("_lstFiles_KeyDown", Files, new KeyEventArgs(Keys.Delete));
		Assert.Equal(new[] { "a", "c", "d" }, CurrentNames());
		Assert.Equal("c", Files.SelectedItems.Cast<ListViewItem>().Single().Text);

		Files.SelectedItems.Clear();
		Files.Items[2].Selected = true;
		// Deleting the last row selects the new last row.
		Call("_lstFiles_KeyDown", Files, new KeyEventArgs(Keys.Delete));
		Assert.Equal("c", Files.SelectedItems.Cast<ListViewItem>().Single().Text);
	}

	[Fact]
	public void HistoryKeepsNewestFirstWithoutRepeatsAndForgetsDeleted()
	{
		Type(Source, "x");
		Type(Source, "y");
		// Typing x again adds no second entry.
		Type(Source, "x");
		Assert.Equal(new object[] { "y", "x" }, Source.Items.Cast<object>());

		Source.DroppedDown = true;
		Source.SelectedItem = "y";
		// Delete with the drop-down open removes the selected entry; OnKeyDown is protected, so it
		// is invoked by reflection.
		typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Source, new object[] { new KeyEventArgs(Keys.Delete) });
		Source.DroppedDown = false;
		Source.Text = "x";
		_form.Close();

		Settings.Default.Reload();
		Assert.Equal(new[] { "x" }, Settings.Default.HistorySource.Cast<string>());

		// A box with no history loaded still records what was typed
		using (welnovio.ComboBoxHistory unloaded = new welnovio.ComboBoxHistory()) {
			unloaded.Text = "z";
			// Validation is run directly on a box whose history was never loaded.
			unloaded.OnValidated(unloaded, EventArgs.Empty);
			Assert.Equal(new object[] { "z" }, unloaded.Items.Cast<object>());
		}
	}
}
