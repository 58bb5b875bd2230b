/*
 * Routing effect that platform code resolves by the ID passed to base.
 */
using Xamarin.Forms;

namespace GalvaTia
{
    public class ClearEntryEffect: RoutingEffect
    {
        public ClearEntryEffect() : base ("it.obteren.ClearEntryEffect")
        {
        }
    }
}
