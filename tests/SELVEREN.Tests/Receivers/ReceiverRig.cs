extern alias lib;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using lib::SELVEREN.Common.Core;
using lib::SELVEREN.Common.IO.Ports;
using lib::SELVEREN.Common.Logging;
using lib::SELVEREN.GIS.Devices;
using lib::SELVEREN.GIS.Devices.Configurations;
using lib::SELVEREN.GIS.Devices.Hemisphere;
using log4net;
using Ninject;
using SELVEREN.GnssNav;

namespace SELVEREN.Tests.Receivers
{
    /// <summary>
    /// A socat pty pair: the product opens one end through the serial data provider, the receiver
    /// stand-in (GnssReceiver.exe) or the test itself sits on the other.
    /// </summary>
    sealed class ReceiverRig : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "rx" + Guid.NewGuid().ToString("N"));
        readonly Process _socat;
        Process _device;

        public ReceiverRig()
        {
            Directory.CreateDirectory(_dir);
            _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={ProductPort} pty,raw,echo=0,link={DevicePort}") { UseShellExecute = false });
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!(File.Exists(ProductPort) && File.Exists(DevicePort)) && DateTime.UtcNow < until)
                Thread.Sleep(20);
        }

        public string ProductPort => Path.Combine(_dir, "product");
        public string DevicePort => Path.Combine(_dir, "device");

        public static readonly ILogger Logger = new Log4NetLogger(LogManager.GetLogger("Receivers"));

        public static string Data(string name, [CallerFilePath] string source = "") => Path.Combine(Path.GetDirectoryName(source), name);

        /// <summary>Starts the receiver stand-in streaming the file, 10 epochs a second.</summary>
        public ReceiverRig WithDevice(string nmeaFile = "track.nmea", string options = "")
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GnssReceiver.exe");
            _device = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" \"{DevicePort}\" \"{Data(nmeaFile)}\" --interval 100 {options}") { UseShellExecute = false, RedirectStandardOutput = true });
            // It says so once it has the port open.
            _device.StandardOutput.ReadLineAsync().Wait(10000);
            return this;
        }

        public SerialPortGnssDataProvider Provider(int baudRate = 19200) => new SerialPortGnssDataProvider(new SystemSerialPortProvider(ProductPort, baudRate).GetPort(), ProductPort, baudRate);

        /// <summary>The host as the program builds it: receivers come from the Ninject kernel.</summary>
        public GnssReceiverHost Host()
        {
            var kernel = new StandardKernel();
            kernel.Bind<ILogger>().ToConstant(Logger);
            var host = new GnssReceiverHost(new KernelServiceProvider(kernel), Logger);
            host.RegisterReceiver<HemisphereReceiver>();
            host.UpdateDataProvider(Provider());
            return host;
        }

        /// <summary>A Hemisphere receiver detected on the stand-in and made current.</summary>
        public HemisphereReceiver Hemisphere(GnssReceiverHost host)
        {
            Xunit.Assert.True(host.DetectReceiverType());
            return Xunit.Assert.IsType<HemisphereReceiver>(host.Current);
        }

        public void Dispose()
        {
            foreach (var process in new[] { _device, _socat })
            {
                try
                {
                    if (process != null && !process.HasExited)
                        process.Kill();
                    process?.WaitForExit(2000);
                }
                catch (InvalidOperationException)
                {
                }
            }
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>Waits until the condition holds, at most five seconds.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }

    /// <summary>The store a caller of IGnssReceiver.Save hands in: named values in memory.</summary>
    sealed class MemorySettingStore : ISettingStore
    {
        readonly System.Collections.Generic.Dictionary<string, object> _values = new System.Collections.Generic.Dictionary<string, object>();

        public void Save(string setting, string value) => _values[setting] = value;
        public void Save(string setting, object value) => _values[setting] = value;
        public string Get(string setting) => Get<string>(setting);
        public T Get<T>(string setting) => _values.TryGetValue(setting, out var value) ? (T)value : default(T);
    }
}
