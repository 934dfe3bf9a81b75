/*
 * Describes one schema step from PreUpdateVersion to PostUpdateVersion and supplies its SQL
 * batches and an optional finalizer object. An instance is built in one of two ways. From a script
 * string, the script is split on GO at construction and an optional finalizer is stored. From two
 * prefixes, GetSchema reads an embedded text resource named after the target version, and
 * GetPostSchemaUpdateFinalizer creates a type named after it by reflection. Equality and hashing
 * use only the two versions, so two updates between the same versions compare equal whatever their
 * scripts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace SELVEREN.Common.Data.Schema
{
    /// <summary>
    /// A representation of a schema update.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "SchemaUpdate",
        Namespace = "http://www.fieldtools.example/schemaupdate",
        IsNullable = false)]
    public class SchemaUpdate
    {
        /// <summary>
        /// The schema file extension.
        /// </summary>
        private const string SchemaFileExtension = ".txt";

        /// <summary>
        /// The schema prefix.
        /// </summary>
        private readonly string _schemaPrefix;

        /// <summary>
        /// The schema updater prefix.
        /// </summary>
        private readonly string _schemaUpdaterPrefix;

        /// <summary>
        /// The schema.
        /// </summary>
        private IList<string> _schema;

        /// <summary>
        /// The finalizer.
        /// </summary>
        private IPostSchemaUpdateFinalizer _finalizer;

        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaUpdate"/> class.
        /// </summary>
        public SchemaUpdate(
            SchemaVersion preUpdateVersion, 
            SchemaVersion postUpdateVersion,
            string schemaPrefix,
            string schemaUpdaterPrefix)
        {
            // This constructor leaves _schema and _finalizer null, which makes GetSchema and
            // GetPostSchemaUpdateFinalizer resolve both from the prefixes on every call.
            _schemaPrefix = schemaPrefix;

            _schemaUpdaterPrefix = schemaUpdaterPrefix;

            PreUpdateVersion = preUpdateVersion;

            PostUpdateVersion = postUpdateVersion;
        }

        /// <summary>
        /// For XML deserialization, which sets only the two versions.
        /// </summary>
        public SchemaUpdate()
        {
        }

        /// <summary>
        /// Gets or sets the post update version.
        /// </summary>
        public SchemaVersion PostUpdateVersion { get; set; }

        /// <summary>
        /// Gets or sets the pre update version.
        /// </summary>
        public SchemaVersion PreUpdateVersion { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaUpdate"/> class.
        /// </summary>
        public SchemaUpdate(
            SchemaVersion preUpdateVersion,
            SchemaVersion postUpdateVersion,
            string schema,
            IPostSchemaUpdateFinalizer finalizer)
        {
            if (schema == null)
            {
                throw new ArgumentNullException("schema");    
            }

            PreUpdateVersion = preUpdateVersion;

            PostUpdateVersion = postUpdateVersion;

            // Splitting on each occurrence of GO turns the script into batches; pieces keep their
            // surrounding whitespace, and a trailing GO leaves an empty last piece, so "A GO B GO"
            // gives "A ", " B " and "".
            _schema = Regex.Split(schema, "GO", RegexOptions.Compiled);

            // A null finalizer is kept as null; since this constructor sets no updater prefix,
            // GetPostSchemaUpdateFinalizer then returns null.
            _finalizer = finalizer;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaUpdate"/> class.
        /// </summary>
        public SchemaUpdate(
            SchemaVersion preUpdateVersion,
            SchemaVersion postUpdateVersion,
            string schema) : this(preUpdateVersion, postUpdateVersion, schema, (IPostSchemaUpdateFinalizer)null)
        {
        }

        /// <summary>
        /// Compares two instances of the schema version class.
        /// </summary>
        /// <param name="left">
        /// The left version.
        /// </param>
        /// <param name="right">
        /// The right version.
        /// </param>
        /// <returns>
        /// True if is the same instance, or has the same fields, false otherwise.
        /// </returns>
        public static bool operator ==(SchemaUpdate left, SchemaUpdate right)
        {
            // object.Equals handles null operands, returning true when both are null, before it
            // calls the virtual Equals override.
            return Equals(left, right);
        }

        /// <summary>
        /// Compares two instances of the schema version class.
        /// </summary>
        /// <param name="left">
        /// The left version.
        /// </param>
        /// <param name="right">
        /// The right version.
        /// </param>
        /// <returns>
        /// True if is not the same instance, and does not have the same fields, false otherwise.
        /// </returns>
        public static bool operator !=(SchemaUpdate left, SchemaUpdate right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Determines whether or not the current object is equal to the specified object.
        /// </summary>
        /// <param name="obj">
        /// The object to compare to this instance.
        /// </param>
        /// <returns>
        /// True if the objects are equal, false otherwise.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type check means an instance of a derived class never equals a
            // SchemaUpdate.
            if (obj.GetType() != typeof(SchemaUpdate))
            {
                return false;
            }

            return Equals((SchemaUpdate)obj);
        }

        /// <summary>
        /// Gets the hash code of this instance.
        /// </summary>
        /// <returns>
        /// An integer representing a hash code of this instance.
        /// </returns>
        public override int GetHashCode()
        {
            var temp = PreUpdateVersion != null ? PreUpdateVersion.GetHashCode() : 0;
            // Multiplication binds tighter than ^, so this is (pre * 397) XOR post; with hashes 1
            // and 2 the result is 397 ^ 2 = 399, and overflow wraps in the default unchecked
            // context.
            temp = temp * 397 ^ (PostUpdateVersion != null ? PostUpdateVersion.GetHashCode() : 0);
            return temp;
        }

        /// <summary>
        /// Determines if the object is equal to this instance.
        /// </summary>
        /// <param name="other">
        /// The other schema update instance.
        /// </param>
        /// <returns>
        /// True if the instances are equal, false otherwise.
        /// </returns>
        public bool Equals(SchemaUpdate other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Only the versions are compared, matching GetHashCode; the script, finalizer and
            // prefixes play no part.
            return Equals(other.PreUpdateVersion, PreUpdateVersion) && 
                Equals(other.PostUpdateVersion, PostUpdateVersion);
        }

        /// <summary>
        /// Gets the post schema update finalizer.
        /// </summary>
        /// <returns>
        /// The finalizer.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Thrown when the finalizer cannot be determined.
        /// </exception>
        public IPostSchemaUpdateFinalizer GetPostSchemaUpdateFinalizer()
        {
            // With neither a supplied finalizer nor an updater prefix there is nothing to resolve,
            // so null means the update has no finalization step.
            if (_finalizer == null && string.IsNullOrEmpty(_schemaUpdaterPrefix))
            {
                return null;
            }

            if (_finalizer != null)
            {
                return _finalizer;
            }

            // The name joins the prefix, .Update, and the post-update major and minor values with
            // an underscore; prefix App.Updaters with Major 2 and Minor 1 gives
            // App.Updaters.Update2_1.
            var typeName = _schemaUpdaterPrefix + ".Update" + PostUpdateVersion.Major + "_" + PostUpdateVersion.Minor;

            // Type.GetType given a name without an assembly qualifier searches only the calling
            // assembly and mscorlib, and returns null when nothing matches.
            var type = Type.GetType(typeName);

            if (type != null)
            {
                // A new instance is created on every call and is not stored; a found type that
                // does not implement IPostSchemaUpdateFinalizer yields null through the as cast.
                return Activator.CreateInstance(type) as IPostSchemaUpdateFinalizer;
            }

            throw new InvalidOperationException("Could not find the post schema update finalizer.");
        }

        /// <summary>
        /// Gets the schema update script.
        /// </summary>
        /// <returns>
        /// The lines of the update script.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Thrown when the file cannot be found.
        /// </exception>
        public IList<string> GetSchema()
        {
            // With neither a stored script nor a resource prefix there is no source, so this case
            // throws rather than returning an empty list.
            if (_schema == null && string.IsNullOrEmpty(_schemaPrefix))
            {
                throw new InvalidOperationException("The schema cannot be found.");
            }

            if (_schema != null)
            {
                return _schema;
            }

            // The resource name is the prefix, then .M with the major part, .V with the minor
            // part, and .txt; the exact text of each part comes from SchemaVersion.ToString.
            var path = _schemaPrefix + ".M" + PostUpdateVersion.ToString(SchemaVersion.FormatPartFlags.Major) +
                ".V" + PostUpdateVersion.ToString(SchemaVersion.FormatPartFlags.Minor) + SchemaFileExtension;

            // Resources are looked up in the assembly that contains SchemaUpdate, not in the
            // caller's assembly.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("The schema was not found at the specified resource path.");
                }

                using (var stringReader = new System.IO.StreamReader(stream))
                {
                    var value = stringReader.ReadToEnd();

                    // The text is split on GO just as in the script constructor, but the list is
                    // not kept in _schema, so every call reads the resource again.
                    var tokens = Regex.Split(value, "GO", RegexOptions.Compiled);

                    return tokens.ToList();
                }
            }
        }
    }
}
