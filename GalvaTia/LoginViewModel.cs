/*
 * Holds the login form's pin, username, password and token; GenerateLoginRequest copies only the
 * username and password into a LoginModelRequest.
 */
using Newtonsoft.Json;
using GalvaTia.Models;
using Xamarin.Forms;
using static GalvaTia.DataManager;

namespace GalvaTia
{
    public class LoginViewModel
    {

        public string Pin { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Token { get; set; }

        public LoginModelRequest GenerateLoginRequest()
        {
            return new LoginModelRequest() { Username = UserName, Password = Password };
        }


    }
}
