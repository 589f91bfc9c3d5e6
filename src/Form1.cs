/*
 * Lets a user mark breakpoints in an MP3 file and later replay it piece by piece, pausing after
 * each piece. Breakpoints live in cutPoints as one space-separated string of positions in seconds.
 * They are filled either by clicks during playback or at a fixed slice length, and Save writes
 * them as a single line. Step 2 reads that line back into points, plays each stretch between
 * consecutive points, waits, and ends with the stretch from the last point to the track's end. All
 * handlers share the one aTrack and the playRun counter.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TPM
{
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOpen;
		private System.Windows.Forms.OpenFileDialog ofdOpenAudio;
		private System.Windows.Forms.SaveFileDialog sfdSaveTPM;
		private System.Windows.Forms.Button btnSave;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Empty means no breakpoints yet; appends add a separating space only when the string is
		/// already non-empty.
		/// </summary>
		string cutPoints = String.Empty;
		/// <summary>
		/// Set only by loading a TPM file; Start and Auto Set reset it to null. Step 2 iterates it,
		/// so it must be non-null there.
		/// </summary>
		string[] points;
		// Counts the runs of Step 2; a run that is no longer the latest stops playing its segments.
		int playRun;

		private System.Windows.Forms.Button btnSetBreakPoint;
		private System.Windows.Forms.Button btnStop;
		private System.Windows.Forms.Button btnOpenBoth;
		private System.Windows.Forms.OpenFileDialog ofdOpenTPM;
		private System.Windows.Forms.Button btnStartPlay;
		private System.Windows.Forms.TextBox txtPauseRatio;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.GroupBox gbSetBreakpoints;
		private System.Windows.Forms.GroupBox gbPlayWithBreakpoints;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Button btnStop2;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.GroupBox gbManual;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Button btnCut;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnStartAuto;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.TextBox txtSliceLength;

		/// <summary>
		/// The one open track; replaced, and the old one disposed, each time a Step 1 button picks
		/// a file.
		/// </summary>
		Microsoft.DirectX.AudioVideoPlayback.Audio aTrack;

		public Form1()
		{			
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			// Bumping the counter makes a waiting Step 2 run leave its wait loop and return
			// instead of playing on.
			playRun++;
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.btnOpen = new System.Windows.Forms.Button();
			this.ofdOpenAudio = new System.Windows.Forms.OpenFileDialog();
			this.sfdSaveTPM = new System.Windows.Forms.SaveFileDialog();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnSetBreakPoint = new System.Windows.Forms.Button();
			this.btnStop = new System.Windows.Forms.Button();
			this.btnOpenBoth = new System.Windows.Forms.Button();
			this.ofdOpenTPM = new System.Windows.Forms.OpenFileDialog();
			this.btnStartPlay = new System.Windows.Forms.Button();
			this.txtPauseRatio = new System.Windows.Forms.TextBox();
			this.gbSetBreakpoints = new System.Windows.Forms.GroupBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.gbPlayWithBreakpoints = new System.Windows.Forms.GroupBox();
			this.label10 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.btnStop2 = new System.Windows.Forms.Button();
			this.label9 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.gbManual = new System.Windows.Forms.GroupBox();
			this.label12 = new System.Windows.Forms.Label();
			this.btnCut = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.btnStartAuto = new System.Windows.Forms.Button();
			this.label13 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.txtSliceLength = new System.Windows.Forms.TextBox();
			this.label15 = new System.Windows.Forms.Label();
			this.gbSetBreakpoints.SuspendLayout();
			this.gbPlayWithBreakpoints.SuspendLayout();
			this.gbManual.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOpen
			// 
			this.btnOpen.Location = new System.Drawing.Point(8, 24);
			this.btnOpen.Name = "btnOpen";
			this.btnOpen.TabIndex = 0;
			this.btnOpen.TabStop = false;
			this.btnOpen.Text = "Step 1";
			this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
			// 
			// ofdOpenAudio
			// 
			this.ofdOpenAudio.Filter = "MP3 files|*.mp3";
			this.ofdOpenAudio.RestoreDirectory = true;
			this.ofdOpenAudio.Title = "Choose a audio file";
			// 
			// sfdSaveTPM
			// 
			this.sfdSaveTPM.DefaultExt = "tpm";
			this.sfdSaveTPM.Filter = "TPM files|*.tpm";
			this.sfdSaveTPM.RestoreDirectory = true;
			this.sfdSaveTPM.Title = "Choose a file name to save";
			// 
			// btnSave
			// 
			this.btnSave.Enabled = false;
			this.btnSave.Location = new System.Drawing.Point(8, 280);
			this.btnSave.Name = "btnSave";
			this.btnSave.TabIndex = 1;
			this.btnSave.TabStop = false;
			this.btnSave.Text = "Final Step";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnSetBreakPoint
			// 
			this.btnSetBreakPoint.Enabled = false;
			this.btnSetBreakPoint.Location = new System.Drawing.Point(8, 56);
			this.btnSetBreakPoint.Name = "btnSetBreakPoint";
			this.btnSetBreakPoint.TabIndex = 3;
			this.btnSetBreakPoint.TabStop = false;
			this.btnSetBreakPoint.Text = "&Breakpoint";
			this.btnSetBreakPoint.Click += new System.EventHandler(this.btnSetBreakPoint_Click);
			// 
			// btnStop
			// 
			this.btnStop.Enabled = false;
			this.btnStop.Location = new System.Drawing.Point(8, 88);
			this.btnStop.Name = "btnStop";
			this.btnStop.TabIndex = 4;
			this.btnStop.TabStop = false;
			this.btnStop.Text = "&Stop";
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			// 
			// btnOpenBoth
			// 
			this.btnOpenBoth.Location = new System.Drawing.Point(8, 24);
			this.btnOpenBoth.Name = "btnOpenBoth";
			this.btnOpenBoth.TabIndex = 5;
			this.btnOpenBoth.TabStop = false;
			this.btnOpenBoth.Text = "Step 1";
			this.btnOpenBoth.Click += new System.EventHandler(this.btnOpenBoth_Click);
			// 
			// ofdOpenTPM
			// 
			this.ofdOpenTPM.Filter = "TPM files|*.tpm";
			this.ofdOpenTPM.RestoreDirectory = true;
			this.ofdOpenTPM.Title = "Choose a audio file";
			// 
			// btnStartPlay
			// 
			this.btnStartPlay.Enabled = false;
			this.btnStartPlay.Location = new System.Drawing.Point(8, 56);
			this.btnStartPlay.Name = "btnStartPlay";
			this.btnStartPlay.TabIndex = 6;
			this.btnStartPlay.TabStop = false;
			this.btnStartPlay.Text = "Step 2";
			this.btnStartPlay.Click += new System.EventHandler(this.btnStartPlay_Click);
			// 
			// txtPauseRatio
			// 
			this.txtPauseRatio.Enabled = false;
			this.txtPauseRatio.Location = new System.Drawing.Point(16, 152);
			this.txtPauseRatio.Name = "txtPauseRatio";
			this.txtPauseRatio.Size = new System.Drawing.Size(32, 20);
			this.txtPauseRatio.TabIndex = 7;
			this.txtPauseRatio.TabStop = false;
			this.txtPauseRatio.Text = "1.5";
			// 
			// gbSetBreakpoints
			// 
			this.gbSetBreakpoints.Controls.Add(this.gbManual);
			this.gbSetBreakpoints.Controls.Add(this.label5);
			this.gbSetBreakpoints.Controls.Add(this.label1);
			this.gbSetBreakpoints.Controls.Add(this.btnOpen);
			this.gbSetBreakpoints.Controls.Add(this.btnSave);
			this.gbSetBreakpoints.Location = new System.Drawing.Point(8, 8);
			this.gbSetBreakpoints.Name = "gbSetBreakpoints";
			this.gbSetBreakpoints.Size = new System.Drawing.Size(472, 312);
			this.gbSetBreakpoints.TabIndex = 8;
			this.gbSetBreakpoints.TabStop = false;
			this.gbSetBreakpoints.Text = "Set Breakpoints";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(96, 280);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(368, 23);
			this.label5.TabIndex = 6;
			this.label5.Text = "Save -- Save all the breakpoints to a file. ";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(96, 88);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(345, 23);
			this.label4.TabIndex = 5;
			this.label4.Text = "If necessary, click to stop playing and finish setting breakpoints.";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(96, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(345, 23);
			this.label3.TabIndex = 4;
			this.label3.Text = "Click to set a breakpoint while the mp3 file is playing. ";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(96, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(368, 23);
			this.label1.TabIndex = 1;
			this.label1.Text = "Open Audio -- Open the mp3 file that you would like to set breakpoints. ";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// gbPlayWithBreakpoints
			// 
			this.gbPlayWithBreakpoints.Controls.Add(this.label10);
			this.gbPlayWithBreakpoints.Controls.Add(this.label8);
			this.gbPlayWithBreakpoints.Controls.Add(this.label7);
			this.gbPlayWithBreakpoints.Controls.Add(this.btnOpenBoth);
			this.gbPlayWithBreakpoints.Controls.Add(this.label6);
			this.gbPlayWithBreakpoints.Controls.Add(this.txtPauseRatio);
			this.gbPlayWithBreakpoints.Controls.Add(this.btnStartPlay);
			this.gbPlayWithBreakpoints.Controls.Add(this.btnStop2);
			this.gbPlayWithBreakpoints.Controls.Add(this.label9);
			this.gbPlayWithBreakpoints.Location = new System.Drawing.Point(8, 328);
			this.gbPlayWithBreakpoints.Name = "gbPlayWithBreakpoints";
			this.gbPlayWithBreakpoints.Size = new System.Drawing.Size(472, 192);
			this.gbPlayWithBreakpoints.TabIndex = 7;
			this.gbPlayWithBreakpoints.TabStop = false;
			this.gbPlayWithBreakpoints.Text = "Play With Breakpoints";
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(56, 152);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(368, 32);
			this.label10.TabIndex = 10;
			this.label10.Text = "Pause Ratio -- How long should the breakpoints stop until play again. (Default is" +
				" 1.5)";
			this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 120);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(456, 23);
			this.label8.TabIndex = 9;
			this.label8.Text = "Settings: ";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(96, 56);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(368, 23);
			this.label7.TabIndex = 8;
			this.label7.Text = "Start to Play. ";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(96, 24);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(368, 23);
			this.label6.TabIndex = 7;
			this.label6.Text = "Open Both -- mp3 file and tpm file (breakpoint file)";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnStop2
			// 
			this.btnStop2.Enabled = false;
			this.btnStop2.Location = new System.Drawing.Point(8, 88);
			this.btnStop2.Name = "btnStop2";
			this.btnStop2.TabIndex = 7;
			this.btnStop2.TabStop = false;
			this.btnStop2.Text = "&Stop";
			this.btnStop2.Click += new System.EventHandler(this.btnStop2_Click);
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(96, 88);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(368, 23);
			this.label9.TabIndex = 7;
			this.label9.Text = "If necessary, click to stop. ";
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(104, 528);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(368, 23);
			this.label11.TabIndex = 11;
			this.label11.Text = "Author: Jane Doe      E-mail: jane.doe@mail.example";
			this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// gbManual
			// 
			this.gbManual.Controls.Add(this.label15);
			this.gbManual.Controls.Add(this.label14);
			this.gbManual.Controls.Add(this.btnStartAuto);
			this.gbManual.Controls.Add(this.label13);
			this.gbManual.Controls.Add(this.label12);
			this.gbManual.Controls.Add(this.btnCut);
			this.gbManual.Controls.Add(this.btnSetBreakPoint);
			this.gbManual.Controls.Add(this.btnStop);
			this.gbManual.Controls.Add(this.label4);
			this.gbManual.Controls.Add(this.label3);
			this.gbManual.Controls.Add(this.label2);
			this.gbManual.Controls.Add(this.txtSliceLength);
			this.gbManual.Location = new System.Drawing.Point(8, 56);
			this.gbManual.Name = "gbManual";
			this.gbManual.Size = new System.Drawing.Size(456, 216);
			this.gbManual.TabIndex = 7;
			this.gbManual.TabStop = false;
			this.gbManual.Text = "2 Ways to Set Breakpoints";
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(32, 120);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(345, 23);
			this.label12.TabIndex = 6;
			this.label12.Text = "OR";
			this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnCut
			// 
			this.btnCut.Enabled = false;
			this.btnCut.Location = new System.Drawing.Point(8, 24);
			this.btnCut.Name = "btnCut";
			this.btnCut.TabIndex = 2;
			this.btnCut.TabStop = false;
			this.btnCut.Text = "Start";
			this.btnCut.Click += new System.EventHandler(this.btnCut_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(96, 24);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(345, 23);
			this.label2.TabIndex = 3;
			this.label2.Text = "Start Cut -- Set the breakpoints for the opened mp3 file.";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnStartAuto
			// 
			this.btnStartAuto.Enabled = false;
			this.btnStartAuto.Location = new System.Drawing.Point(8, 184);
			this.btnStartAuto.Name = "btnStartAuto";
			this.btnStartAuto.TabIndex = 7;
			this.btnStartAuto.TabStop = false;
			this.btnStartAuto.Text = "Auto Set";
			this.btnStartAuto.Click += new System.EventHandler(this.btnStartAuto_Click);
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(96, 184);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(345, 23);
			this.label13.TabIndex = 8;
			this.label13.Text = "Start Auto -- Set the breakpoints by the specified duration. ";
			this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(96, 152);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(345, 23);
			this.label14.TabIndex = 9;
			this.label14.Text = "Length of Time Slice -- How far away between each breakpoints. ";
			this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtSliceLength
			// 
			this.txtSliceLength.Enabled = false;
			this.txtSliceLength.Location = new System.Drawing.Point(8, 152);
			this.txtSliceLength.Name = "txtSliceLength";
			this.txtSliceLength.Size = new System.Drawing.Size(40, 20);
			this.txtSliceLength.TabIndex = 11;
			this.txtSliceLength.TabStop = false;
			this.txtSliceLength.Text = "5";
			this.txtSliceLength.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label15
			// 
			this.label15.Location = new System.Drawing.Point(56, 152);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(16, 23);
			this.label15.TabIndex = 12;
			this.label15.Text = "s";
			this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(488, 558);
			this.Controls.Add(this.gbSetBreakpoints);
			this.Controls.Add(this.gbPlayWithBreakpoints);
			this.Controls.Add(this.label11);
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.Text = "TPM (The Parrot Machine) v.2004.09.21.a";
			this.gbSetBreakpoints.ResumeLayout(false);
			this.gbPlayWithBreakpoints.ResumeLayout(false);
			this.gbManual.ResumeLayout(false);
			this.ResumeLayout(false);

		}	

		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		private void btnOpen_Click(object sender, System.EventArgs e)
		{
			
			if(ofdOpenAudio.ShowDialog() == DialogResult.OK)
			{				
				// Bumped before the track is swapped, so a Step 2 run still waiting stops rather
				// than seeking in the new file.
				playRun++;
				if(aTrack != null)
					aTrack.Dispose();
				aTrack = new Microsoft.DirectX.AudioVideoPlayback.Audio(ofdOpenAudio.FileName);
				MessageBox.Show("Step 1 done. ");
				btnCut.Enabled = true;
				txtSliceLength.Enabled = true;
				btnStartAuto.Enabled = true;
			}		
		}

		private void playSegment(Microsoft.DirectX.AudioVideoPlayback.Audio aTrack, double startTime, double endTime)
		{	
			if(aTrack.SeekingCaps.CanSeekAbsolute == false) 
				MessageBox.Show("The audio file format cannot be sought. ");
			else
			{
				try
				{
					// Breakpoints are in seconds while these seek calls take 100-nanosecond units,
					// so 2.5 s becomes 25,000,000. The stop position makes playback end at endTime
					// by itself.
					aTrack.SeekCurrentPosition(startTime * 10000000, Microsoft.DirectX.AudioVideoPlayback.SeekPositionFlags.Absolute);               
					aTrack.SeekStopPosition(endTime * 10000000, Microsoft.DirectX.AudioVideoPlayback.SeekPositionFlags.Absolute);
					aTrack.Play();				
				}
				catch(Exception e)
				{
					MessageBox.Show(e.ToString());
				}
			} 
		}

		private void saveTPM(string s, string fileName)
		{
			// CreateText overwrites an existing file. The whole list goes on one line, which is
			// what Step 1 of playback reads back with ReadLine.
			System.IO.StreamWriter sw = System.IO.File.CreateText(fileName);
			sw.WriteLine(s);
			sw.Flush();
			sw.Close();
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{			
			if(sfdSaveTPM.ShowDialog() == DialogResult.OK)
			{				
				saveTPM(cutPoints, sfdSaveTPM.FileName);
				btnSave.Enabled = false;
			}
		}

		private void btnCut_Click(object sender, System.EventArgs e)
		{			
			// A new manual pass restarts from zero and discards earlier breakpoints.
			aTrack.SeekCurrentPosition(0, Microsoft.DirectX.AudioVideoPlayback.SeekPositionFlags.Absolute);
			aTrack.Play();			
			btnSetBreakPoint.Enabled = true;
			btnStop.Enabled = true;
			btnSave.Enabled = true;
			cutPoints = String.Empty;
			points = null;
		}

		private void btnSetBreakPoint_Click(object sender, System.EventArgs e)
		{
			aTrack.Pause();
			if(cutPoints.Equals(String.Empty) == false)
				cutPoints += " ";
			cutPoints += aTrack.CurrentPosition.ToString();
			aTrack.Play();
		}

		private void btnStop_Click(object sender, System.EventArgs e)
		{
			aTrack.Stop();
		}

		private string[] getBreakPoints(string breakpoints)
		{
			// RemoveEmptyEntries skips repeated spaces. An empty line gives an empty array, so
			// Step 2 then plays the whole track as one segment.
			return breakpoints.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		}

		private void btnOpenBoth_Click(object sender, System.EventArgs e)
		{
			if(ofdOpenAudio.ShowDialog() == DialogResult.OK)
			{				
				playRun++;
				if(aTrack != null)
					aTrack.Dispose();
				aTrack = new Microsoft.DirectX.AudioVideoPlayback.Audio(ofdOpenAudio.FileName);				
				if(ofdOpenTPM.ShowDialog() == DialogResult.OK)
				{
					System.IO.StreamReader sr = System.IO.File.OpenText(ofdOpenTPM.FileName);
					cutPoints = sr.ReadLine();
					sr.Close();
					points = getBreakPoints(cutPoints);

					MessageBox.Show("Step 1 done. ");
				}				
			}		
			// If the TPM dialog is cancelled, points may still hold a list loaded earlier, and
			// these buttons are enabled from it.
			if(aTrack != null && points != null)
			{
				btnStartPlay.Enabled = true;
				btnStop2.Enabled = true;
				txtPauseRatio.Enabled = true;
			}
		}

		private void btnStartPlay_Click(object sender, System.EventArgs e)
		{
			double pauseRatio = 1.5;
			if(txtPauseRatio.Text.Equals(String.Empty) == false)
			{
				try
				{
					// On a parse failure pauseRatio keeps its default of 1.5.
					pauseRatio = Convert.ToDouble(txtPauseRatio.Text );
				}
				catch(Exception)
				{
					MessageBox.Show("Pause ratio specified is invalid. Default value 1.5 will be used");
				}
			}
			
			// Taking a new run number ends any older run at its next wait.
			int run = ++playRun;
			double prevTime = 0;
			double currTime = 0;
			double duration;
			foreach(string s in points)
			{
				// Auto Set always starts with 0, so the first segment is 0 to 0 and both waits are
				// zero.
				currTime = Convert.ToDouble(s);
				duration = currTime - prevTime;				
				playSegment(aTrack, prevTime, currTime);
				// Waits for the segment's playing time, then for that time times the ratio; a 4 s
				// segment with ratio 1.5 plays 4 s, then waits 6 s.
				wait(Convert.ToInt32(duration*1000), run);
				wait(Convert.ToInt32(duration * 1000 * pauseRatio), run);
				// Checked after the waits: if Stop, a new file or a newer run bumped the counter,
				// no further segment is played.
				if(run != playRun)
					return;
				prevTime = currTime;
		   }
			// The last stretch runs from the final breakpoint to the end of the track, without a
			// pause after it.
			playSegment(aTrack, prevTime, aTrack.Duration);			
		}

		// Keeps the window answering while a run of Step 2 waits, and ends the wait once the run is over.
		private void wait(int milliseconds, int run)
		{
			System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
			while(run == playRun && clock.ElapsedMilliseconds < milliseconds)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		private void btnStop2_Click(object sender, System.EventArgs e)
		{
			// The bump ends the current run's wait before the track is stopped.
			playRun++;
			aTrack.Stop();
		}

		private void btnStartAuto_Click(object sender, System.EventArgs e)
		{
			cutPoints = String.Empty;
			points = null;

			// Duration is in seconds, the same unit as the breakpoints.
			double trackLen = aTrack.Duration;
			double sliceLen = 0;

			if(txtSliceLength.Text.Equals(String.Empty) == false)
			{
				try
				{
					sliceLen = Convert.ToDouble(txtSliceLength.Text );
				}
				catch(Exception)
				{
					MessageBox.Show("A length of a time slice must be a number. ");
					txtSliceLength.Focus();
					return;
				}
			}
			else
			{
				MessageBox.Show("A length of a time slice must be specified for automative automatically setting the breakpoints. ");	
				txtSliceLength.Focus();
				return;
			}

			if(sliceLen <= 0)
			{
				MessageBox.Show("A length of a time slice must be greater than zero. ");
				txtSliceLength.Focus();
				return;
			}

			// The positions begin at 0 and step by sliceLen while below the track length. A 12 s
			// track with 5 s slices gives "0 5 10".
			for(double current = 0; current < trackLen; current += sliceLen)
			{
				if(cutPoints.Equals(String.Empty) == false)
					cutPoints += " ";
				cutPoints += current.ToString();
			}								  
			MessageBox.Show("All the breakpoints are set");

			btnSave.Enabled = true;					
		}
	}
}
