/*
 * Wraps one file in isolated storage scoped to the current user and assembly. The store and the
 * open stream are kept in fields, so calls must come in order. First a delete or check call
 * fetches the store, then the file is opened for reading or writing, then read or written, then
 * closed. Reading and writing each close the stream through their reader or writer.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Security.Permissions;
using Gallerel.CloudServer.Elements;



namespace Gallerel.CloudServer.Elements.Common
{
public class StorageManager
{
    #region PRIVATE CLASS MEMBERS
    private IsolatedStorageFile      m_IsoStore;
    private IsolatedStorageFileStream m_IsoStream;

    #endregion PRIVATE CLASS MEMBERS
	
    public StorageManager()
    {
    }

    public bool DeleteISOFile(string fileName)
    {
        try
        {
            m_IsoStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);

            m_IsoStore.DeleteFile(fileName);
        }
        catch(System.Exception)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns false when no stream was opened, because Close on the null field throws and the
    /// exception is caught.
    /// </summary>
    public bool CloseISOFile()
    {
        try
        {
            m_IsoStream.Close();
            return true;
        }
        catch(System.Exception)
        {
            return false;
        }
    }

    public bool CheckFileExists(string fileName)
    {

        m_IsoStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);

        // GetFileNames treats the name as a search pattern, so each match is compared exactly
        // before the file is reported as present.
        string[] files = m_IsoStore.GetFileNames(fileName);
        foreach (string file in files)
        {
            if (file == fileName)
            {
                return true;
            }
        }

        return false;
    }

    public bool OpenDesiredFileForReading(string fileName)
    {
        if (CheckFileExists(fileName) == false)
            return false;

        m_IsoStream = new IsolatedStorageFileStream(fileName, FileMode.Open, m_IsoStore);

        return true;
    }

    /// <summary>
    /// Uses m_IsoStore from an earlier DeleteISOFile or CheckFileExists call. FileMode.Create
    /// truncates an existing file.
    /// </summary>
    public bool OpenDesiredFileForWriting(string fileName)
    {
        try
        {
            m_IsoStream = new IsolatedStorageFileStream(fileName, FileMode.Create, m_IsoStore);
        }
        catch(System.Exception)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns all lines, or null if the stream cannot be read. Closing the reader also closes the
    /// stream.
    /// </summary>
    public List<string> ReadFileContents()
    {
        if (m_IsoStream.CanRead == false)
            return null;

        StreamReader reader = new StreamReader(m_IsoStream);
        string row;
        List<string> rows = new List<string>();

        while ((row = reader.ReadLine()) != null)
        {
            rows.Add(row);
        }

        reader.Close();
        return rows;
    }

    /// <summary>
    /// Returns false when no writable stream is open. Closing the writer flushes the lines and
    /// closes the stream.
    /// </summary>
    public bool Write2File(List<string> info2Write)
    {
        if (m_IsoStream == null || m_IsoStream.CanWrite == false)
            return false;

        StreamWriter writer = new StreamWriter(m_IsoStream);
        foreach (string row in info2Write)
        {
            writer.WriteLine(row);
        }
        writer.Close();
        return true;
    }
}
}
