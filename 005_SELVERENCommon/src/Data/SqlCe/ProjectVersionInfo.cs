/*
 * Holds a project version and a provisioned schema version, writes them as XML under one fixed
 * default namespace, and compares instances by those two values. Sanitize rewrites a saved file in
 * place so that its default namespace declaration exactly matches the namespace the XmlRoot
 * attribute requires.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using SELVEREN.Common.Data.Schema;
using SELVEREN.Common.Serialization;

namespace SELVEREN.Common.Data.SqlCe
{
	[Serializable()]
	[XmlRootAttribute(ElementName = "ProjectVersionInfo",
		Namespace = "http://schemas.fieldsoft.example/schema/projectversioninfo",
		IsNullable = false)]
	public class ProjectVersionInfo
	{
		/// <summary>
		/// Matches a default xmlns declaration whose value ends in projectversioninfo; Sanitize
		/// applies it case-insensitively.
		/// </summary>
		private static string _rootNsRegex = "xmlns=\".*projectversioninfo\"";

		public SchemaVersion ProvisionedVersion { get; set; }
		/// <summary>
		/// object.Equals treats two nulls as equal and one null as unequal; otherwise the instance
		/// Equals below decides.
		/// </summary>
		public static bool operator ==(ProjectVersionInfo left, ProjectVersionInfo right)
		{
			return object.Equals(left, right);
		}

		public static bool operator !=(ProjectVersionInfo left, ProjectVersionInfo right)
		{
			return !object.Equals(left, right);
		}
		public SchemaVersion ProjectVersion { get; set; }


		public static void Sanitize(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
			{
			    return;
			}

		    string content;
			// The reader is disposed before any writer opens, so the same file can then be
			// reopened for overwriting.
			using (var sr = new StreamReader(filePath))
			{
				content = sr.ReadToEnd();
			}
			if (string.IsNullOrEmpty(content))
			{
			    return;
			}
			{
				var newContent = Regex.Replace(content,
					_rootNsRegex,
					"xmlns=\"http://schemas.fieldsoft.example/schema/projectversioninfo\"",
					RegexOptions.IgnoreCase | RegexOptions.Compiled);
				// Writes only when the replacement changed something, so an already matching file
				// is left untouched; false truncates instead of appending.
				if (newContent != content)
				{
					using (var sw = new StreamWriter(filePath, false))
					{
						sw.Write(newContent);
					}
				}
			}
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Exact type check, so a derived instance never equals a ProjectVersionInfo.
			if (obj.GetType() != typeof (ProjectVersionInfo)) return false;
			return Equals((ProjectVersionInfo) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Hashes the same two properties Equals compares, so equal instances hash alike; a
				// null property counts as 0 and unchecked lets the multiply by 397 wrap.
				return ((ProjectVersion != null ? ProjectVersion.GetHashCode() : 0)*397)
				       ^ (ProvisionedVersion != null ? ProvisionedVersion.GetHashCode() : 0);
			}
		}

		public bool Equals(ProjectVersionInfo other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			return Equals(other.ProjectVersion, ProjectVersion) && Equals(other.ProvisionedVersion, ProvisionedVersion);
		}

		public void Serialize(ISerializer<ProjectVersionInfo> serializer, string filePath)
		{
			if (serializer == null)
			{
				throw new ArgumentNullException("serializer");	
			}
			if (string.IsNullOrEmpty(filePath))
			{
				throw new ArgumentNullException("filePath");	
			}
			var xmlSerializer = serializer as IXmlSerializer<ProjectVersionInfo>;
			if (xmlSerializer != null)
			{
				var xns = new XmlSerializerNamespaces();
				// An empty prefix makes the root declare the class namespace as a plain xmlns, the
				// form Sanitize also produces.
				xns.Add(string.Empty, "http://schemas.fieldsoft.example/schema/projectversioninfo");
				xmlSerializer.Serialize(filePath,
					this,
					xns);
			}
			else
			{
				serializer.Serialize(filePath, this);
			}
		}
	}
}
