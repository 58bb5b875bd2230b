// Stand-in for Xamarin.Forms.Maps' Map: a map view with its pins and the region it shows. The
// region is the one last given to MoveToRegion; the phone shows the region and the pins as text.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();
        MapSpan visibleRegion;

        public Map()
        {
            if (!Xamarin.FormsMaps.IsInitialized)
                throw new InvalidOperationException("You MUST call Xamarin.FormsMaps.Init(); prior to using it.");
            pins.CollectionChanged += (sender, e) => OnPropertyChanged(nameof(Pins));
        }

        public IList<Pin> Pins => pins;

        /// <summary>The region on screen; null until the map is first moved.</summary>
        public MapSpan VisibleRegion
        {
            get => visibleRegion;
            private set
            {
                visibleRegion = value;
                OnPropertyChanged();
            }
        }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
        }
    }
}
