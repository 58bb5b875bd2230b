/*
 * A logged-in user with a token and an expiry. It is stamped with the local registration date and
 * time when constructed and again on each UpdateDateTime call.
 */
using Newtonsoft.Json;
using System;

namespace GalvaTia.Models
{
   
    public class UserModel
    {
        public string Username { get; set; }
        public string Fullname { get; set; }		
        public string Token { get; set; }
        public string Email { get; set; }
        public long ExpiresIn { get; set; }
        public string TimeStamp { get; set; }
        /// <summary>
        /// JsonProperty lets Json.NET fill these private setters when deserializing.
        /// </summary>
        [JsonProperty]
        public string RegistrationDate { get; private set; }
        [JsonProperty]
        public string RegistrationTime { get; private set; }

        public UserModel(string userName, string token)
        {
            UpdateDateTime();
            Username = userName;
            Token = token;
        }

        public void UpdateDateTime()
        {
            var now = DateTime.Now;
            // Stored as text, for example a time of 14:05 becomes "1405" and the date uses
            // yyyyMMdd.
            RegistrationDate = now.ToString("yyyyMMdd");
            RegistrationTime = now.ToString("HHmm");
        }

        /// <summary>
        /// Left out of JSON; true whenever Username is not blank.
        /// </summary>
        [JsonIgnore]
        public bool IsOk => !string.IsNullOrWhiteSpace(Username);
    }
}
