/*
 * Holds an EN_DEL_WARCODE value paired with a free-text Note string.
 */
using static GalvaTia.App;

namespace GalvaTia
{
public class RetAnn
{
    public EN_DEL_WARCODE Causale;
    public string Note;
    public RetAnn() {}
}

}
