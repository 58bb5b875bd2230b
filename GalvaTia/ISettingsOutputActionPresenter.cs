/*
 * Reports how a server check ended: success, or failure with the exception.
 */
using System;
using Xamarin.Forms;

namespace GalvaTia
{
    public interface ISettingsOutputActionPresenter
    {
        void ActionCheckServerEndedWithSuccess();
        void ActionCheckServerEndedWithError(Exception e);
    }
}
