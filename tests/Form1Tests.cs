using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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

		public void Dispose()
		{
			form.Dispose();
		}

		T Field<T>(string name)
		{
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
			Timer timer = new Timer();
			timer.Interval = 300;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
				{
					if (f == form || !answered.Add(f))
						continue;
					FieldInfo text = f.GetType().GetField("msgbox_text", Private);
					if (text != null)
						messages.Add((string)text.GetValue(f));
					if (text != null || accepted-- > 0)
						((Button)f.AcceptButton).PerformClick();
					else
						f.Close();
				}
			};
			timer.Start();
			try
			{
				typeof(Form1).GetMethod(handler, Private).Invoke(form, new object[] { null, EventArgs.Empty });
			}
			finally
			{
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

		[Fact]
		public void Step1_LoadsTrackAndEnablesStartAutoSetAndSlice()
		{
			Assert.Equal(new[] { "Step 1 done. " }, OpenAudio());
			Assert.Equal(3, Field<Audio>("aTrack").Duration, 2);
			Assert.True(Enabled("btnCut", "btnStartAuto", "txtSliceLength"));
		}
	}
}
