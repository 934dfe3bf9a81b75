using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;
using System.Linq;
    
namespace SELVEREN.Common.Data.Schema
{
    /// <summary>
    /// Represents a file that lists updates that can be performed to update the database.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "SchemaUpdateList",
        Namespace = "http://www.vendor.example/sahara/schemaupdatelist", IsNullable = false)]
    public class SchemaUpdateList
    {
        /// <summary>
        /// Gets or sets the list of updates.
        /// </summary>
        /// <value>The list of updates.</value>
        [XmlElement("SchemaUpdate")]
        public List<SchemaUpdate> SchemaUpdates { get; set; }

        /// <summary>
        /// Gets the updates that need to be applied to the schema, to take it from the
        /// version given to the latest known by this xml file.
        /// </summary>
        /// <param name="schemaVersion">Version of the database in its current state.</param>
        /// <returns></returns>
        public IList<SchemaUpdate> GetUpdatePath(SchemaVersion schemaVersion)
        {
            var ret = new List<SchemaUpdate>();

            SchemaVersion currentVersion = schemaVersion;
            SchemaUpdate update;
            while ((update = FindNextUpdate(currentVersion)) != null)
            {
                ret.Add(update);

                currentVersion = update.PostUpdateVersion;
            }

            return ret;
        }

        private SchemaUpdate FindNextUpdate(SchemaVersion schemaVersion)
        {
            if (SchemaUpdates != null && SchemaUpdates.Count > 0)
            {
                return SchemaUpdates.FirstOrDefault(s => s.PreUpdateVersion == schemaVersion);
            }

            return null;
        }

        public static void Serialize(Stream stream, SchemaUpdateList schemaUpdateList)
        {
            var serializer = new XmlSerializer(typeof(SchemaUpdateList));

            // All of the following XMLNS definitions are required
            var ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, "http://www.vendor.example/sahara/schemaupdate");
            ns.Add("scu", "http://www.vendor.example/sahara/schemaupdatelist");
            ns.Add("scv", "http://www.vendor.example/sahara/schemaversion");

            serializer.Serialize(stream, schemaUpdateList, ns);
        }

        public static SchemaUpdateList Deserialize(Stream stream)
        {
            var serializer = new XmlSerializer(typeof(SchemaUpdateList));

            var schemaUpdateList = (SchemaUpdateList)serializer.Deserialize(stream);

            return schemaUpdateList;
        }
    }
}
