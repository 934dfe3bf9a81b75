using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using SELVEREN.Common.Logging;
using SELVEREN.GIS.Devices.Commands;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    /// <summary>
    /// The JKL25 version 1.10 Firmware introduces a new command which allows the user to select the on PRN code with which
    /// the receiver will seek to acquire and track SBAS satellites while in 12CH mode. Ranging correction input remains
    /// available as specified in the TPU specification. Selection of PRN code can be of a specific SBAS provider using their
    /// specific system frames, or NONE for when the user only desires native GNSS. Additionally, SBAS ranging and correction
    /// input can be entirely disabled which will permit ONLY autonomous GNSS calculations – no corrections of any kind.
    /// </summary>
    public class JWaasPrnCommand : HemisphereAsciiCommand
    {
        private readonly List<SbasCluster> _sbasClusters = new List<SbasCluster>();
        private const string AsciiCommand = "$JWAASPRN\r\n";
        public const string ID = "JWAASPRN";
        private SBAS _mode;
        private List<string> _currentPrnList = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="JWaasPrnCommand"/> class.
        /// </summary>
        public JWaasPrnCommand()
            : base(ID, AsciiCommand)
        {
            // Setting the timeout
            Timeout = TimeSpan.FromSeconds(2);

            _sbasClusters.Add(new SbasCluster(SBAS.EGNOS, "120", "124", "126"));
            _sbasClusters.Add(new SbasCluster(SBAS.GAGAN, "127" ));
            _sbasClusters.Add(new SbasCluster(SBAS.MSAS, "129", "137" ));
            _sbasClusters.Add(new SbasCluster(SBAS.SDCM, "125", "141", "140"));
            _sbasClusters.Add(new SbasCluster(SBAS.WAAS, "133", "135", "138" ));

        }

        ///  Sets the SBAS Command on/off of which SBAS is active if any.
        /// <example><code>
        /// hemisphereReceiverInstance.WaasCommand.Mode = SBAS.EGNOS;
        /// </code></example>
        public SBAS Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                UpdateCommandMode();
            }
        }

        /// <summary>
        /// Contains the list of current active PRN return by receiver
        /// </summary>
        public List<string> CurrentPrnCodes
        {
            get { return _currentPrnList; }
            set
            {
                _currentPrnList = value;
            }
        }

        /// <summary>
        /// If the supplied mode is not Auto or None then the right SBAS PRNs are appended.
        /// Then the command will be rebuild
        /// </summary>
        private void UpdateCommandMode()
        {
            //$JWAASPRN,120,124,126
            var commandBuilder = new StringBuilder();
            commandBuilder.Append("$JWAASPRN");
            switch (_mode)
            {
                case SBAS.Auto:
                    commandBuilder.Append(",AUTO");
                    break;
                case SBAS.EGNOS:
                case SBAS.GAGAN:
                case SBAS.MSAS:
                case SBAS.SDCM:
                case SBAS.WAAS:

                    ReadOnlyCollection<string> prnCodes = _sbasClusters.First(cluster => cluster.SbasCode == _mode).PrnCodes;
                    foreach (string strPrn in prnCodes)
                    {
                        commandBuilder.Append(","+strPrn);
                    }
                    break;
                case SBAS.None:
                    commandBuilder.Append(",0");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            commandBuilder.Append("\r\n");
            UpdateCommand(commandBuilder.ToString());
        }

        protected override ParseResult ProcessChar(char ch, ReceiverReplyArgs args)
        {
            string thisCommand = ToString() + "\r\n";
            FixedResponse = thisCommand.Length > AsciiCommand.Length ? "$>\r\n" : string.Empty; 
            return base.ProcessChar(ch, args);
        }

        protected override bool OnFieldParsed(string fieldData, int fieldIndex, ILogger logger)
        {
            IEnumerable<SbasCluster> foundClusters =
                _sbasClusters.Where(cluster => cluster.PrnCodes.Contains(fieldData));

            var foundClustersArray = foundClusters as SbasCluster[] ?? foundClusters.ToArray();
            int foundClustersCount = foundClustersArray.Count();

            if (fieldIndex == 0)
                _currentPrnList.Clear();

            if (!fieldData.Contains("AUTO"))
                if (!_currentPrnList.Contains(fieldData))
                        _currentPrnList.Add(fieldData);

            if (fieldData.Equals("AUTO"))
            {
                _mode = SBAS.Auto;
            }
            else if (foundClustersCount == 1)
            {
                _mode = foundClustersArray.First().SbasCode;
            }

            if (fieldData.Equals("0"))
            {
                if (_currentPrnList.All(s => s=="0"))
                    _mode = SBAS.None;
            }

            return true;
        }
    }

    public class SbasCluster
    {
        private readonly List<string> _prnList;
        private readonly SBAS _sbasCode;

        public SbasCluster(SBAS sbasCode, params string[] prnCodes)
        {
            _sbasCode = sbasCode;
            _prnList = new List<string>(prnCodes);
        }

        /// <summary>
        /// Gets the Sbas code.
        /// </summary>
        public SBAS SbasCode
        {
            get
            {
                return _sbasCode;
            }
        }

        /// <summary>
        /// Gets the prn codes.
        /// </summary>
        public ReadOnlyCollection<string> PrnCodes
        {
            get { return new ReadOnlyCollection<string>(_prnList); }
        }
    }
}
