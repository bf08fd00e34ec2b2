using System;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Helper class to serialize/deserialize version
    /// </summary>
    [Serializable]
    public class XmlVersion
    {
        /// <summary>
        /// Version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Implicit convert serializable version to real one
        /// </summary>
        /// <param name="version">Serializable version</param>
        /// <returns>Version</returns>
        public static implicit operator System.Version(XmlVersion version)
        {
            // A missing stored value yields version 0.0 instead of failing.
            if (version.Version == null)
                return new System.Version();

            // Throws for strings that are not a version with at least major and minor parts, such
            // as "1" or "abc".
            return new System.Version(version.Version);
        }

        /// <summary>
        /// Implicit convert version to its serializable version
        /// </summary>
        /// <param name="version">Version</param>
        /// <returns>Serializable version</returns>
        public static implicit operator XmlVersion(System.Version version)
        {
            // ToString writes only the defined parts, so 1.2 stores as "1.2" and reads back as
            // 1.2.
            return new XmlVersion { Version = version.ToString() };
        }
    }
}
