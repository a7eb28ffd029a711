/*
 * Maps an XML list of plugin releases onto objects for XmlSerializer. A sensor-plugin-releases
 * root holds repeated sensor-plugin-release elements, and each one carries versions, a location, a
 * checksum and a description.
 */
using System;
using System.Xml.Serialization;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Application
{
    [Serializable]
    [XmlRoot("sensor-plugin-release")]
    public class ApplicationRelease
    {
        [XmlIgnore]
        public Version Version { get; set; }

        /// <summary>
        /// XmlSerializer ignores Version, so it travels as text here. For example, "1.2.3" becomes
        /// Version 1.2.3, an empty or missing value gives null, and a null Version is written as an
        /// empty string. A malformed string makes the Version constructor throw while the XML is
        /// read.
        /// </summary>
        [XmlElement("version")]
        public string VersionString
        {
            get => (Version != null) ? Version.ToString() : string.Empty;
            set { Version = String.IsNullOrEmpty(value) ? null : new Version(value);  }
        }

        [XmlIgnore]
        public Version MinimumVersion { get; set; }

        /// <summary>
        /// Same text round trip as VersionString, for the min-version element.
        /// </summary>
        [XmlElement("min-version")]
        public string MinimumVersionString
        {
            get => (MinimumVersion != null) ? MinimumVersion.ToString() : string.Empty;
            set { MinimumVersion = String.IsNullOrEmpty(value) ? null : new Version(value); }
        }


        [XmlElement("location")]
        public string Location { get; set; }

        [XmlElement("md5")]
        public string MD5 { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }
    }

    [Serializable]
    [XmlRoot("sensor-plugin-releases")]
    public class ApplicationReleases
    {
        /// <summary>
        /// With no wrapper element, each sensor-plugin-release sits directly under the root.
        /// </summary>
        [XmlElement("sensor-plugin-release")]
        public System.Collections.Generic.List<ApplicationRelease> Releases;
    }
}
