/*
 * Drives Form1 through its private click handlers by reflection and checks the results in its
 * private fields. Each test gets a new Form1 and its own temporary breakpoint file, and Dispose
 * removes both. Click starts a WinForms timer before calling a handler. The timer ticks on the UI
 * thread, so it can answer the dialogs the handler opens while they wait. The timing checks rest
 * on the Audio clock, and the played segments are read from the "Play from" lines that Audio
 * writes to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX.AudioVideoPlayback;
using Xunit;

namespace TPM.Tests
{
	// Goes through Form1's own handlers as clicks would; a timer answers the dialogs they open.
	public class Form1Tests : IDisposable
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
		// A 3 s tone.
		static readonly string Mp3 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tone.mp3");

		Form1 form = new Form1();
		/// <summary>
		/// The GUID gives each test its own file name. Dispose deletes it, and File.Delete does not
		/// throw if the file was never written.
		/// </summary>
		string tpm = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tpm");

		public void Dispose()
		{
			form.Dispose();
			File.Delete(tpm);
		}

		T Field<T>(string name)
		{
			// GetField returns null for a wrong name, so a misspelt field fails here with a
			// NullReferenceException.
			return (T)typeof(Form1).GetField(name, Private).GetValue(form);
		}

		bool Enabled(params string[] controls)
		{
			return controls.All(name => Field<Control>(name).Enabled);
		}

		// Invokes a handler; the first `accepted` file dialogs it opens are accepted and later ones
		// cancelled, message boxes are answered OK. Returns the messages shown.
		List<string> Click(string handler, int accepted = int.MaxValue)
		{
			List<string> messages = new List<string>();
			HashSet<Form> answered = new HashSet<Form>();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 300;
			timer.Tick += delegate
			{
				// The open forms are copied first because closing one would change the collection
				// during the loop. The answered set keeps a form still open on the next 300 ms
				// tick from being handled twice.
				foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
				{
					if (f == form || !answered.Add(f))
						continue;
					FieldInfo text = f.GetType().GetField("msgbox_text", Private);
					if (text != null)
						messages.Add((string)text.GetValue(f));
					// A form with msgbox_text is always accepted. Any other form uses up
					// `accepted`, which is compared and then decremented. With accepted = 1, the
					// first such form is accepted and the second is closed.
					if (text != null || accepted-- > 0)
						((Button)f.AcceptButton).PerformClick();
					else
						f.Close();
				}
			};
			timer.Start();
			try
			{
				// Invoke passes null and EventArgs.Empty as the sender and arguments. A handler's
				// exception reaches the test wrapped in a TargetInvocationException.
				typeof(Form1).GetMethod(handler, Private).Invoke(form, new object[] { null, EventArgs.Empty });
			}
			finally
			{
				// Stopping in finally keeps this timer from answering dialogs opened by a later
				// Click.
				timer.Stop();
				timer.Dispose();
			}
			return messages;
		}

		List<string> OpenAudio()
		{
			Field<OpenFileDialog>("ofdOpenAudio").FileName = Mp3;
			return Click("btnOpen_Click");
		}

		List<string> OpenBoth(string points, int accepted = 2)
		{
			File.WriteAllText(tpm, points + "\n");
			Field<OpenFileDialog>("ofdOpenAudio").FileName = Mp3;
			Field<OpenFileDialog>("ofdOpenTPM").FileName = tpm;
			return Click("btnOpenBoth_Click", accepted);
		}

		/// <summary>
		/// Passes only if the position is unchanged over 200 ms, which is true when the clock is
		/// held or has reached the stop position.
		/// </summary>
		void AssertHalted(Audio track)
		{
			double position = track.CurrentPosition;
			Thread.Sleep(200);
			Assert.Equal(position, track.CurrentPosition);
		}

		[Fact]
		public void Step1_LoadsTrackAndEnablesStartAutoSetAndSlice()
		{
			Assert.Equal(new[] { "Step 1 done. " }, OpenAudio());
			// The 3 s tone must report a duration equal to 3 to two decimal places.
			Assert.Equal(3, Field<Audio>("aTrack").Duration, 2);
			Assert.True(Enabled("btnCut", "btnStartAuto", "txtSliceLength"));
		}

		[Fact]
		public void ManualBreakpoints_RiseWhilePlayingAndStartAgainDiscardsThem()
		{
			OpenAudio();
			Audio track = Field<Audio>("aTrack");
			Click("btnCut_Click");
			Assert.True(Enabled("btnSetBreakPoint", "btnStop", "btnSave"));
			Thread.Sleep(300);
			Click("btnSetBreakPoint_Click");
			Thread.Sleep(300);
			Click("btnSetBreakPoint_Click");
			double[] points = Field<string>("cutPoints").Split(' ').Select(Convert.ToDouble).ToArray();
			Assert.Equal(2, points.Length);
			// Each point comes after a 300 ms sleep. The check asks only for 0.2 s per gap, which
			// leaves 0.1 s for scheduling delay.
			Assert.InRange(points[0], 0.2, points[1] - 0.2);

			Click("btnStop_Click");
			AssertHalted(track);

			Click("btnCut_Click");
			Assert.Equal("", Field<string>("cutPoints"));
			// Starting again rewinds the track, so the position is near zero right after the
			// click.
			Assert.InRange(track.CurrentPosition, 0, 0.2);
		}

		[Fact]
		public void AutoSet_PlacesPointsEverySliceBelowTheLength()
		{
			OpenAudio();
			Field<TextBox>("txtSliceLength").Text = "1";
			Assert.Equal(new[] { "All the breakpoints are set" }, Click("btnStartAuto_Click"));
			// With a slice of 1 on a 3 s track, points fall at 0, 1 and 2. The point 3 is left out
			// because it equals the length.
			Assert.Equal("0 1 2", Field<string>("cutPoints"));
			Assert.True(Enabled("btnSave"));
		}

		[Theory]
		[InlineData("", "must be specified")]
		[InlineData("one", "must be a number")]
		[InlineData("0", "must be greater than zero")]
		public void AutoSet_RejectsAMissingOrInvalidSlice(string slice, string message)
		{
			OpenAudio();
			Field<TextBox>("txtSliceLength").Text = slice;
			Assert.Contains(message, Assert.Single(Click("btnStartAuto_Click")));
			Assert.Equal("", Field<string>("cutPoints"));
			Assert.False(Enabled("btnSave"));
		}

		[Fact]
		public void FinalStep_SavesThePointsOnOneLine()
		{
			OpenAudio();
			Field<TextBox>("txtSliceLength").Text = "1";
			Click("btnStartAuto_Click");
			Field<SaveFileDialog>("sfdSaveTPM").FileName = tpm;
			Click("btnSave_Click");
			Assert.Equal(new[] { "0 1 2" }, File.ReadAllLines(tpm));
			Assert.False(Enabled("btnSave"));
		}

		[Fact]
		public void OpenBoth_ReadsThePointsAndEnablesPlay()
		{
			Assert.Equal(new[] { "Step 1 done. " }, OpenBoth("1 2"));
			Assert.Equal(new[] { "1", "2" }, Field<string[]>("points"));
			Assert.True(Enabled("btnStartPlay", "btnStop2", "txtPauseRatio"));
		}

		[Fact]
		public void OpenBoth_WithTheBreakpointFileCancelled_LeavesPlayDisabled()
		{
			// With accepted = 2 minus one, the audio dialog is accepted and the breakpoint dialog
			// is cancelled, so no message appears and points stays null.
			Assert.Empty(OpenBoth("1 2", 1));
			Assert.Null(Field<string[]>("points"));
			Assert.False(Enabled("btnStartPlay") || Enabled("btnStop2") || Enabled("txtPauseRatio"));
		}

		[Theory]
		[InlineData("0", "1 2", "0-1 1-2 2-3", 2, 0)]
		[InlineData("none", "0.5", "0-0.5 0.5-3", 1.25, 1)]
		public void Step2_PlaysEachSegmentThenPausesByTheRatio(string ratio, string points, string segments, double seconds, int messages)
		{
			OpenBoth(points);
			Field<TextBox>("txtPauseRatio").Text = ratio;
			// The console is redirected to capture the Play lines and is restored in finally, even
			// when the assertion fails.
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
			try
			{
				Assert.Equal(messages, Click("btnStartPlay_Click").Count(m => m.Contains("Pause ratio specified is invalid")));
			}
			finally
			{
				Console.SetOut(console);
			}
			// The handler must block for at least `seconds`, with up to 1.5 s allowed for
			// overhead.
			Assert.InRange(clock.Elapsed.TotalSeconds, seconds, seconds + 1.5);
			// Each "Play from a s to b s" line becomes "a-b", kept in the order played.
			IEnumerable<string> played = Regex.Matches(output.ToString(), @"Play from (\S+) s to (\S+) s").Cast<Match>()
				.Select(m => m.Groups[1] + "-" + m.Groups[2]);
			Assert.Equal(segments, String.Join(" ", played));
		}

		[Fact]
		public void Stop2_WhileStep2Plays_StopsTheTrackAndTheSegmentsLeft()
		{
			OpenBoth("1 2");
			Field<TextBox>("txtPauseRatio").Text = "0";
			// The 500 ms stop timer must fire while btnStartPlay_Click is still running. That is
			// earlier than the end of the first 1 s segment, so Click should return between 0.4
			// and 0.95 s.
			System.Windows.Forms.Timer stop = new System.Windows.Forms.Timer();
			stop.Interval = 500;
			stop.Tick += delegate
			{
				stop.Stop();
				Click("btnStop2_Click");
			};
			stop.Start();
			System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
			Click("btnStartPlay_Click");
			stop.Dispose();
			Assert.InRange(clock.Elapsed.TotalSeconds, 0.4, 0.95);
			Audio track = Field<Audio>("aTrack");
			AssertHalted(track);
			Assert.InRange(track.CurrentPosition, 0.4, 0.95);
		}
	}
}
