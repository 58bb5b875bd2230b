/*
 * Declares a three-member enum whose underlying values are 0, 1 and 2.
 */
using System.Runtime.CompilerServices;

namespace GalvaTia.Models
{
    public enum EN_DOC_TYPE
    {
        E, R, L
    }
}
