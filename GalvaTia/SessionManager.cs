/*
 * Keeps the logged-in user in memory and in Xamarin.Essentials Preferences under two keys.
 * "UserLastSession" holds the current user as JSON, and "UsersSessions" holds a Users collection
 * of the users saved with SaveSession. SaveSession writes both keys. GetLastSession reloads the
 * first, while GetSavedSession, TryToRestoreSession and DeleteSavedSession work on the second. A
 * user counts as logged in only while UserData has a non-blank token.
 */
using Newtonsoft.Json;
using GalvaTia.Helpers;
using GalvaTia.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Essentials;
namespace GalvaTia
{
    public class SessionManager : ISessionManager
    {

        public static string AppCenterDeviceID;
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public bool DevInfoSent = false;
        public string AppId;

        /// <summary>
        /// Static and persisted, so it survives restarts and is shared across instances; it is null
        /// until first set.
        /// </summary>
        public static string DeviceID
        {
            get => Preferences.Get("DeviceID", null);
            set => Preferences.Set("DeviceID", value);
        }

        public static string DeviceInfo => AppDeviceInfo.DeviceInfoString;

        public UserModel UserData { get; private set; }

        public int? SelectedPrinterId { get; set; }

        public string SelectedPrinterCode { get; set; }


        /// <summary>
        /// Both read through UserData, so they are null whenever no user is loaded.
        /// </summary>
        public string Token { get => UserData?.Token; }

        public string Username { get => UserData?.Username; }

        public string UserDataOut
        {
            get
            {
                if (UserData == null)
                    return " - no user logged -";
                else
                    return UserData.Fullname;
            }
        }

        public bool IsUserLogged { get => this.UserData != null && !string.IsNullOrWhiteSpace(this.UserData.Token); }


        public void CleanUserData()
        {
            UserData = null;
            Preferences.Remove("UserLastSession");
        }
        /// <summary>
        /// Unlike CleanUserData, this also forgets every saved user, so TryToRestoreSession then
        /// returns false.
        /// </summary>
        public void CleanSessionData()
        {
            UserData = null;
            Preferences.Remove("UserLastSession");
            Preferences.Remove("UsersSessions");
        }
        /// <summary>
        /// Three states: null when the key was never written or was removed, otherwise the stored
        /// flag. Assigning null removes the key.
        /// </summary>
        public bool? IsSrvTest
        {
            get
            {
                if (Preferences.ContainsKey("IsSrvTest"))
                    return Preferences.Get("IsSrvTest", false);
                else
                    return null;
            }
            set
            {
                if (value == null)
                {
                    Preferences.Remove("IsSrvTest");
                }
                else
                {
                    Preferences.Set("IsSrvTest", value.Value);
                }
            }
        }

        public static SessionManager Instance { get; } = new SessionManager();

        public void SaveSession(UserModel userData)
        {
            // A null user is ignored, leaving the current session unchanged.
            if (userData == null)
                return;
            // Memory is updated before persisting, so if serialization fails the in-memory user is
            // the new one while Preferences still hold the old data.
            this.UserData = userData;
            try
            {
                string serUserData = JsonConvert.SerializeObject(userData);
                Preferences.Set("UserLastSession", serUserData);

                Users users = null;
                string temp = Preferences.Get("UsersSessions", null);
                if (temp != null)
                {
                    users = JsonConvert.DeserializeObject<Users>(temp);
                }
                // Covers both a missing key and stored text that deserializes to null, such as
                // "null".
                if (users == null)
                {
                    users = new Users();
                }
                users.AddOrReplace(userData);
                string serUsers = JsonConvert.SerializeObject(users);
                Preferences.Set("UsersSessions", serUsers);
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        public UserModel GetSavedSession(string userId)
        {
            string temp = Preferences.Get("UsersSessions", null);
            if (string.IsNullOrEmpty(temp))
                return null;
            // Unlike GetLastSession, there is no catch here, so stored JSON that fails to parse
            // throws to the caller.
            Users users = JsonConvert.DeserializeObject<Users>(temp);
            if (users == null)
                return null;
            return users.GetUser(userId);
        }

        public bool DeleteSavedSession(string userId)
        {
            string temp = Preferences.Get("UsersSessions", null);
            // Nothing stored counts as success. Otherwise the list is rewritten even when
            // DeleteUser reports that nothing was deleted.
            if (string.IsNullOrEmpty(temp))
                return true;
            Users users = JsonConvert.DeserializeObject<Users>(temp);
            if (users == null)
                return true;
            var deleted = users.DeleteUser(userId);
            Preferences.Set("UsersSessions", JsonConvert.SerializeObject(users));
            return deleted;
        }

        public bool TryToRestoreSession(string userId)
        {
            UserModel userData = this.GetSavedSession(userId);
            if (userData == null)
                return false;
            // Saving again makes the restored user the last session too.
            this.SaveSession(userData);
            return true;
        }

        public bool GetLastSession()
        {
            try
            {
                string temp = Preferences.Get("UserLastSession", null);
                if (string.IsNullOrEmpty(temp))
                    return false;
                else
                {
                    // UserData is assigned even when the token is blank, so a false result can
                    // leave a user loaded. If deserialization throws, the previous UserData stays.
                    this.UserData = JsonConvert.DeserializeObject<UserModel>(temp);

                    return UserData != null && !string.IsNullOrWhiteSpace(this.UserData.Token);
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
