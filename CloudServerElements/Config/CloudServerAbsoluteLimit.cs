/*
 * Holds one absolute limit read from a DataRow: its name, value and id. Each is copied only if the
 * row's table has that column, and is otherwise left null. AbsoluteLimit2Text formats the limit as
 * one line for display.
 */
using System;
using System.Data;

using Gallerel;
using Gallerel.CloudServer;
using Gallerel.CloudServer.Elements;
using Gallerel.CloudServer.Elements.Common;


namespace Gallerel.CloudServer.Elements.Config
{
public class CloudServerAbsoluteLimit
{
    #region PRIVATE CLASS MEMBERS

    private string _value;
    private string _name;
    private string _absolute_Id;

    #endregion PRIVATE CLASS MEMBERS

    public string Value
    {
        get { return _value; }
        set { _value = value; }
    }

    public string Name
    {
        get { return _name; }
        set { _name = value; }
    }

    public string Absolute_Id
    {
        get { return _absolute_Id; }
        set { _absolute_Id = value; }
    }

    public string AbsoluteLimit2Text
    {
        // Name is padded to 20 characters, so "maxRAM" gets 14 spaces before "Val: ". Longer names
        // are not cut, and a null Name throws.
        get { return ("Lim: " + Name.PadRight(20) + "Val: " + Value); }
    }

    public CloudServerAbsoluteLimit()
    {
        
    }

    public CloudServerAbsoluteLimit(DataRow limitRow)
    {
        if(AbsoluteLimitColumnExists(limitRow, AbsoluteLimitColNames.value))
            Value = limitRow["value"].ToString();

        if(AbsoluteLimitColumnExists(limitRow, AbsoluteLimitColNames.name))
            Name = limitRow["name"].ToString();

        if(AbsoluteLimitColumnExists(limitRow, AbsoluteLimitColNames.absolute_Id))
            Absolute_Id = limitRow["absolute_Id"].ToString();
    }

    /// <summary>
    /// Looks the column up by the enum member's name, so each AbsoluteLimitColNames member must be
    /// spelled as its column.
    /// </summary>
    private bool AbsoluteLimitColumnExists(DataRow therow, AbsoluteLimitColNames whichColumn)
    {
        if(therow.Table.Columns.Contains(whichColumn.ToString()))
            return true;

        return false;
    }

    private enum AbsoluteLimitColNames
    {
        value,name,absolute_Id,
    }
}
}
