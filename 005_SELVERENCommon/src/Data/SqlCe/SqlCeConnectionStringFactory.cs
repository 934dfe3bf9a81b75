using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace SELVEREN.Common.Data.SqlCe
{
    /// <summary>
    /// Static class for making SQL CE connection strings with parameters.
    /// </summary>
    public static class SqlCeConnectionStringFactory
    {
        private const string DataSourceFormat = "Data Source = '{0}';";
        private const string PasswordFormat = "Password = '{0}';";
        private const string EnlistFormat = "Enlist = '{0}';";
        private const string EncryptionModeFormat = "Encryption Mode = '{0}';";
        private const string EncryptFormat = "Encrypt = '{0}';";
        private const string MaxBufferSizeFormat = "Max Buffer Size = {0};";
        private const string MaxDatabaseSizeFormat = "Max Database Size = {0}";
        private const string FileModeFormat = "File Mode = '{0}';";
        private const string DefaultLockTimeoutFormat = "Default Lock Timeout = {0};";
        private const string DefaultLockEscalationFormat = "Default Lock Escalation = {0};";
        private const string FlushIntervalFormat = "Flush Interval = {0};";
        private const string AutoshrinkThresholdFormat = "Autoshrink Threshold = {0};";
        private const string TempPathFormat = "Temp Path = '{0}';";
        private const string TempFileMaxSizeFormat = "Temp File Max Size = {0};";
        private const string PersistSecurityInfoFormat = "Persist Security Info = '{0}';";
        private const string LocaleIdentifierFormat = "LCID = {0};";
        private const string CaseSensitiveFormat = "Case Sensitive = '{0}';";

        /// <summary>
        /// Gets a <see cref="String"/> with connection parameters for SQL CE.
        /// </summary>
        /// <param name="parameters">An instance of
        /// <see cref="SqlCeConnectionParameters"/> that holds the parameters
        /// for the connection string.</param>
        /// <returns>Returns a connection string that contains the proper
        /// format for SQL CE and also contains the values specified in the
        /// <paramref name="parameters"/> parameter.</returns>
        public static string GetSqlCeConnectionString(
            SqlCeConnectionParameters parameters)
        {
            return GetStringForSqlCeConnectionParameters(parameters);
        }

        /// <summary>
        /// gets a <see cref="String"/> with connection and creation parameters
        /// for SQL CE 3.5.
        /// </summary>
        /// <param name="parameters">An instance of <see cref="SqlCeCreationParameters"/>
        /// that holds the parameters" for the connection string.</param>
        /// <returns>Returns a connection string that contains the proper
        /// format for SQL CE and also contains the values specified in the
        /// <paramref name="parameters"/> parameter.</returns>
        public static string GetSqlCeCreationString(
            SqlCeCreationParameters parameters)
        {
            return GetStringForSqlCeConnectionParameters(parameters) + GetStringForSqlCeCreationParameters(parameters);
        }

        private static string GetStringForSqlCeCreationParameters(
            SqlCeCreationParameters parameters)
        {
            //get the type information using reflection for the properties declared on the creation parameters type
            //then hand off to an overload
            PropertyInfo[] properties = typeof(SqlCeCreationParameters).GetProperties(
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            return ParseSqlCeConnectionProperties(parameters, properties);
        }

        private static string GetStringForSqlCeConnectionParameters(
            SqlCeConnectionParameters parameters)
        {
            //get the type information using reflection for the connection parameters type
            //then hand off to an overload
            PropertyInfo[] properties = typeof(SqlCeConnectionParameters).GetProperties();
            return ParseSqlCeConnectionProperties(parameters, properties);
        }

        private static string ParseSqlCeConnectionProperties(
            object source, IEnumerable<PropertyInfo> properties)
        {
            StringBuilder sb = new StringBuilder();
            foreach (PropertyInfo property in properties)
            {
                //look for a SqlCeConnectionStringPropertyAttribute for this property
                var attribute = (SqlCeConnectionStringPropertyAttribute)Attribute.GetCustomAttribute(property,
                    typeof(SqlCeConnectionStringPropertyAttribute));

                if (attribute != null)
                {
                    //we found a SqlCeConnectionStringPropertyAttribute, get the value of
                    //the property for the parameters so we can build out the connection string
                    object parameterValue = property.GetValue(source, null);

                    if (!parameterValue.Equals(attribute.DefaultPropertyValue) == true)
                    {
                        //the value of the parameter is not the default value, so we append
                        //the value to the connection string
                        string convertedPropertyValue = parameterValue.ToString();

                        if (property.PropertyType == typeof(SqlCeEncryptionMode))
                        {
                            convertedPropertyValue = GetStringForSqlCeEncryptionMode((SqlCeEncryptionMode)parameterValue);
                        }

                        if (property.PropertyType == typeof(SqlCeFileMode))
                        {
                            convertedPropertyValue = GetStringForSqlCeFileMode((SqlCeFileMode)parameterValue);
                        }

                        sb.AppendFormat(
                            CultureInfo.InvariantCulture, "{0} = \"{1}\";",
                            attribute.PropertyName, convertedPropertyValue);
                    }
                }
            }

            return sb.ToString();
        }

        private static string GetStringForSqlCeEncryptionMode(
            SqlCeEncryptionMode encryptionMode)
        {
            string returnValue = string.Empty;
            switch (encryptionMode)
            {
                case SqlCeEncryptionMode.EngineDefault:
                    returnValue = "Engine Default";
                    break;
                case SqlCeEncryptionMode.PlatformDefault:
                    returnValue = "Platform Default";
                    break;
                case SqlCeEncryptionMode.Ppc2003Compatibility:
                    returnValue = "PPC2003 Compatibility";
                    break;
            }

            return returnValue;
        }

        private static string GetStringForSqlCeFileMode(SqlCeFileMode fileMode)
        {
            string returnValue = string.Empty;
            switch (fileMode)
            {
                case SqlCeFileMode.Exclusive:
                    returnValue = "Exclusive";
                    break;
                case SqlCeFileMode.ReadWrite:
                    returnValue = "Read Write";
                    break;
                case SqlCeFileMode.SharedRead:
                    returnValue = "Shared Read";
                    break;
                case SqlCeFileMode.ReadOnly:
                    returnValue = "Read Only";
                    break;
            }

            return returnValue;
        }
    }
}
