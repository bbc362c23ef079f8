/*
 * Declares how limits are read: from a Connection and a DataSet of limits, one method yields rate
 * limits and the other absolute limits.
 */
using System.Data;
using System.Collections.Generic;
using Gallerel.CloudServer.Elements.Common;
using Gallerel.CloudServer.Elements.Config;

namespace Gallerel.CloudServer.Elements.CloudServerEntities
{
    public interface ILimitManager
    {
        List<CloudServerRateLimit> GetServerRateLimits(Connection con, DataSet dsLimits);
        List<CloudServerAbsoluteLimit> GetServerAbsoluteLimits(Connection con, DataSet dsLimits);
    }
}
