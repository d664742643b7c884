/*
 * Shows a live camera feed through a BarcodeDetector sized 640×480 and reports what it finds.
 * Loading the form hides the green banner, subscribes to the detector's events and starts it.
 * Closing the form stops it. The handlers send every control update through InvokeIfRequired.
 * lastBarcode suppresses repeat reads, so only a newly seen code beeps, flashes the banner and
 * fills the text box, while the beam count updates on every detection.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using SelteLor.CodeBase.WindowsFormsExtensions;

namespace SelteLor.Applications.Koala
{
    public class MainForm : Form
    {
        private const int ImageWidth = 640;
        private const int ImageHeight = 480;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.StatusStrip statusBar;
        private System.Windows.Forms.PictureBox pictureInput;
        private System.Windows.Forms.TextBox textResult;
        private System.Windows.Forms.PictureBox pictureResult;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.ToolStripStatusLabel status;
        private System.Windows.Forms.ToolStripStatusLabel statusSeparator;
        private System.Windows.Forms.ToolStripStatusLabel statusPerformance;
        private System.Windows.Forms.ToolStripStatusLabel statusFrameRate;
        private System.Windows.Forms.Label labelDetected;

        private readonly BarcodeDetector detector;

        private int countFrames = 0;
        /// <summary>
        /// Running mean of frame times in whole milliseconds, paired with countFrames.
        /// </summary>
        private long averageFrameDuration;

        private string lastBarcode;

        public MainForm()
        {
            detector = new BarcodeDetector(ImageWidth, ImageHeight);
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.statusBar = new System.Windows.Forms.StatusStrip();
            this.status = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusSeparator = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusPerformance = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusFrameRate = new System.Windows.Forms.ToolStripStatusLabel();
            this.pictureInput = new System.Windows.Forms.PictureBox();
            this.textResult = new System.Windows.Forms.TextBox();
            this.pictureResult = new System.Windows.Forms.PictureBox();
            this.labelStatus = new System.Windows.Forms.Label();
            this.labelDetected = new System.Windows.Forms.Label();
            this.statusBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureResult)).BeginInit();
            this.SuspendLayout();
            // 
            // statusBar
            // 
            this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.status,
            this.statusSeparator,
            this.statusPerformance,
            this.statusFrameRate});
            this.statusBar.Location = new System.Drawing.Point(0, 553);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(664, 22);
            this.statusBar.TabIndex = 0;
            this.statusBar.Text = "statusStrip1";
            // 
            // status
            // 
            this.status.Name = "status";
            this.status.Size = new System.Drawing.Size(78, 17);
            this.status.Text = "Connecting...";
            // 
            // statusSeparator
            // 
            this.statusSeparator.Name = "statusSeparator";
            this.statusSeparator.Size = new System.Drawing.Size(461, 17);
            this.statusSeparator.Spring = true;
            // 
            // statusPerformance
            // 
            this.statusPerformance.Name = "statusPerformance";
            this.statusPerformance.Size = new System.Drawing.Size(65, 17);
            this.statusPerformance.Text = "0 ms · x̄ ms";
            // 
            // statusFrameRate
            // 
            this.statusFrameRate.Margin = new System.Windows.Forms.Padding(10, 3, 0, 2);
            this.statusFrameRate.Name = "statusFrameRate";
            this.statusFrameRate.Size = new System.Drawing.Size(35, 17);
            this.statusFrameRate.Text = "0 FPS";
            // 
            // pictureInput
            // 
            this.pictureInput.BackColor = System.Drawing.SystemColors.ControlDark;
            this.pictureInput.Location = new System.Drawing.Point(12, 12);
            this.pictureInput.Name = "pictureInput";
            this.pictureInput.Size = new System.Drawing.Size(640, 480);
            this.pictureInput.TabIndex = 1;
            this.pictureInput.TabStop = false;
            // 
            // textResult
            // 
            this.textResult.Location = new System.Drawing.Point(12, 508);
            this.textResult.Name = "textResult";
            this.textResult.Size = new System.Drawing.Size(138, 20);
            this.textResult.TabIndex = 2;
            // 
            // pictureResult
            // 
            this.pictureResult.Location = new System.Drawing.Point(156, 498);
            this.pictureResult.Name = "pictureResult";
            this.pictureResult.Size = new System.Drawing.Size(118, 42);
            this.pictureResult.TabIndex = 3;
            this.pictureResult.TabStop = false;
            // 
            // labelStatus
            // 
            this.labelStatus.BackColor = System.Drawing.Color.Black;
            this.labelStatus.ForeColor = System.Drawing.Color.White;
            this.labelStatus.Location = new System.Drawing.Point(0, 231);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(664, 57);
            this.labelStatus.TabIndex = 6;
            this.labelStatus.Text = "Connecting to the webcam...";
            this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelDetected
            // 
            this.labelDetected.BackColor = System.Drawing.Color.LimeGreen;
            this.labelDetected.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDetected.ForeColor = System.Drawing.Color.White;
            this.labelDetected.Location = new System.Drawing.Point(0, 0);
            this.labelDetected.Name = "labelDetected";
            this.labelDetected.Size = new System.Drawing.Size(664, 60);
            this.labelDetected.TabIndex = 7;
            this.labelDetected.Text = "Detected";
            this.labelDetected.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelDetected.Visible = false;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(664, 575);
            this.Controls.Add(this.labelDetected);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.pictureResult);
            this.Controls.Add(this.textResult);
            this.Controls.Add(this.pictureInput);
            this.Controls.Add(this.statusBar);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Koala Barcode Scanner";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.statusBar.ResumeLayout(false);
            this.statusBar.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureResult)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private static void Beep()
        {
            // Runs on a background task because Console.Beep blocks for each tone, 600 ms in total
            // here.
            Task.Factory.StartNew(() =>
            {
                Console.Beep(1750, 100);
                Console.Beep(2250, 500);
            });
        }

        private void MainForm_Load(object sender, System.EventArgs e)
        {
            // Zero height with Visible true keeps the banner hidden until ShowDetectionIndicator
            // grows it.
            labelDetected.Height = 0;
            labelDetected.Visible = true;

            StartDetector();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            detector.Stop();
        }

        private void StartDetector()
        {
            detector.ImageContainer = pictureInput;

            detector.Started += (_, __) =>
            {
                ChangeStatus(null);
                ChangeCentralStatus(null);
            };

            detector.ImageProcessed += (_, e) =>
            {
                // The product uses the old count before ++ increments it. For example, a mean of
                // 20 over 3 frames plus a 28 ms frame gives (60 + 28) / 4 = 22. Integer division
                // truncates.
                averageFrameDuration = ((averageFrameDuration * countFrames) + e.ElapsedMilliseconds) / ++countFrames;
                statusBar.InvokeIfRequired(__ =>
                {
                    statusPerformance.Text = string.Format("{0} ms · x̄ {1} ms", e.ElapsedMilliseconds, averageFrameDuration);
                    // Math.Max avoids division by zero. A 40 ms frame shows 25 FPS, and a 0 ms
                    // frame shows 1000 FPS.
                    statusFrameRate.Text = (1000 / Math.Max(1, e.ElapsedMilliseconds)) + " FPS";
                });
            };

            detector.BarcodeDetected += (_, e) =>
            {
                // The same digits read again are ignored until a different code appears.
                if (e.Match.Digits != lastBarcode)
                {
                    lastBarcode = e.Match.Digits;
                    ShowDetectionIndicator();

                    Beep();
                    textResult.InvokeIfRequired(x => x.Text = e.Match.Digits);
                }
                ChangeStatus("Last detection had matches on {0} beams.", e.CountMatches);
            };

            // The continuation runs only if Start faults, and it shows the inner exception's
            // message in the central label.
            detector.Start().ContinueWith(task => ChangeCentralStatus(task.Exception.InnerException.Message), TaskContinuationOptions.OnlyOnFaulted);
        }

        private void ChangeCentralStatus(string status)
        {
            labelStatus.InvokeIfRequired(label =>
            {
                // Null or empty hides the label instead of showing blank text.
                if (string.IsNullOrEmpty(status))
                {
                    label.Visible = false;
                }
                else
                {
                    label.Visible = true;
                    label.Text = status;
                }
            });
        }

        private void ChangeStatus(string status)
        {
            statusBar.InvokeIfRequired(_ => this.status.Text = string.IsNullOrEmpty(status) ? "Ready" : status);
        }

        private void ChangeStatus(string format, params object[] args)
        {
            ChangeStatus(string.Format(format, args));
        }

        private void ShowDetectionIndicator()
        {
            // Sleeping on a background task keeps the UI thread free. The banner shows at 60 px
            // for one second, then shrinks 1 px every 5 ms back to 0, about 300 ms plus invoke
            // time.
            Task.Factory.StartNew(() =>
            {
                labelDetected.InvokeIfRequired(label =>
                {
                    label.Visible = true;
                    label.Height = 60;
                });
                Thread.Sleep(1000);
                foreach (var i in Enumerable.Repeat(0, 60))
                {
                    labelDetected.InvokeIfRequired(label => label.Height--);
                    Thread.Sleep(5);
                }
            });
        }
    }
}
