/*
 * Tests drive a WinForms form that stores one integer HackFlags value under a LocalMachine key,
 * clicking its controls by name and checking both the registry and the message boxes that open.
 * The static constructor points Mono's registry at a fresh temp folder before any test runs, and
 * each test's constructor deletes the service key so every test starts with nothing stored. Press
 * runs an action while a timer answers the modal boxes it opens, so the test is not blocked, and
 * Dispose closes any form a test left open.
 */
namespace HackFlagController.Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Windows.Forms;
	using Microsoft.Win32;
	using Xunit;

	public class MainFormTests : IDisposable
	{
		private const string KeyPath = @"SYSTEM\CurrentControlSet\Services\P3\Parameters";
		/// <summary>
		/// Expected record from Press for the unsaved-changes box: its caption, then its Yes, No
		/// and Cancel button texts.
		/// </summary>
		private const string Question = "HackFlags簡易設定ツール Yes No Cancel";
		private const string Notice = "HackFlags簡易設定ツール OK";

		private MainForm form;

		static MainFormTests()
		{
			// Mono keeps LocalMachine under this folder, so no test touches the machine's own store.
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", dir);
		}

		public MainFormTests()
		{
			// Passing false means an absent key, as on the first test, raises no exception.
			Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Services\P3", false);
		}

		// A form left to the finalizer would ask about unsaved changes there, and the test host
		// would never exit: every form is disposed here with its boxes answered.
		public void Dispose()
		{
			if (form != null && !form.IsDisposed) {
				Press(form.Dispose, DialogResult.No);
			}
		}

		private static void Store(int value)
		{
			Registry.LocalMachine.CreateSubKey(KeyPath).SetValue("HackFlags", value);
		}

		private static object Stored()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath);
			// Null means either a missing key or a missing value, so tests that must tell these
			// apart also call OpenSubKey.
			return key == null ? null : key.GetValue("HackFlags");
		}

		private void Start()
		{
			form = new MainForm();
			// Show returns at once, so the test keeps running while the form stays open.
			form.Show();
		}

		private void Check(string button)
		{
			((RadioButton)form.Controls[button]).PerformClick();
		}

		private Action Click(string button)
		{
			// Returned as an Action so that Press can run the click while its timer answers the
			// boxes it opens.
			return ((Button)form.Controls[button]).PerformClick;
		}

		// Runs act while a timer answers each message box that opens, in turn with the given
		// answers (OK once none is left), and returns each box's caption and buttons.
		private static List<string> Press(Action act, params DialogResult[] answers)
		{
			List<string> boxes = new List<string>();
			Timer timer = new Timer();
			timer.Interval = 50;
			// The tick runs on the UI thread inside the blocked box's own message loop, which is
			// why answering it releases act.
			timer.Tick += delegate {
				foreach (Form box in Application.OpenForms) {
					// Requiring DialogResult None skips a box that is answered but not yet closed,
					// so no box is recorded twice.
					if (box.Modal && box.DialogResult == DialogResult.None) {
						string seen = box.Text;
						foreach (Control button in box.Controls) {
							seen += " " + button.Text;
						}
						boxes.Add(seen);
						// With answers {Yes}, the first box gets Yes and later boxes get OK, as in
						// the exit test that sees three boxes.
						box.DialogResult = boxes.Count <= answers.Length ? answers[boxes.Count - 1] : DialogResult.OK;
						// Answers at most one box per tick.
						break;
					}
				}
			};
			timer.Start();
			try {
				act();
			} finally {
				// Disposing in finally stops the timer even when act throws.
				timer.Dispose();
			}
			return boxes;
		}

		[Theory]
		[InlineData(0, "flagButton0")]
		[InlineData(1, "flagButton1")]
		[InlineData(2, "flagButton2")]
		[InlineData(null, "flagNoneButton")]
		public void StartChecksTheStoredValue(int? stored, string button)
		{
			if (stored != null) {
				Store(stored.Value);
			}
			Start();
			Assert.True(((RadioButton)form.Controls[button]).Checked);
		}

		[Fact]
		public void ApplyWritesTheChoiceAndKeyDeleteRemovesIt()
		{
			Start();
			Check("flagButton2");
			Assert.Equal(new[] { Notice }, Press(Click("buttonAccept")));
			Assert.Equal(2, Stored());
			Check("flagNoneButton");
			Assert.Equal(new[] { Notice }, Press(Click("buttonAccept")));
			// Choosing none removes only the value and leaves the key in place.
			Assert.NotNull(Registry.LocalMachine.OpenSubKey(KeyPath));
			Assert.Null(Stored());
		}

		[Fact]
		public void KeyDeleteWithoutTheKeyRaisesNothing()
		{
			Start();
			Assert.Equal(new[] { Notice }, Press(Click("buttonAccept")));
			// With nothing stored, applying none still shows the notice and does not create the
			// key.
			Assert.Null(Registry.LocalMachine.OpenSubKey(KeyPath));
		}

		[Fact]
		public void ClosingTheWindowAnsweredNoLeavesTheRegistry()
		{
			Store(1);
			Start();
			Check("flagButton0");
			Assert.Equal(new[] { Question }, Press(form.Close, DialogResult.No));
			Assert.True(form.IsDisposed);
			Assert.Equal(1, Stored());
		}

		[Fact]
		public void ExitAnsweredCancelStaysOpenAndAnAppliedChangeTellsOfTheRestart()
		{
			Start();
			Check("flagButton1");
			Assert.Equal(new[] { Question }, Press(Click("buttonExit"), DialogResult.Cancel));
			Assert.False(form.IsDisposed);
			Assert.Null(Stored());
			Press(Click("buttonAccept"));
			// Nothing is unsaved now, so the only box is the restart notice.
			Assert.Equal(new[] { Notice }, Press(Click("buttonExit")));
			Assert.True(form.IsDisposed);
		}

		[Fact]
		public void ExitAnsweredYesSavesThenTellsOfTheRestart()
		{
			Start();
			Check("flagButton1");
			// Answering Yes is followed by two OK boxes with the same caption before the form
			// closes.
			Assert.Equal(new[] { Question, Notice, Notice }, Press(Click("buttonExit"), DialogResult.Yes));
			Assert.True(form.IsDisposed);
			Assert.Equal(1, Stored());
		}

		[Fact]
		public void ExitWithNothingChangedAsksNothing()
		{
			Store(2);
			Start();
			Assert.Empty(Press(Click("buttonExit")));
			Assert.True(form.IsDisposed);
		}

		[Fact]
		public void AboutOpensABoxCaptionedAbout()
		{
			Start();
			Assert.Equal(new[] { "About OK" }, Press(Click("buttonAbout")));
		}
	}
}
