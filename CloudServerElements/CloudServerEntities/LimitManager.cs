/*
 * Turns a parsed limits DataSet into lists of limit objects. GetServerRateLimits reads the
 * "rate_limits" table and fills each entry's value from its child rows. GetServerAbsoluteLimits
 * maps each "absolute_limits" row directly to an object. Both return an empty list, not null, when
 * their table is absent or has no rows.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Gallerel;
using Gallerel.CloudServer;
using Gallerel.CloudServer.Elements;
using Gallerel.CloudServer.Elements.Config;
using Gallerel.CloudServer.Elements.Common;



namespace Gallerel.CloudServer.Elements.CloudServerEntities
{
public class LimitManager : ILimitManager
{
    #region LIMIT PRIVATE CLASS MEMBERS

    private         GalleRelConnectionManager  rcm;

    #endregion LIMIT PRIVATE CLASS MEMBERS
	
    public LimitManager()
    {
        rcm = new GalleRelConnectionManager();
    }

    /// <summary>
    /// Each "rate_limits" row becomes one CloudServerRateLimit. The relation "rate_limits_limits"
    /// must be defined in the DataSet, because GetChildRows looks it up by name.
    /// </summary>
    public List<CloudServerRateLimit> GetServerRateLimits(Connection con, DataSet dsLimits)
    {
        List<CloudServerRateLimit>  curLimitList = new List<CloudServerRateLimit>();
        CloudServerRateLimit        curLimit;
        DataRow[]                   rateLimitRows = null;
        DataRow[]                   limitRows = null;

        if (dsLimits.Tables.Contains("rate_limits"))
            rateLimitRows = dsLimits.Tables["rate_limits"].Select();

        if (rateLimitRows == null || rateLimitRows.Length <= 0)
            return curLimitList;

        foreach(DataRow curRateRow in rateLimitRows)
        {
            curLimit = new CloudServerRateLimit(curRateRow);

            limitRows = curRateRow.GetChildRows("rate_limits_limits");
            if(limitRows.Length > 0)
            {
                // With several child rows, each assignment overwrites the one before, so the last
                // row's "value" is kept. With no child rows, Value stays as the constructor set
                // it.
                foreach(DataRow curLimitRow in limitRows)
                {
                    curLimit.Value = curLimitRow["value"].ToString();    
                }
            }

            curLimitList.Add(curLimit);
        }

        return curLimitList;
    }

    /// <summary>
    /// Unlike rate limits, no child rows are read here: every field comes from the row's own
    /// columns.
    /// </summary>
    public List<CloudServerAbsoluteLimit> GetServerAbsoluteLimits(Connection con, DataSet dsLimits)
    {
        List<CloudServerAbsoluteLimit>  curLimitList = new List<CloudServerAbsoluteLimit>();
        CloudServerAbsoluteLimit        curLimit;
        DataRow[]                       absoluteLimitRows = null;

        if (dsLimits.Tables.Contains("absolute_limits"))
            absoluteLimitRows = dsLimits.Tables["absolute_limits"].Select();

        if (absoluteLimitRows == null || absoluteLimitRows.Length <= 0)
            return curLimitList;

        foreach(DataRow curAbsoluteRow in absoluteLimitRows)
        {
            curLimit = new CloudServerAbsoluteLimit(curAbsoluteRow);

            curLimitList.Add(curLimit);
        }

        return curLimitList;
    }
		
}
}
