/*
 * Holds one rate limit read from a DataRow: verb, URI, unit, reset time, remaining count, regex,
 * id and value. Each is copied only when the row's table has that column, and is otherwise left
 * null. LimitManager may overwrite Value from child rows after construction. RateLimit2Text
 * formats the limit as one line for display.
 */
using System;
using System.Data;

using Gallerel;
using Gallerel.CloudServer;
using Gallerel.CloudServer.Elements;
using Gallerel.CloudServer.Elements.Common;


namespace Gallerel.CloudServer.Elements.Config
{
public class CloudServerRateLimit
{
    #region PRIVATE CLASS MEMBERS

    private string _resetTime;
    private string _remaining;
    private string _unit;
    private string _regex;
    private string _uri;
    private string _verb;
    private string _rate_Id;
    private string _value;

    #endregion PRIVATE CLASS MEMBERS

    public string Value
    {
        get { return _value; }
        set { _value = value; }
    }

    public string ResetTime
    {
        get { return _resetTime; }
        set { _resetTime = value; }
    }

    public string Remaining
    {
        get { return _remaining; }
        set { _remaining = value; }
    }

    public string Unit
    {
        get { return _unit; }
        set { _unit = value; }
    }

    public string Regex
    {
        get { return _regex; }
        set { _regex = value; }
    }

    public string URI
    {
        get { return _uri; }
        set { _uri = value; }
    }

    public string Verb
    {
        get { return _verb; }
        set { _verb = value; }
    }

    public string Rate_Id
    {
        get { return _rate_Id; }
        set { _rate_Id = value; }
    }

    public string RateLimit2Text
    {
        // Builds fixed-width columns: Verb padded to 8, URI to 17, Value to 4 and Unit to 8, so
        // "GET" becomes "GET" plus five spaces. Longer text is not cut and pushes the later
        // columns right. Verb, URI, Value and Unit must be non-null because PadRight is called on
        // each; Remaining may be null.
        get { return ("Cmd: " + Verb.PadRight(8) + "Entity: " + URI.PadRight(17) + "Lim: " + Value.PadRight(4) + " per " + Unit.PadRight(8) + "Rem: " + Remaining); }
    }

    public CloudServerRateLimit()
    {
        
    }

    /// <summary>
    /// Columns missing from the row leave their property null, and RateLimit2Text throws if any of
    /// Verb, URI, Value or Unit is null.
    /// </summary>
    public CloudServerRateLimit(DataRow limitRow)
    {
        if(RateLimitColumnExists(limitRow, RateLimitColNames.verb))
            Verb = limitRow["verb"].ToString();

        if(RateLimitColumnExists(limitRow, RateLimitColNames.URI))
            URI = limitRow["URI"].ToString();

        if(RateLimitColumnExists(limitRow, RateLimitColNames.unit))
            Unit = limitRow["unit"].ToString();

        if(RateLimitColumnExists(limitRow, RateLimitColNames.resetTime))
            ResetTime = limitRow["resetTime"].ToString();

        if(RateLimitColumnExists(limitRow, RateLimitColNames.remaining))
            Remaining = limitRow["remaining"].ToString();

        if(RateLimitColumnExists(limitRow, RateLimitColNames.regex))
            Regex = limitRow["regex"].ToString();

        if(RateLimitColumnExists(limitRow, RateLimitColNames.rate_Id))
            Rate_Id = limitRow["rate_Id"].ToString();

        if(RateLimitColumnExists(limitRow, RateLimitColNames.value))
            Value = limitRow["value"].ToString();
    }

    /// <summary>
    /// Looks the column up by the enum member's name, so each RateLimitColNames member must be
    /// spelled as its column.
    /// </summary>
    private bool RateLimitColumnExists(DataRow therow, RateLimitColNames whichColumn)
    {
        if(therow.Table.Columns.Contains(whichColumn.ToString()))
            return true;

        return false;
    }

    private enum RateLimitColNames
    {
        verb,URI,unit,resetTime,remaining,regex,rate_Id,value,
    }
}
}
