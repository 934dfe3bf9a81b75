/*
 * Tests the receiver error paths over a ReceiverRig pty pair. The cases are a device process
 * replaying damaged sentences, a test thread writing bare-line-feed sentences, a silent device, a
 * receiver that was never enabled, and replies written by the test while two commands are pending.
 * Handlers collect events into locals, and the test polls them with ReceiverRig.WaitFor because
 * they arrive after the triggering call returns. Receivers are disposed before the rig stops its
 * processes and deletes the pty directory.
 */
extern alias lib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using lib::SELVEREN.GIS.Devices;
using lib::SELVEREN.GIS.Devices.Commands;
using lib::SELVEREN.GIS.Devices.Hemisphere;
using Xunit;

namespace SELVEREN.Tests.Receivers
{
    /// <summary>
    /// The error paths the receiver jobs rest on: bad sentences, silent devices, closed ports and
    /// replies a command rejects.
    /// </summary>
    public class ReceiverFaults
    {
        [Fact]
        public void BadSentencesAreReportedAndTheGoodOnesStillMakePositions()
        {
            // faults.nmea: a good GGA and GSA, a GGA with a wrong checksum, a cut-off GGA.
            using (var rig = new ReceiverRig().WithDevice("faults.nmea", "--nmea-only"))
            {
                // The generic NMEA receiver is built directly, without a host, and reads the rig's
                // product port.
                var receiver = new NmeaGnssReceiver(ReceiverRig.Logger);
                var checksumFailed = new List<string>();
                var parseFailed = new List<string>();
                var positions = new List<double>();
                // Each handler keeps only the first raw string of its event.
                receiver.NmeaChecksumFailed += (s, e) => checksumFailed.Add(e.NmeaStrings[0]);
                receiver.NmeaParseFailed += (s, e) => parseFailed.Add(e.NmeaStrings[0]);
                receiver.GnssPositionReceived += (s, e) => positions.Add(e.Position.Longitude);
                receiver.SetDataProvider(rig.Provider());

                receiver.Enable();

                // Only the positions and the parse failure are waited for. The checksum list is
                // read without waiting, so this relies on the bad-checksum sentence being handled
                // before the cut-off one.
                Assert.True(ReceiverRig.WaitFor(() => positions.Count >= 2 && parseFailed.Count >= 1));
                Assert.StartsWith("$GPGGA,101501.00,", checksumFailed[0]);
                // The reported text ends where the sentence was cut off, with no checksum part.
                Assert.Equal("$GPGGA,101502.00,4807.03", parseFailed[0]);
                // 11.516666666666667 is 11 + 31/60, which is an NMEA longitude of 01131.0000
                // (degrees and minutes) in decimal degrees. It is compared to nine decimals.
                Assert.All(positions, longitude => Assert.Equal(11.516666666666667, longitude, 9));
                receiver.Dispose();
            }
        }

        [Fact]
        public void ADeviceEndingItsLinesWithLineFeedsAloneIsDetected()
        {
            // No device process runs here. The test opens the device end of the pty itself, with a
            // one-byte buffer, so each write goes straight through.
            using (var rig = new ReceiverRig())
            using (var device = new FileStream(rig.DevicePort, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
            using (var host = rig.Host())
            {
                // The sentence ends in a bare \n, not \r\n.
                var sentence = Encoding.ASCII.GetBytes("$GNGGA,101500.00,4807.0380,N,01131.0000,E,1,06,1.0,545.4,M,46.9,M,,*79\n");
                // This local is captured by the writer thread and cleared after detection to end
                // its loop.
                var streaming = true;
                var writer = new System.Threading.Thread(() =>
                {
                    while (streaming)
                    {
                        device.Write(sentence, 0, sentence.Length);
                        device.Flush();
                        // A sentence every 100 ms keeps data flowing for as long as
                        // DetectReceiverType runs.
                        System.Threading.Thread.Sleep(100);
                    }
                });
                writer.Start();

                var detected = host.DetectReceiverType();
                streaming = false;
                // Join stops the writer before the stream and the rig are disposed under it.
                writer.Join();

                Assert.True(detected);
                Assert.IsType<NmeaGnssReceiver>(host.Current);
            }
        }

        [Fact]
        public void ASilentDeviceIsNotDetectedAndItsCommandsTimeOut()
        {
            using (var rig = new ReceiverRig())
            {
                using (var host = rig.Host())
                {
                    // With nothing on the line, detection fails and no receiver becomes current.
                    // The host is disposed before a new provider opens the same port.
                    Assert.False(host.DetectReceiverType());
                    Assert.Null(host.Current);
                }

                var receiver = new HemisphereReceiver(ReceiverRig.Logger);
                receiver.SetDataProvider(rig.Provider());
                receiver.Enable();
                ReceiverCommand timedOut = null;
                receiver.CommandTimeout += (s, e) => timedOut = e;
                var command = HemisphereCommands.JtCommand;
                // Shortens the wait so that the timeout comes after 200 ms.
                command.Timeout = TimeSpan.FromMilliseconds(200);

                // Passing true makes SendCommand return only once the command has ended. The last
                // test instead sends without it and waits on CommandWaitHandle.
                var result = receiver.SendCommand(command, true);

                Assert.False(result.CompletedSuccessfully);
                Assert.IsType<TimeoutException>(result.Exception);
                // The timeout event may arrive after SendCommand returns, so it is polled; it must
                // carry the same command object.
                Assert.True(ReceiverRig.WaitFor(() => timedOut != null));
                Assert.Same(command, timedOut);
                receiver.Dispose();
            }
        }

        [Fact]
        public void ACommandOnAClosedPortFails()
        {
            using (var rig = new ReceiverRig())
            {
                // Enable is never called, so the port is not open and the send ends with an
                // IOException rather than a timeout.
                var receiver = new HemisphereReceiver(ReceiverRig.Logger);
                receiver.SetDataProvider(rig.Provider());

                var result = receiver.SendCommand(HemisphereCommands.JSave, true);

                Assert.False(result.CompletedSuccessfully);
                Assert.IsType<IOException>(result.Exception);
            }
        }

        [Fact]
        public void OtherRepliesPassOnAndARejectedReplyFailsTheCommand()
        {
            using (var rig = new ReceiverRig())
            using (var device = new FileStream(rig.DevicePort, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
            {
                // The test writes the replies on the device end itself, which fixes their order.
                var receiver = new HemisphereReceiver(ReceiverRig.Logger);
                receiver.SetDataProvider(rig.Provider());
                receiver.Enable();
                var ggas = 0;
                receiver.GgaReceived += (s, e) => ggas++;
                var info = HemisphereCommands.ReceiverInfo;
                var subscription = HemisphereCommands.JkCommand;
                // Neither send waits, so both commands are pending when the replies arrive.
                var infoResult = receiver.SendCommand(info);
                var subscriptionResult = receiver.SendCommand(subscription);

                // A reply for the other pending command and a sentence come first, then a JI
                // reply whose serial number is empty.
                var reply = Encoding.ASCII.GetBytes(
                    "$>JK,12/31/2030,0\r\n" +
                    "$GPGGA,101500.00,4807.0380,N,01131.0000,E,1,06,1.0,545.4,M,46.9,M,,*67\r\n" +
                    "$>JI,,1,7,26022020,01/01/2020,12/31/2030,6.4Aa01a,1.2\r\n");
                device.Write(reply, 0, reply.Length);
                device.Flush();

                // The info command does finish, but with ReceiverCommandFailedException as its
                // result.
                Assert.True(infoResult.CommandWaitHandle.WaitOne(5000));
                Assert.IsType<ReceiverCommandFailedException>(infoResult.Exception);
                // The JK line went to the subscription command even though the info command was
                // also waiting, and its date field became DateCode.
                Assert.True(subscriptionResult.CompletedSuccessfully);
                Assert.Equal("12/31/2030", subscription.DateCode);
                // The GGA between the two replies is still raised as a sentence, exactly once.
                Assert.True(ReceiverRig.WaitFor(() => ggas == 1));
                receiver.Dispose();
            }
        }
    }
}
