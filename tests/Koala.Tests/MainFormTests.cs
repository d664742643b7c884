/*
 * Shows MainForm on the test thread and pumps its messages until a condition is met or a deadline
 * passes. With the frames folder it waits until the result box holds the decoded digits and the
 * status bar reports a detection. With no camera it waits until the status label leaves its
 * connecting text.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SelteLor.Applications.Koala.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void ShowsTheScannedBarcodeAndFrameTimings()
        {
            Environment.SetEnvironmentVariable("DIRECTSHOW_FRAMES", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "frames"));
            using (var form = new MainForm())
            {
                form.Show();
                var statusBar = (StatusStrip)form.Controls["statusBar"];
                DateTime deadline = DateTime.UtcNow.AddSeconds(20);
                while ((form.Controls["textResult"].Text != "4006381333931" || !statusBar.Items["status"].Text.StartsWith("Last"))
                    && DateTime.UtcNow < deadline)
                {
                    // No Application.Run drives this form, so DoEvents is what processes its
                    // queued messages while the test waits.
                    Application.DoEvents();
                    Thread.Sleep(10);
                }

                Assert.Equal("4006381333931", form.Controls["textResult"].Text);
                // The \d allows only a single-digit beam count.
                Assert.Matches(@"^Last detection had matches on \d beams\.$", statusBar.Items["status"].Text);
                Assert.EndsWith("FPS", statusBar.Items["statusFrameRate"].Text);
                form.Close();
            }
        }

        [Fact]
        public void ShowsWhyTheWebcamCannotBeUsed()
        {
            Environment.SetEnvironmentVariable("DIRECTSHOW_FRAMES", null);
            using (var form = new MainForm())
            {
                form.Show();
                Control labelStatus = form.Controls["labelStatus"];
                DateTime deadline = DateTime.UtcNow.AddSeconds(10);
                while (labelStatus.Text == "Connecting to the webcam..." && DateTime.UtcNow < deadline)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }

                // The label is expected to carry the default message of DeviceNotFoundException.
                Assert.Equal(new DeviceNotFoundException().Message, labelStatus.Text);
                form.Close();
            }
        }
    }
}
