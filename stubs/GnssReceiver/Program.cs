// Stand-in for the GNSS receiver device (see README): a Hemisphere-style receiver on a serial
// port. It writes the NMEA sentences of a file, one epoch (GGA to GGA) per interval and looping
// at the end, to the port (one end of a socat pty pair), only the sentences its ASC settings
// enable, plus Bin1 position packets when $JBIN,1 is on. It answers the Hemisphere commands
// ($JT, $JK, $JI, $JSHOW, $JASC, $JBIN, $JBAUD, $JMODE, $JMASK, $JWAASPRN, $JNMEA, $JSAVE,
// $JRESET) from the state the set commands gave it.
// Usage: GnssReceiver.exe <port> <nmea file> [--interval ms] [--nmea-only] [--engine name]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace GnssReceiver
{
    /// <summary>
    /// Main splits the file into epochs and opens the port twice. The write stream is shared under
    /// WriteLock by the epoch loop on the main thread and by the replies from the command thread,
    /// which --nmea-only leaves unstarted. Commands change _state in place, except $JRESET, which
    /// swaps in a new State. WriteEpoch and Answer each read _state once per call. State.Factory
    /// reads _messages, so _messages must be set before Factory runs.
    /// </summary>
    internal static class Program
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly object WriteLock = new object();
        private static Stream _out;
        private static List<string> _messages;
        private static State _state;
        private static string _engine = "DF4r";

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: GnssReceiver.exe <port> <nmea file> [--interval ms] [--nmea-only] [--engine name]");
                return 2;
            }
            var interval = 1000;
            var nmeaOnly = false;
            for (var i = 2; i < args.Length; i++)
            {
                if (args[i] == "--interval") interval = int.Parse(args[++i], Inv);
                else if (args[i] == "--nmea-only") nmeaOnly = true;
                else if (args[i] == "--engine") _engine = args[++i];
            }
            var epochs = ReadEpochs(args[1]);
            _out = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            var input = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            _messages = epochs.SelectMany(e => e).Select(MessageOf).Distinct().ToList();
            _state = State.Factory();
            if (!nmeaOnly)
                new Thread(() => ReadCommands(input)) { IsBackground = true }.Start();
            Console.WriteLine("Receiver on " + args[0]);

            while (true)
            {
                foreach (var epoch in epochs)
                {
                    WriteEpoch(epoch);
                    Thread.Sleep(interval);
                }
            }
        }

        private static List<List<string>> ReadEpochs(string path)
        {
            var epochs = new List<List<string>>();
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.StartsWith("$")))
            {
                if (epochs.Count == 0 || MessageOf(line).EndsWith("GGA"))
                    epochs.Add(new List<string>());
                epochs[epochs.Count - 1].Add(line);
            }
            return epochs;
        }

        private static string MessageOf(string sentence)
        {
            var comma = sentence.IndexOf(',');
            return comma > 1 ? sentence.Substring(1, comma - 1) : sentence.Substring(1);
        }

        private static void WriteEpoch(List<string> epoch)
        {
            var text = new StringBuilder();
            var state = _state;
            foreach (var sentence in epoch)
            {
                double rate;
                if (state.Asc.TryGetValue(MessageOf(sentence) + "," + state.ThisPort, out rate) && rate > 0)
                    text.Append(sentence).Append("\r\n");
            }
            var bytes = Encoding.ASCII.GetBytes(text.ToString());
            double binRate;
            if (state.Bin.TryGetValue("1," + state.ThisPort, out binRate) && binRate > 0)
                bytes = bytes.Concat(Bin1(epoch)).ToArray();
            Write(bytes);
        }

        /// <summary>
        /// A Bin1 packet from the epoch's GGA and VTG: "$BIN", id, length, 52 bytes, checksum, CRLF.
        /// </summary>
        private static byte[] Bin1(List<string> epoch)
        {
            var gga = epoch.FirstOrDefault(s => MessageOf(s).EndsWith("GGA"));
            var vtg = epoch.FirstOrDefault(s => MessageOf(s).EndsWith("VTG"));
            if (gga == null)
                return new byte[0];
            var f = gga.Split('*')[0].Split(',');
            var quality = f[6] == "" ? 0 : int.Parse(f[6], Inv);
            var data = new MemoryStream();
            var w = new BinaryWriter(data);
            w.Write((byte)0);
            w.Write((byte)(f[7] == "" ? 0 : int.Parse(f[7], Inv)));
            w.Write((ushort)0);
            w.Write(0.0);
            w.Write(Degrees(f[2], f[3]));
            w.Write(Degrees(f[4], f[5]));
            w.Write(f[9] == "" ? 0f : float.Parse(f[9], Inv));
            double north = 0, east = 0;
            if (vtg != null)
            {
                var v = vtg.Split('*')[0].Split(',');
                double course, kmh;
                if (double.TryParse(v[1], NumberStyles.Float, Inv, out course) && double.TryParse(v[7], NumberStyles.Float, Inv, out kmh))
                {
                    north = kmh / 3.6 * Math.Cos(course * Math.PI / 180);
                    east = kmh / 3.6 * Math.Sin(course * Math.PI / 180);
                }
            }
            w.Write((float)north);
            w.Write((float)east);
            w.Write(0f);
            w.Write(0f);
            w.Write((ushort)(quality == 0 ? 0 : quality == 2 ? 4 : 2));
            w.Write((ushort)0);
            var payload = data.ToArray();
            var packet = new MemoryStream();
            var p = new BinaryWriter(packet);
            p.Write(Encoding.ASCII.GetBytes("$BIN"));
            p.Write((ushort)1);
            p.Write((ushort)payload.Length);
            p.Write(payload);
            p.Write((ushort)payload.Sum(b => b));
            p.Write(Encoding.ASCII.GetBytes("\r\n"));
            return packet.ToArray();
        }

        private static double Degrees(string value, string hemisphere)
        {
            if (value == "")
                return 0;
            var degreeDigits = value.IndexOf('.') - 2;
            var result = int.Parse(value.Substring(0, degreeDigits), Inv) + double.Parse(value.Substring(degreeDigits), Inv) / 60;
            return hemisphere == "S" || hemisphere == "W" ? -result : result;
        }

        private static void Write(byte[] bytes)
        {
            lock (WriteLock)
            {
                _out.Write(bytes, 0, bytes.Length);
                _out.Flush();
            }
        }

        private static void Reply(params string[] lines)
        {
            Write(Encoding.ASCII.GetBytes(string.Concat(lines.Select(l => "$>" + l + "\r\n"))));
        }

        private static void ReadCommands(Stream input)
        {
            var line = new StringBuilder();
            var buffer = new byte[256];
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (var i = 0; i < read; i++)
                {
                    var ch = (char)buffer[i];
                    if (ch == '\n')
                    {
                        var command = line.ToString().Trim();
                        line.Length = 0;
                        try
                        {
                            if (command.StartsWith("$J"))
                                Answer(command.Substring(1).Split(','));
                        }
                        catch (FormatException)
                        {
                            // A malformed command gets no reply.
                        }
                    }
                    else
                    {
                        line.Append(ch);
                    }
                }
            }
        }

        private static void Answer(string[] c)
        {
            var s = _state;
            var port = c.Length > 3 ? c[3] : s.ThisPort;
            switch (c[0] + (c.Length > 1 ? "" : "?"))
            {
                case "JT?":
                    Reply("JT," + _engine + "," + (s.Modes.Contains("GPSONLY") ? "GPS" : "GPS/GLONASS"));
                    break;
                case "JK?":
                    Reply("JK,12/31/2030," + s.Subscription);
                    break;
                case "JI?":
                    Reply("JI,810133,1,7,26022020,01/01/2020,12/31/2030,6.4Aa01a,1.2");
                    break;
                case "JSHOW?":
                    var lines = new List<string> { "JSHOW,THISPORT," + s.ThisPort };
                    lines.AddRange(s.Baud.Select(b => "JSHOW,BAUD," + b.Value + (b.Key == s.ThisPort ? "" : "," + b.Key)));
                    lines.AddRange(Outputs("ASC", s.Asc, s.ThisPort));
                    lines.AddRange(Outputs("BIN", s.Bin, s.ThisPort));
                    lines.Add("JSHOW,MASK," + s.Mask);
                    lines.Add("JSHOW,DIFF," + (s.Sbas == "0" ? "NONE" : "SBAS"));
                    if (s.Modes.Count > 0)
                        lines.Add("JSHOW,MODES," + string.Join(",", s.Modes));
                    Reply(lines.ToArray());
                    break;
                case "JASC":
                case "JBIN":
                    if (c.Length < 3)
                        return;
                    var outputs = c[0] == "JASC" ? s.Asc : s.Bin;
                    outputs[c[1] + "," + (port == "OTHER" ? s.OtherPort : port)] = double.Parse(c[2], Inv);
                    Reply("");
                    break;
                case "JBAUD":
                    s.Baud[c.Length > 2 ? (c[2] == "OTHER" ? s.OtherPort : c[2]) : s.ThisPort] = int.Parse(c[1], Inv);
                    Reply("");
                    break;
                case "JMODE":
                    if (c.Length < 3)
                        return;
                    s.Modes.Remove(c[1]);
                    if (c[2] == "YES")
                        s.Modes.Add(c[1]);
                    Reply("");
                    break;
                case "JMASK":
                    s.Mask = int.Parse(c[1], Inv);
                    Reply("");
                    break;
                case "JWAASPRN?":
                    Reply("JWAASPRN," + s.Sbas);
                    break;
                case "JWAASPRN":
                    s.Sbas = string.Join(",", c.Skip(1));
                    Reply("");
                    break;
                case "JNMEA":
                    if (c[1] == "PRECISION" && c.Length == 2)
                    {
                        Reply("JNMEA,PRECISION," + s.Precision);
                        return;
                    }
                    if (c[1] == "PRECISION")
                        s.Precision = int.Parse(c[2], Inv);
                    else if (c[1] == "GGAALLGNSS")
                        s.GgaAllGnss = c[2] == "YES";
                    Reply("");
                    break;
                // $JSAVE only sends the two reply lines and saves nothing, so the settings last
                // only as long as the process, unlike a Hemisphere receiver, whose $JSAVE keeps
                // them in its memory over a restart.
                case "JSAVE?":
                    Reply(" Saving Configuration. Please Wait...", " Save Complete");
                    break;
                case "JRESET?":
                case "JRESET":
                    _state = State.Factory();
                    Reply(" Saving Configuration. Please Wait...", " Save Complete");
                    break;
            }
        }

        private static IEnumerable<string> Outputs(string kind, Dictionary<string, double> outputs, string thisPort)
        {
            return outputs.Where(o => o.Value > 0).Select(o =>
            {
                var parts = o.Key.Split(',');
                return "JSHOW," + kind + "," + parts[0] + "," + o.Value.ToString("0.0", Inv) + (parts[1] == thisPort ? "" : "," + parts[1]);
            });
        }

        /// <summary>
        /// What the set commands change. ASC and BIN outputs are keyed "message,port".
        /// </summary>
        private class State
        {
            public string ThisPort = "PORTA";
            public string OtherPort = "PORTB";
            public Dictionary<string, int> Baud = new Dictionary<string, int>();
            public Dictionary<string, double> Asc = new Dictionary<string, double>();
            public Dictionary<string, double> Bin = new Dictionary<string, double>();
            public List<string> Modes = new List<string>();
            public int Mask = 5;
            public string Sbas = "AUTO";
            public int Precision = 5;
            public bool GgaAllGnss;
            public string Subscription = "0";

            public static State Factory()
            {
                var state = new State();
                state.Baud["PORTA"] = 19200;
                state.Baud["PORTB"] = 19200;
                state.Modes.Add("SURETRACK");
                // Sentences the file holds are output at 1 Hz until a command says otherwise.
                foreach (var message in _messages)
                    state.Asc[message + ",PORTA"] = 1;
                return state;
            }
        }
    }
}
