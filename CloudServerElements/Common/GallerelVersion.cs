/*
 * Holds a version's identifier and status strings and joins them into one display label.
 */
namespace Gallerel.CloudServer.Elements.Common
{
    public class GallerelVersion
    {
        private string _versionStatus;
        private string _versionId;

        public string VersionStatus
        {
            get { return _versionStatus; }
            set { _versionStatus = value; }
        }
        public string VersionId
        {
            get { return _versionId; }
            set { _versionId = value; }
        }
        /// <summary>
        /// Example: VersionId "v1.0" and VersionStatus "CURRENT" give "v1.0 Status: CURRENT"; a
        /// null part shows as empty.
        /// </summary>
        public string VersionName
        {
            get { return VersionId + " Status: " + VersionStatus; }
        }
    }
}
