/*
 * Holds the stored users and manages them by username, creating the list on the first add.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalvaTia.Models
{
    
    public class Users
    {
        [JsonProperty("userList")]
        public List<UserModel> UserList { get; set; }

        public UserModel GetUser(string username)
        {
            // Exact, case-sensitive match; a null list or no match gives null.
            return UserList?.FirstOrDefault(u => u.Username.Equals(username));
        }

        /// <summary>
        /// A null user or a blank username gives false. An existing entry with the same name is
        /// removed and the new user is added at the end, so this method keeps at most one entry per
        /// username.
        /// </summary>
        public bool AddOrReplace(UserModel user)
        {
            if (user == null || string.IsNullOrWhiteSpace(user.Username))
                return false;

            if (UserList == null)
                UserList = new List<UserModel>();

            //Cerco se utente già presenta
            var usr = GetUser(user.Username);
            if(usr != null)
                UserList.Remove(usr);

            UserList.Add(user);

            return true;
        }

        /// <summary>
        /// Returns true when there is nothing to delete, because the list is null or has no match.
        /// True therefore means the user is absent afterwards.
        /// </summary>
        public bool DeleteUser(string username)
        {
            if (UserList == null)
                return true;

            //Cerco se utente già presenta
            var usr = UserList.FirstOrDefault(u => u.Username == username);

            //se non presente, ritorno true
            if (usr == null)
                return true;

            // Removes only the first entry with that username.
            return UserList.Remove(usr);
        }
    }
}
