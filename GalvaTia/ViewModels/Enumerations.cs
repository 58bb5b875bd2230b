/*
 * State and mode enums; each one defaults to its first member, e.g. EN_COM_STATE.NULL.
 */
using System.Runtime.CompilerServices;

namespace GalvaTia.ViewModels
{
    public enum EN_COM_STATE
    {
        NULL, TOSEND, SENT
    }

    public enum EN_DELIVER_STATE
    {
        TODELIVER, DELIVERED, NOTDELIVERED
    }

    /// <summary>
    /// Lacks NOTDELIVERED and is a distinct type from EN_DELIVER_STATE.
    /// </summary>
    public enum EN_PACK_STATE
    {
        TODELIVER, DELIVERED
    }

    public enum EN_PICK_MODE
    {
        X, B, M
    }
}
