using System;
using System.IO;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace SELVEREN.Common.Licensing
{
    public class CryptoSharp
    {
        /// <summary>
        /// The decryption hex string length
        /// </summary>
        public const int DecryptionHexKeyLength = 48;

        /// <summary>
        /// The text to encrypt length.
        /// If changing, note that Embed in Unlock Code and Validate Key Code both assume that the TextToEncrypt is 16 bytes.
        /// </summary>
        public const int TextToEncryptLength = 16;

        /// <summary>
        /// The separator between the groups of a key.
        /// </summary>
        public const string SEPARATOR = " - ";

        /// <summary>
        /// The variable to hold the original string value
        /// </summary>
        private string _originalString;

        /// <summary>
        /// The variable to hold the encrypted string
        /// </summary>
        private string _cryptedString;

        /// <summary>
        /// Shared Secret Key between Encoder and Decoder
        /// </summary>
        private static readonly Byte[] Bytes = Encoding.ASCII.GetBytes("CHANGEME");

        /// <summary>
        /// Default Constructor
        /// </summary>
        public CryptoSharp()
        {
            _originalString = "";
            _cryptedString = "";
        }

        /// <summary>
        /// This is the main encryption function it takes the string and encrypts it
        /// </summary>
        /// <param name="textToEncrypt">The text to encrypt.</param>
        /// <returns></returns>
        public string Encrypt(string textToEncrypt)
        {
            _originalString = textToEncrypt;

            if (String.IsNullOrEmpty(_originalString))
            {
                throw new InvalidOperationException("The string which needs to be encrypted cannot be null.");
            }

            if (textToEncrypt.Length != TextToEncryptLength)
            {
                throw new ArgumentOutOfRangeException("The string must be exactly " + TextToEncryptLength + " characters long.");
            }

            var desCrypto = new DESCryptoServiceProvider();

            var memoryStream = new MemoryStream();
            var cryptoStream = new CryptoStream(memoryStream, desCrypto.CreateEncryptor(Bytes, Bytes), CryptoStreamMode.Write);
            var writer = new StreamWriter(cryptoStream);
            
            writer.Write(_originalString);
            writer.Flush();
            cryptoStream.FlushFinalBlock();
            writer.Flush();

            _cryptedString = Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);

            /*
             * It looks like Base64 encryption isn't compatible with hex file names
             * (well, it's compatible, but some characters fall outside of the alpha-numeric,)
             * so we'll convert to a hex string
             */
            string ret = ByteArrayToHexString(memoryStream.GetBuffer(), (int)memoryStream.Length);
            return ret;
        }

        public static string EmbedLevelIntoUnlockCode(string shorterKey, int levelToEmbed)
        {
            // Use a seed of 1 to 15 so the plugin doesn't need a seed to extract the level.
            var random = new Random(Environment.TickCount);
            var seed = random.Next(1, TextToEncryptLength);

            string embedInto = levelToEmbed.ToString("X4");
            string ret = string.Empty;

            int product = 0, i = 0, j = 0;
            for (int x = 0; i + j < 12; x++)
            {
                product += x;

                if (x > 0 && ((product % seed == 0) || (x % seed == 1)))
                {
                    if (i < embedInto.Length)
                    {
                        ret += embedInto[i];
                        i++;
                        continue;
                    }
                }

                if (j < shorterKey.Length)
                {
                    ret += shorterKey[j];
                    j++;
                }
            }

            return ret + (seed - 1).ToString("X1");
        }

        public static bool TryExtractUnlockCodeAndLevel(string key, out string unlockCode, out int level)
        {
            key = key.Replace(SEPARATOR, string.Empty);

            try
            {
                // Extract a seed of 1 to 15
                var seed = int.Parse(key[key.Length - 1].ToString(CultureInfo.InvariantCulture), NumberStyles.HexNumber) + 1;
                var product = 0;

                var i = 0;
                var j = 0;
                var k = new StringBuilder();
                var levelStr = new StringBuilder();
                for (int x = 0; i < 12; x++)
                {
                    product += x;

                    if (x > 0 && ((product % seed == 0) || (x % seed == 1)))
                    {
                        if (levelStr.Length < 4)
                        {
                            levelStr.Append(key[i]);
                            i++;
                            continue;
                        }
                    }
                    
                    if (k.Length < 8)
                    {
                        k.Append(key[i]); i++;
                    }
                    else if (x > 255)
                    {
                        unlockCode = null;
                        level = -1;
                        return false;
                    }
                }

                unlockCode = k.ToString();
                level = int.Parse(levelStr.ToString(), NumberStyles.HexNumber);
                return true;
            }
            catch (Exception)
            {
                unlockCode = null;
                level = -1;
                return false;
            }
        }

        /// <summary>
        /// This is the main decryption function it takes the string and decrypts
        /// the string that was crypted by this class or matches the encrpytion
        /// methods used by this class
        /// </summary>
        /// <param name="hexToDecrypt">String to decrypt</param>
        /// <returns></returns>
        public string Decrypt(string hexToDecrypt)
        {
            _originalString = hexToDecrypt;

            if (String.IsNullOrEmpty(_originalString))
            {
                throw new InvalidOperationException("The string which needs to be decrypted cannot be null.");
            }

            if (_originalString.Length != DecryptionHexKeyLength)
            {
                throw new ArgumentOutOfRangeException("The string which needs to be decrypted must be exactly " + DecryptionHexKeyLength 
                    + " in length.");
            }
            
            var unfilteredBinaryKey = HexStringToByteArray(_originalString);
            
            _originalString = Convert.ToBase64String(unfilteredBinaryKey, 0, unfilteredBinaryKey.Length);
            
            var des = new DESCryptoServiceProvider();

            var memoryStream = new MemoryStream(Convert.FromBase64String(_originalString));
            var cryptoStream = new CryptoStream(memoryStream, des.CreateDecryptor(Bytes, Bytes), CryptoStreamMode.Read);
            var reader = new StreamReader(cryptoStream);
            _cryptedString = reader.ReadToEnd();

            return _cryptedString;
        }

        private static byte[] HexStringToByteArray(string hexString)
        {
            var bytes = new byte[hexString.Length / 2];
            
            for (var i = 0; i < hexString.Length; i += 2)
            {
                bytes[i / 2] = byte.Parse(hexString[i] + hexString[i + 1].ToString(), NumberStyles.HexNumber);
            }

            return bytes;
        }

        private static string ByteArrayToHexString(byte[] bytes, int length)
        {
            var hexString = new StringBuilder(length);

            for (var i = 0; i < length; ++i)
            {
                hexString.Append(String.Format("{0:X2}", bytes[i]));
            }

            return hexString.ToString();
        }
    }
}
