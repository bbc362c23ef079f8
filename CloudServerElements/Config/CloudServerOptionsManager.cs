/*
 * Fetches API version details and rate and absolute limits through a GalleRelConnectionManager and
 * turns the DataSet replies into typed lists. Limit loading refills two instance lists from child
 * rows of the 'rate' and 'absolute' tables and raises flags once entries arrive. Absolute limits
 * are fetched only while limitsListsValid is false, and rate limits on every call. Callers receive
 * the instance's own lists, which a later load clears.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Gallerel.CloudServer.Elements.Common;

namespace Gallerel.CloudServer.Elements.Config
{
    public class CloudServerOptionsManager
    {
        private enum VersionColNames
        {
            id, status
        }

        private GalleRelConnectionManager rcm;
        /// <summary>
        /// Set only by LoadCloudServerLimits, to true when both per-list flags are true; no code
        /// here sets it back to false.
        /// </summary>
        bool limitsListsValid = false;
        bool absoluteLimitsListValid = false;
        bool rateLimitsListValid = false;

        List<CloudServerRateLimit> rateLimits = new List<CloudServerRateLimit>();
        List<CloudServerAbsoluteLimit> absoluteLimits = new List<CloudServerAbsoluteLimit>();

        public CloudServerOptionsManager()
        {
            rcm = new GalleRelConnectionManager();
        }

        private void ExtractAbsoluteLimits(DataRow curLimitRow)
        {
            CloudServerAbsoluteLimit csabs;
            // Clearing here means that with several 'absolute' rows only the last row's children
            // remain in the list.
            absoluteLimits.Clear();

            foreach (DataRow cltrow in curLimitRow.GetChildRows("absolute_limit"))
            {
                csabs = new CloudServerAbsoluteLimit(cltrow);
                absoluteLimits.Add(csabs);
                // The flag turns true only when a child row exists; a row with none leaves it at
                // its previous value.
                absoluteLimitsListValid = true;
            }
        }

        private void ExtractRateLimits(DataRow curLimitRow)
        {
            CloudServerRateLimit csrate;
            rateLimits.Clear();

            foreach (DataRow cltrow in curLimitRow.GetChildRows("rate_limit"))
            {
                csrate = new CloudServerRateLimit(cltrow);
                rateLimits.Add(csrate);
                rateLimitsListValid = true;
            }
        }

        private bool VersionResponseColumnExists(DataRow therow, VersionColNames whichColumn)
        {
            if (therow.Table.Columns.Contains(whichColumn.ToString())) return true;
            return false;
        }

        private void LoadCloudServerLimits(Connection con)
        {
            DataSet rtnDS = rcm.DoWebRequest(con, CloudServerRequests.CloudServerRequestTypes.GetCloudServerLimits, null);
            // An empty reply or one without a 'rate' table leaves both lists and all flags as they
            // were.
            if (rtnDS == null) return;
            if (rtnDS.Tables.Contains("rate") == false) return;

            foreach (DataRow cltrow in rtnDS.Tables["rate"].Rows)
            {
                ExtractRateLimits(cltrow);
            }
            if (rtnDS.Tables.Contains("absolute"))
            {
                foreach (DataRow cltrow in rtnDS.Tables["absolute"].Rows)
                {
                    ExtractAbsoluteLimits(cltrow);
                }
            }
            // Example: two rate entries but no 'absolute' table leaves absoluteLimitsListValid
            // false, so GetAbsoluteLimits requests again next time.
            limitsListsValid = absoluteLimitsListValid && rateLimitsListValid;
        }

        public List<GallerelVersion> GetApiVersion(Connection con)
        {
            List<GallerelVersion> rtnList = new List<GallerelVersion>();

            DataSet rtnds = rcm.DoWebRequest(con, CloudServerRequests.CloudServerRequestTypes.GetCloudServerAPIVersion, null);
            // Null means no reply or no 'version' table; an empty list means the table had no
            // rows.
            if (rtnds == null) return null;
            if (rtnds.Tables.Contains("version") == false) return null;
            GallerelVersion curVersion;
            foreach (DataRow dtr in rtnds.Tables["version"].Rows)
            {
                curVersion = new GallerelVersion();

                if (VersionResponseColumnExists(dtr, VersionColNames.id)) curVersion.VersionId = dtr[VersionColNames.id.ToString()].ToString();
                if (VersionResponseColumnExists(dtr, VersionColNames.status))curVersion.VersionStatus = dtr[VersionColNames.status.ToString()].ToString();
                
                rtnList.Add(curVersion);
            }
            return rtnList;
        }

        public List<CloudServerAbsoluteLimit> GetAbsoluteLimits(Connection con)
        {
            if (limitsListsValid == false)
            {
                LoadCloudServerLimits(con);
            }
            return absoluteLimits;
        }

        public List<CloudServerRateLimit> GetRateLimits(Connection con)
        {
            LoadCloudServerLimits(con);
            return rateLimits;
        }
    }
}
