/*
 * Holds an agent's description and telephone number, both set through the constructor and
 * otherwise freely settable.
 */
using Xamarin.Forms;

namespace GalvaTia.Models
{
    public class AgentModel
    {
        public string Description { get; set; }
        public string Telephone { get; set; }

        public AgentModel(string description, string telephone)
        {
            Description = description;
            Telephone = telephone;
        }

    }
}
