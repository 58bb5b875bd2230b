/*
 * Contract for an object that sends one prepared HTTP request asynchronously.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace GalvaTia
{
    public interface IClient
    {
        Task<HttpResponseMessage> SendRequest();
    }
}
