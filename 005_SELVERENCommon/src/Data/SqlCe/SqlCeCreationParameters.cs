using System;

namespace SELVEREN.Common.Data.SqlCe
{
    /// <summary>
    /// Represents the parameters for creating a SQL CE database.
    /// </summary>
    public class SqlCeCreationParameters : SqlCeConnectionParameters
    {
        /// <summary>
        /// Gets or sets the engine encryption mode.
        /// </summary>
        [SqlCeConnectionStringPropertyAttribute("Encryption Mode", SqlCeEncryptionMode.PlatformDefault)]
        public SqlCeEncryptionMode EncryptionMode { get; set; }

        /// <summary>
        /// Gets or sets a <see cref="Boolean"/> value indicating whether the 
        /// database is encrypted.  This property applies to SQL CE 3.5 SP1 
        /// databases.
        /// </summary>
        [SqlCeConnectionStringPropertyAttribute("Encrypt", false)]
        public Boolean Encrypt { get; set; }

        /// <summary>
        /// Gets the locale id of the database.  Set to 0 to ignore.
        /// </summary>
        [SqlCeConnectionStringPropertyAttribute("LCID", 0)]
        public Int32 LocaleId { get; set; }

        /// <summary>
        /// Gets a <see cref="Boolean"/> value indicating whether the database
        /// is case sensitive.
        /// </summary>
        [SqlCeConnectionStringPropertyAttribute("Case Sensitive", false)]
        public Boolean CaseSensitive { get; set; }
    }
}
