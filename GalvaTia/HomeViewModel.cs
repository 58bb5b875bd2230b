/*
 * Empty class with only a parameterless constructor; HomePresenter creates one.
 */
using System.Runtime.CompilerServices;
using GalvaTia.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalvaTia
{
    public class HomeViewModel
    {
        public HomeViewModel()
        {

        }
    }
}
