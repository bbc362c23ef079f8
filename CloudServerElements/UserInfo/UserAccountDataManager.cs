using System;
using System.Collections.Generic;
using System.Text;
using Gallerel.CloudServer.Elements.Common;

namespace Gallerel.GaldeRelServers.UserInfo
{
    /// <summary>
    /// Stores the accounts as one line per account, with comma separated fields, in isolated
    /// storage under UserAccountsFileName.
    /// </summary>
    public class UserAccountManager
    {
        public const string UserAccountsFileName = "AmberUserAccounts";

        public List<UserAccount> UserAccounts;

        public UserAccountManager()
        {
        }

        public List<UserAccount> RestoreUserAccountsFromStorage()
        {
            List<UserAccount> workList = new List<UserAccount>();
            StorageManager stMan = new StorageManager();

            // Returns null when the file is missing, but an empty list when the file exists and is
            // empty.
            if (stMan.CheckFileExists(UserAccountsFileName)==false) return null;
            if (stMan.OpenDesiredFileForReading(UserAccountsFileName) == false) return null;

            string[] splitter;
            foreach (string s in stMan.ReadFileContents())
            {
                // Values must not contain commas, since every comma starts a new field. Trim
                // removes the space that AllMembersSeparatedByComma writes after each comma:
                // "True, acct, user, key" gives "True", "acct", "user", "key".
                splitter = s.Split(',');
                // Convert.ToBoolean reads the "True" or "False" that bool.ToString wrote. A line
                // with fewer than four fields throws.
                workList.Add(new UserAccount(Convert.ToBoolean(splitter[0].Trim()), splitter[1].Trim(), splitter[2].Trim(), splitter[3].Trim()));
            }
            stMan.CloseISOFile();
            return workList;
        }

        public void SaveUserAccountsToStorage(List<UserAccount> _uaList)
        {
            StorageManager stMan = new StorageManager();
            // The delete result is ignored, so a missing file is not an error. The whole list is
            // then rewritten from scratch.
            stMan.DeleteISOFile(UserAccountsFileName);
            
            stMan.OpenDesiredFileForWriting(UserAccountsFileName);
            List<string> writeList = new List<string>();
            foreach (UserAccount ua in _uaList)
            {
                writeList.Add(ua.AllMembersSeparatedByComma);
            }
            stMan.Write2File(writeList);
            stMan.CloseISOFile();
            
        }
    }

    public class UserAccount
    {
        public bool AccountIsActive { get; set; }
        public string AccountName { get; set; }
        public string UserName { get; set; }
        public string ApiKey { get; set; }

        public UserAccount(bool _accntActive, string _accntName, string _uName, string _apiKey)
        {
            AccountIsActive = _accntActive;
            AccountName=_accntName;
            UserName=_uName;
            ApiKey=_apiKey;
        }

        /// <summary>
        /// The field order must match the constructor arguments that RestoreUserAccountsFromStorage
        /// passes from the split line. The setter ignores any value assigned.
        /// </summary>
        public string AllMembersSeparatedByComma
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(AccountIsActive.ToString());
                sb.Append(", "+AccountName);
                sb.Append(", "+UserName);
                sb.Append(", "+ApiKey);
                return sb.ToString() ;
            }
            set { }
        }
    }
}
