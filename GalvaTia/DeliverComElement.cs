/*
 * A PackingModel with two extra public integer fields, Date and Time.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace GalvaTia
{
    public class DeliverComElement : Models.PackingModel
    {
        public int Date;
        public int Time;
        public DeliverComElement() { }
    }
}
