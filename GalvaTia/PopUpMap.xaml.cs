/*
 * Shows a popup map and lets the caller await whether it was closed with OK (true) or Cancel
 * (false). The map is centred on one of four places: a client's geocoded address with a pin,
 * coordinates passed to the constructor, the device's GPS fix, or fixed default coordinates. The
 * constructor stores the client or coordinates, and OnAppearing picks the centre and also sets
 * curLocation. OpenExternalMapCommand later reads curLocation. Result creates the
 * TaskCompletionSource that the two closing commands complete.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Xaml;
using Command = Xamarin.Forms.Command;
using Location = Xamarin.Essentials.Location;
using Map = Xamarin.Essentials.Map;
using Position = Xamarin.Forms.Maps.Position;

namespace GalvaTia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopUpMap : Rg.Plugins.Popup.Pages.PopupPage
	{
		// TaskCompletionSource corrente
		TaskCompletionSource<bool> _taskCompletionSource;

		// posizione corrente
		Location curLocation = null;

		// indirizzo da visualizzare sulla mappa
		Models.ClientModel Client = null;

		/// <summary>
		/// Awaitable property
		/// </summary>
		public Task<bool> Result
		{
			get
			{
				// Each read replaces the pending source, so a caller should read Result once,
				// before the popup closes. A task handed out by an earlier read is never
				// completed.
				_taskCompletionSource = new TaskCompletionSource<bool>();
				return _taskCompletionSource.Task;
			}
		}
		public ICommand OkCommand
		{
			get
			{
				return new Command(async () =>
				{
					// The popup is removed before the result is set, so the awaiting caller
					// resumes only after the page is gone.
					await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(
						this.Navigation, true);

					if (_taskCompletionSource != null)
					{
						_taskCompletionSource.SetResult(true);
						// Clearing the field makes a repeated tap skip SetResult, which would
						// throw because a TaskCompletionSource can complete only once.
						_taskCompletionSource = null;
					}
				});
			}
		}

		public ICommand OpenExternalMapCommand
		{
			get
			{
				return new Command(async () =>
				{
					// se c'è una posizione attuale la apro nella mappa esterna
					if (curLocation != null)
					{
						// curLocation comes from the constructor's coordinates or is set once
						// OnAppearing has finished, so an earlier tap opens the default coordinates.
						await Map.OpenAsync(curLocation);
					}
					else
					{
						// altrimenti usa la posizione di default
						await Map.OpenAsync(43.9, 12);
					}
				});
			}
		}

		public ICommand CancelCommand
		{
			get
			{
				return new Command(async () =>
				{
					await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(
						this.Navigation, true);

					if (_taskCompletionSource != null)
					{
						// Mirrors OkCommand, but resolves the awaited task with false.
						_taskCompletionSource.SetResult(false);
						_taskCompletionSource = null;
					}
				});
			}
		}

		public PopUpMap(double lat=0,double lon=0,string txt=null)
		{
			try
			{
				InitializeComponent();

				// Exactly (0,0) counts as no coordinates, so curLocation stays null and
				// OnAppearing falls back to GPS or the default position.
				if (lat != 0 || lon != 0)
					curLocation = new Location(lat, lon);
				this.BindingContext = this;
			}
			catch (Exception ex)
			{
				App.TrackError(ex);
			}
		}

		public PopUpMap(Models.ClientModel client, string txt = null)
		{
			try
			{
				InitializeComponent();
				// A client takes priority in OnAppearing. curLocation stays null until geocoding
				// its address succeeds.
				Client = client;
				this.BindingContext = this;
			}
			catch (Exception ex)
			{
				App.TrackError(ex);
			}
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			try
			{
				var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
				if (status != Xamarin.Essentials.PermissionStatus.Granted)
				{
					await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
				}
				if (Client != null)
				{
					// Only the first geocoded match is used. If there are none, the map is not
					// moved and no pin is added.
					var locations = await Xamarin.Essentials.Geocoding.GetLocationsAsync(Client.OutAddress);
					if (locations != null && locations.Count() > 0)
					{
						curLocation = locations.First();
						var position = new Position(curLocation.Latitude, curLocation.Longitude);
						MapView.MoveToRegion(Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(position, Xamarin.Forms.Maps.Distance.FromMiles(1.0)).WithZoom(20d));
						// posiziona Pin su MapView
						var _pin = new Xamarin.Forms.Maps.Pin()
						{
							Label = Client.DescrCliente,
							Position = position,
							Address = Client.OutAddress,
							Type = Xamarin.Forms.Maps.PinType.Place
						};
						MapView.Pins.Add(_pin);
						return;
					}
				}
				else
				{
					// GPS is asked only when the constructor gave no coordinates, with a
					// five-second timeout. A null fix falls through to the default position.
					if (curLocation == null && App.IsGpsEnabled())
					{
						curLocation = await Xamarin.Essentials.Geolocation.GetLocationAsync(new Xamarin.Essentials.GeolocationRequest(Xamarin.Essentials.GeolocationAccuracy.High, TimeSpan.FromSeconds(5)));
					}

					Position pos;
					if (curLocation != null)
					{
						pos = new Position(curLocation.Latitude, curLocation.Longitude);
					}
					else
					{
						// posizione di default
						pos = new Position(43.9, 12);
					}
					MapView.MoveToRegion(Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(pos, Xamarin.Forms.Maps.Distance.FromMiles(1.0)).WithZoom(20d));
				}
			}
			catch (Exception ex)
			{
				// Permission, geocoding or GPS failures are reported here, and the map is left
				// where it was.
				App.TrackError(ex);
			}
		}
	}
}
