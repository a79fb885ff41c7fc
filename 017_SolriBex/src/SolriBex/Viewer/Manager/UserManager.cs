/*
 * Holds a table of user records keyed by user name, checks login names and passwords against it,
 * keeps the logged-in user and answers permission checks from that user's UserAccess level.
 * SetData must run before CheckLoging can succeed. SetUser and UserLogout change the current user,
 * and the permission checks return false while there is none. User preferences come back as new
 * defaults and are not written anywhere.
 */
using Newtonsoft.Json;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using SolriBex.Viewer.DataManagement.Data;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace SolriBex.Viewer.Manager
{
    public class UserManager : MonoBehaviour
    {
        public static string ONLINE_DATA = "https://docs.google.com/spreadsheets/d/e/YOUR_SPREADSHEET_ID/pub?gid=0&single=true&output=csv";

        [Header("=== DEBUG ONLY ===")]
        [SerializeField] string[] users;
        
        Dictionary<string, UserData> datas;
        UserData currentUser;

        public Dictionary<string, UserData> Datas
        {
            get { return datas; }
        }

        public void SetData(Dictionary<string, UserData> datas)
        {
            // A null table leaves the current dictionary and the names array unchanged.
            if (datas == null)
            {
                Debug.LogWarning("UserManager.SetData(): data is null.");
                return;
            }
            this.datas = datas;
            users = datas.Keys.ToArray();
        }

        /// <summary>
        /// Returns the stored record only when the name exists and the password is equal by string
        /// ==. An unknown name, a wrong password or a missing table logs and returns null. The
        /// current user stays unchanged until the caller passes the result to SetUser.
        /// </summary>
        public UserData CheckLoging(string userName, string pwd)
        {
     
            if (datas == null)
            {
                Debug.LogError("CheckLoging(" + userName + "): datas is null.");
                return null;
            }

            if (datas.ContainsKey(userName))
            {
                if (datas[userName].Password == pwd)
                    return datas[userName];
                else
                {
                    Debug.Log("Password incorrect with userName: " + userName + ";");
                    return null;
                }

            }
            else
            {
                Debug.Log("User No found : " + userName + ";");
                return null;
            }

        }

        public void SetUser(UserData user)
        {
            this.currentUser = user;
        }

        public UserAccess GetUserAccess()
        {

            // Reads currentUser with no null check, so SetUser must first have received a non-null
            // user.
            return currentUser.UserAccess;
        }

        public UserDatas ParseUserDatas(string json)
        {
            var d = JsonConvert.DeserializeObject<UserDatas>(json);
            return d;
        }

        #region User Logout

        public void UserLogout() { currentUser = null; }

        #endregion

        #region Check User For Json Data Edit
        public bool CurrentUserCanEditJsonData()
        {
            if (currentUser == null)
                return false;
            // Only Admin may edit JSON data.
            return currentUser.UserAccess == UserAccess.Admin;
        }
        #endregion

        #region Check User Can Access To Admin
        public bool CurrentUserCanAccessAdminPanel()
        {
            if (currentUser == null)
                return false;
            // Developer or Admin may open the admin panel, a wider set than JSON editing.
            return currentUser.UserAccess == UserAccess.Developer || currentUser.UserAccess == UserAccess.Admin;
        }

        #endregion

        #region LoadUserPref
        public UserPref LoadUserPref()
        {
            // Each call returns a new default UserPref. Nothing is read from the local preference
            // path.
            return new UserPref();
        }
        #endregion

        #region SaveUserPref
        public void SaveUserPrefs(UserPref userPref)
        {
            Debug.LogWarning("SaveUserPrefs is not implemented in build.");
        }
        #endregion

        #region Path
        /// <summary>
        /// The preference file path is persistentDataPath plus "/UserPref.txt".
        /// </summary>
        private string LocalUserdir()
        {
            return Application.persistentDataPath + "/";
        }

        private string LocalUserPrefPath()
        {
            return LocalUserdir() + "UserPref.txt";
        }
        #endregion
    }
}
