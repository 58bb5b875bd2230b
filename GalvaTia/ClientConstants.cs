/*
 * Holds the endpoint, program resource names, status codes and buffer size that the remote classes
 * read, grouped in nested structs that serve only as static holders. The base URL is the one value
 * that changes. Switching server rewrites it and then rebuilds RemoteDataManager, because each
 * Client copies the URL when it is constructed and would otherwise keep the old server.
 */
using System;

namespace GalvaTia
{
    public class ClientConstants
    {

        public struct Configuration
        {
            /// <summary>
            /// 4096000 bytes, that is 4000 × 1024, is the response buffer cap given to each
            /// HttpClient.
            /// </summary>
            public static readonly long DefaultBufferSize = 4096000;
        }

        public struct BaseEndpoint
        {
            public static readonly string AuthenticationApi = "TODO";
            /// <summary>
            /// Not readonly, so SetSrvProd and SetSrvTest can replace it at run time.
            /// </summary>
            public static string BaseApi = "http://as400.example:20601/CGIDEVPGM/";
        }

        public struct Login
        {
            public struct Resource
            {
                public static readonly string ResourcePath = "mfvettor01.pgm";
                public static readonly string ResourcePathToken = "mfvettor05.pgm";
                public struct StatusCode
                {
                    /// <summary>
                    /// Login parses a body for this code and for 500 (InternalServerError); any
                    /// other code becomes a RemoteException.
                    /// </summary>
                    public const int Ok = 200;
                    public const int Malformed = 400;
                    public const int InternalServerError = 500;
                }
            }
            public struct HeaderKey
            {
                public static readonly string Authorization = "";
                public static readonly string UserId = "";
            }
        }

        public struct Doc
        {
            public struct Resource
            {
                public static readonly string ResourcePathDeliveryList = "mfvettor02.pgm";
                public struct StatusCode
                {
                    public const int Ok = 200;
                    public const int Malformed = 400;
                    public const int Error = 500;
                }
            }
            public struct HeaderKey
            {
                public static readonly string Authorization = "";
                public static readonly string UserId = "";
            }
        }

        public struct SendData
        {
            public struct Resource
            {
                public static readonly string ResourcePathSendCon = "mfvettor03.pgm";
                public static readonly string ResourcePathSendConPhoto = "mfvettor04.pgm";
                public struct StatusCode
                {
                    public const int Ok = 200;
                    public const int Malformed = 400;
                    public const int Error = 500;
                }
            }
            public struct HeaderKey
            {
                public static readonly string Authorization = "";
                public static readonly string UserId = "";
            }
        }

        /// <summary>
        /// Worked out from the current URL on every read: true when BaseApi carries the port text
        /// found only in the SetSrvTest URL.
        /// </summary>
        public static bool IsTest => ClientConstants.BaseEndpoint.BaseApi.Contains("20609");
        public static void SetSrvProd()
        {
            ClientConstants.BaseEndpoint.BaseApi = "http://as400.example:20601/CGIDEVPGM/";
            // Rebuilds the singleton so that new Clients pick up the new URL; the choice is also
            // persisted through SessionManager.IsSrvTest.
            RemoteDataManager.NewInstance();
            SessionManager.Instance.IsSrvTest = false;
        }
        public static void SetSrvTest()
        {
            ClientConstants.BaseEndpoint.BaseApi = "http://as400.example:20609/CGIDEVPGM/";
            RemoteDataManager.NewInstance();
            SessionManager.Instance.IsSrvTest = true;
        }
    }
}
