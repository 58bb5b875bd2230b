/*
 * A captured signature: Stokes holds each stroke as a sequence of Xamarin.Forms points, plus the
 * signer's name and surname.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GalvaTia.Models
{
    public class SignatureModel
    {
        public IEnumerable<IEnumerable<Point>> Stokes { get; set; }

        public string Name { get; set; }

        public string Surname { get; set; }
    }
}
