/*
 * Outcome enums; the data variant splits success into online and backup.
 */
using System.Runtime.CompilerServices;

namespace GalvaTia
{
    public enum OutcomeEvents 
    {
        success, 
        error
    }
    public enum OutcomeDataEvents
    {
        onlineSuccess,
        backupSuccess,
        error
    }
}
