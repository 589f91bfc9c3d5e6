// Stand-in for Managed DirectX's Microsoft.DirectX.AudioVideoPlayback, which runs on Windows alone and is
// served by no package registry. It holds only what Form1 calls. The MP3's length comes from NLayer; there is
// no sound device, so a clock stands for the speaker, and Play, Pause and Stop each write one line to standard
// output telling what would be heard.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Microsoft.DirectX.AudioVideoPlayback
{
	public enum SeekPositionFlags
	{
		Absolute
	}

	public struct SeekingCaps
	{
		private bool canSeekAbsolute;

		public SeekingCaps(bool canSeekAbsolute)
		{
			this.canSeekAbsolute = canSeekAbsolute;
		}

		public bool CanSeekAbsolute
		{
			get { return canSeekAbsolute; }
		}
	}

	public class Audio : IDisposable
	{
		// Seek positions are given in 100-nanosecond units.
		private const double UnitsPerSecond = 10000000;

		private string fileName;
		private double duration;
		private SeekingCaps seekingCaps;
		private double stopPosition;
		// Where the clock last started, or where it was held.
		private double position;
		private Stopwatch clock = new Stopwatch();

		public Audio(string fileName)
		{
			using (NLayer.MpegFile file = new NLayer.MpegFile(fileName))
			{
				duration = file.Duration.TotalSeconds;
				seekingCaps = new SeekingCaps(file.CanSeek);
			}
			this.fileName = fileName;
			stopPosition = duration;
		}

		public double Duration
		{
			get { return duration; }
		}

		public SeekingCaps SeekingCaps
		{
			get { return seekingCaps; }
		}

		// In seconds; while playing it runs on with real time and halts at the stop position.
		public double CurrentPosition
		{
			get
			{
				if (!clock.IsRunning)
					return position;
				return Math.Max(position, Math.Min(position + clock.Elapsed.TotalSeconds, stopPosition));
			}
		}

		public void SeekCurrentPosition(double time, SeekPositionFlags flags)
		{
			position = time / UnitsPerSecond;
			if (clock.IsRunning)
				clock.Restart();
		}

		public void SeekStopPosition(double time, SeekPositionFlags flags)
		{
			position = CurrentPosition;
			if (clock.IsRunning)
				clock.Restart();
			stopPosition = time / UnitsPerSecond;
		}

		public void Play()
		{
			position = CurrentPosition;
			clock.Restart();
			Tell("Play from {0:0.###} s to {1:0.###} s", position, stopPosition);
		}

		public void Pause()
		{
			Hold();
			Tell("Pause at {0:0.###} s", position);
		}

		public void Stop()
		{
			Hold();
			Tell("Stop at {0:0.###} s", position);
		}

		// Releases the track; what was playing stops.
		public void Dispose()
		{
			Hold();
		}

		private void Hold()
		{
			position = CurrentPosition;
			clock.Reset();
		}

		private void Tell(string format, params object[] args)
		{
			Console.WriteLine(Path.GetFileName(fileName) + ": " + String.Format(CultureInfo.InvariantCulture, format, args));
		}
	}
}
