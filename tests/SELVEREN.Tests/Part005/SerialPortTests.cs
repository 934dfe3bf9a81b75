/*
 * Tests the serial port wrappers on a linked pseudo-terminal pair made by socat. One end is opened
 * as the port, and the other is read and written as the device. A port is opened by Enable with a
 * callback that receives incoming bytes, and closed by Disable. Each test instance starts its own
 * socat and kills it in Dispose.
 */
extern alias lib;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using lib::SELVEREN.Common.IO.Ports;
using Xunit;

namespace SELVEREN.Tests.Part005
{
    // Job 10: a serial port over System.IO.Ports, on a pty pair made by socat.
    public sealed class SerialPortTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "p005-pty-" + Path.GetRandomFileName());
        private readonly Process _socat;

        public SerialPortTests()
        {
            Directory.CreateDirectory(_dir);
            // The raw and echo=0 options pass bytes through unchanged and stop the terminal
            // echoing them back.
            _socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={_dir}/port pty,raw,echo=0,link={_dir}/device") { UseShellExecute = false });
            // socat creates the links asynchronously, so this waits up to 50 × 100 ms for both
            // before any test runs.
            for (int i = 0; i < 50 && !(File.Exists(_dir + "/port") && File.Exists(_dir + "/device")); i++)
            {
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            _socat.Kill();
            _socat.WaitForExit(2000);
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ReadsOnItsOwnThreadAndWrites()
        {
            ISerialPort port = new SystemSerialPortProvider(_dir + "/port", 4800).GetPort();
            var received = new StringBuilder();
            var gotAll = new ManualResetEventSlim();
            const string sentence = "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n";

            port.Enable(data =>
            {
                // Data can arrive in pieces on another thread, so bytes are appended under a lock
                // and the event is set only once the whole sentence is present.
                lock (received)
                {
                    received.Append(Encoding.ASCII.GetString(data));
                    if (received.ToString().Contains(sentence)) gotAll.Set();
                }
            });
            Assert.True(port.IsOpen);
            Assert.False(port.BreakState);

            using (var device = new FileStream(_dir + "/device", FileMode.Open, FileAccess.ReadWrite))
            {
                byte[] bytes = Encoding.ASCII.GetBytes(sentence);
                device.Write(bytes, 0, bytes.Length);
                device.Flush();
                // The wait is bounded at five seconds, and on failure the message shows what did
                // arrive.
                Assert.True(gotAll.Wait(5000), "received: " + received);

                port.WriteLine("$JT");
                var reply = new byte[3];
                int read = 0;
                // Only the first three bytes are read and compared, so the line ending that
                // WriteLine adds is left unread. The read runs in a task so that a missing reply
                // fails after five seconds instead of hanging.
                var readTask = System.Threading.Tasks.Task.Run(() => { while (read < 3) read += device.Read(reply, read, 3 - read); });
                Assert.True(readTask.Wait(5000));
                Assert.Equal("$JT", Encoding.ASCII.GetString(reply));
            }

            port.Disable();
            Assert.False(port.IsOpen);
            port.Dispose();
        }

        [Fact]
        public void EnableFailsForAMissingPortAndNeedsACallback()
        {
            var port = new SystemSerialPort(_dir + "/nothing", 9600, false);
            // A null callback is refused with ArgumentNullException. With a callback, opening a
            // missing device fails with an IOException and the port stays closed.
            Assert.Throws<ArgumentNullException>(() => port.Enable(null));
            Assert.ThrowsAny<IOException>(() => port.Enable(data => { }));
            Assert.False(port.IsOpen);
        }
    }
}
