/*
 * Shows one delivery as a list of packs and lets the user confirm packs either by scanning a
 * barcode or with buttons in each list cell. The constructor builds the cell template in code and
 * creates a DeliveryPageViewBinder from the group and client keys; that binder becomes the binding
 * context, so the cells' commands and flags resolve against it. While the page is visible it
 * listens to App.BC.EventDataRead. Each scan is parsed and checked against the current group and
 * client keys, and it reaches ConfirmPack only when both keys match and the delivery is enabled.
 * OnDisappearing removes the handler, so scans are handled only while this page is showing.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Effects;
using static GalvaTia.DataManager;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using GalvaTia.ViewModels;
using Rg.Plugins.Popup.Extensions;

namespace GalvaTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryPage : ContentBasePage
    {
        /// <summary>
        /// Created once in the constructor and set as BindingContext, so every binding without an
        /// explicit source and every "BindingContext.*" path in the cell template reads from this
        /// object.
        /// </summary>
        private DeliveryPageViewBinder _viewBinder;

        /// <summary>
        /// False until the first OnAppearing; from the second appearance on, it makes OnAppearing
        /// call SetDelivery(null, null) before refreshing.
        /// </summary>
        bool PageInitilized = false;

        public DeliveryPage(string deliveryGroupKey, string deliveryClientKey)
        {
            InitializeComponent();
            // The cells reach the binder's commands through the page element named
            // "DeliveryPageControl", so the template only needs that name, not a reference to the
            // binder.
            PackListView.ItemTemplate = CreatePackItemTemplate();

            _viewBinder = new DeliveryPageViewBinder(this, deliveryGroupKey, deliveryClientKey);
            BindingContext = this._viewBinder;
            PageExtensions.SetUseSafeArea(this, true);
        }

        public void LoadDeliveryForConfirmation(string deliveryGroupKey, string deliveryClientKey, string codColloToSelect)
        {
            // Only the two keys are passed on; the pack code argument is not used here.
            _viewBinder.SetDelivery(deliveryGroupKey, deliveryClientKey);
        }

        public ICommand BackCommand
        {
            get
            {
                // Each read of the property builds a new Command wrapping the call, so no state is
                // kept between reads.
                return new Command(() =>
                {
                    this._viewBinder.GoBack();
                });
            }
        }

        public ICommand GoSettingsCommand
        {
            get
            {
                return new Command(() =>
                {
                    App.GoHome();
                });
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return new Command(() =>
                {
                    this._viewBinder.ExecuteLoadDelivery();
                });
            }
        }

        public string TopBarTitle
        {
            get
            {
                return "DETTAGLIO CONSEGNA";
            }
        }

        public bool GoHomeButtonVisible
        {
            get
            {
                return true;
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Added on every appearance and removed in OnDisappearing; the pairing keeps one
            // handler attached while the page is visible, otherwise each return to the page would
            // add another and one scan would be processed several times.
            App.BC.EventDataRead += BC_EventDataRead;

            if (PageInitilized)
            {
                // Runs only on the second and later appearances, e.g. after a pushed page or popup
                // closes.
                this._viewBinder.SetDelivery(null,null);
            }
            PageInitilized = true;

            IsBusy = false;

            // OnAppearing is async void, so this await returns control to the caller and the GPS
            // update and refresh run only after the check completes.
            await App.CheckGps(false);

            DataManager.Instance.UpdateCurrentGpsInfo(0);


            _viewBinder.RefreshView();
        }


        /// <summary>
        /// An exception escaping an async void handler is raised on the synchronization context, so
        /// everything here sits inside the try and failures are only reported through
        /// App.TrackError.
        /// </summary>
        private async void BC_EventDataRead(object sender, BarcodeReaderEventArgs e)
        {
            try
            {
                if (e.BC != null)
                {
                    var parsed = await App.ParseBarcode(e.BC.Data, true);
                    // Element[0] is read as the group key and Element[1] as the client key; Length
                    // > 1 guarantees both indexes exist, and a result with a single element, or a
                    // failed parse, is ignored without a message.
                    if (parsed.Event == OutcomeEvents.success && parsed.Element != null && parsed.Element.Length > 1)
                    {

                        var deliveryGroupKey = parsed.Element[0];

                        var deliveryClientKey = parsed.Element[1];

                        var currentGroupKey = this._viewBinder.DeliveryGroup.DeliveryGroupKey;

                        var currentDeliveryKey = this._viewBinder.Delivery.DeliveryClientKey;

                        // The group is checked before the client, so a pack from another group
                        // reports that group's key rather than the generic wrong-delivery message.
                        // string.Equals here is ordinal and case-sensitive.
                        if (!currentGroupKey.Equals(deliveryGroupKey))
                        {
                            await App.PopUpErrMsg("Attenzione! Il pacco appartiene al giro: " + deliveryGroupKey);

                            return;
                        }

                        if (!currentDeliveryKey.Equals(deliveryClientKey))
                        {
                            await App.PopUpErrMsg("ATTENZIONE: Collo non appartenente a questa consegna");

                            return;
                        }

                       
                        if (this._viewBinder.Delivery.IsEnabled)
                        {
                            // The raw scanned text, not the parsed keys, is handed to the binder.
                            this._viewBinder.ConfirmPack(e.BC.Data, EN_PICK_MODE.B);
                           
                        }
                        else
                        {
                            await App.PopUpErrMsg("ATTENZIONE: consegna completata");
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            App.BC.EventDataRead -= BC_EventDataRead;
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, which needs no action.
            if (e.SelectedItem != null)
            {
                PackingViewModel clickedPack = e.SelectedItem as PackingViewModel;

                if (clickedPack == null)
                    return;

                // Only PackingViewModel items reach here; other item types return above.
                await Navigation.PushPopupAsync(new Logic.DeliveryDetailsPartialView(clickedPack), animate: true);

                return;
            }
        }

        private async void GpsButton_Clicked(object sender, EventArgs e)
        {
            // Unlike OnAppearing, this passes true to CheckGps.
            await App.CheckGps(true);
        }

        /// <summary>
        /// Template della cella di un collo nella lista di consegna
        /// </summary>
        private DataTemplate CreatePackItemTemplate()
        {
            // The factory runs for each cell the ListView creates, so every call builds a fresh
            // view tree whose binding context is one pack item.
            return new DataTemplate(() =>
            {
                // Resolved in the page's name scope; bindings with this source and a
                // "BindingContext.X" path reach the binder from inside a cell whose own context is
                // the pack.
                object pageReference = FindByName("DeliveryPageControl");

                object stateConverter = null;
                // Page resources are searched first, then the application's; if neither holds the
                // converter the cast yields null and STATE is bound with no conversion.
                Resources?.TryGetValue("packStateToColorConverter", out stateConverter);
                if (stateConverter == null)
                    Application.Current?.Resources?.TryGetValue("packStateToColorConverter", out stateConverter);

                var frame = new Frame
                {
                    CornerRadius = 3f,
                    Margin = new Thickness(1d, 3d),
                    Padding = new Thickness(2d),
                    BorderColor = Color.Maroon
                };
                frame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("STATE", converter: stateConverter as IValueConverter));
                frame.SetBinding(LongPressedEffect.CommandProperty, new Binding("BindingContext.LongPressedCommand", source: pageReference));
                // A long press sends the pack item (the "." binding) to the binder's
                // LongPressedCommand.
                frame.SetBinding(LongPressedEffect.CommandParameterProperty, new Binding("."));

                var container = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 2d,
                    Margin = new Thickness(2d)
                };
                // Column 0 has zero width, so content goes in column 1, which takes the remaining
                // width, and column 2, which is sized to the buttons. Row 1 is a fixed 20 units
                // for the status labels; row 0 gets the rest.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });

                // Codice collo
                var codeLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0d,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(codeLayout, 0);
                Grid.SetColumn(codeLayout, 1);

                var codeHeadLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = 20,
                    VerticalTextAlignment = TextAlignment.End,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.DimGray
                };
                // The pack code is split into a gray head and a black tail, with zero spacing in
                // codeLayout so they read as one code.
                codeHeadLabel.SetBinding(Label.TextProperty, new Binding("CodiceColloHead"));
                // Values set directly on the label take precedence over the style's setters.
                codeHeadLabel.SetDynamicResource(VisualElement.StyleProperty, "labelListStyle");
                codeLayout.Children.Add(codeHeadLabel);

                var codeTailLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = 20,
                    VerticalTextAlignment = TextAlignment.End,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black
                };
                codeTailLabel.SetBinding(Label.TextProperty, new Binding("CodiceColloTail"));
                codeTailLabel.SetDynamicResource(VisualElement.StyleProperty, "labelListStyle");
                codeLayout.Children.Add(codeTailLabel);

                grid.Children.Add(codeLayout);

                // Pulsanti di consegna manuale e annullamento
                var buttonGrid = new Grid();
                Grid.SetRow(buttonGrid, 0);
                Grid.SetColumn(buttonGrid, 2);
                // Spanning both rows keeps the buttons on the right of the whole cell; the binding
                // below hides the whole group when the delivery is not enabled.
                Grid.SetRowSpan(buttonGrid, 2);
                buttonGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.Delivery.IsEnabled", source: pageReference));

                var manualButton = new Button
                {
                    Text = "MANUALE",
                    BackgroundColor = Color.WhiteSmoke,
                    FontAttributes = FontAttributes.Bold,
                    BorderColor = Color.DarkGreen,
                    Padding = new Thickness(1d)
                };
                manualButton.SetDynamicResource(VisualElement.StyleProperty, "buttonBaseStyle");
                // Both buttons share one grid cell; which one shows depends on the item's
                // IsToDeliver and IsDelivered flags.
                manualButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsToDeliver"));
                manualButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.SetPackStateDeliveredCommand", source: pageReference));
                // The "." binding passes the pack item itself to the binder's command.
                manualButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                buttonGrid.Children.Add(manualButton);

                var cancelButton = new Button
                {
                    WidthRequest = 60d,
                    Text = "ANN",
                    BackgroundColor = Color.LightGray,
                    FontAttributes = FontAttributes.Bold,
                    BorderColor = Color.Brown,
                    Padding = new Thickness(1d)
                };
                cancelButton.SetDynamicResource(VisualElement.StyleProperty, "buttonBaseStyle");
                cancelButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDelivered"));
                cancelButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.SetPackStateToDeliverCommand", source: pageReference));
                cancelButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                buttonGrid.Children.Add(cancelButton);

                grid.Children.Add(buttonGrid);

                // Etichette di stato e posizione
                var infoLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetRow(infoLayout, 1);
                Grid.SetColumn(infoLayout, 1);

                var returnLabel = new Label
                {
                    Text = "RESO",
                    BackgroundColor = Color.Black,
                    TextColor = Color.White,
                    Padding = new Thickness(5d, 1d),
                    VerticalOptions = LayoutOptions.End
                };
                returnLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsReturn"));
                // Gives the status badge rounded corners through the toolkit effect.
                returnLabel.SetValue(CornerRadiusEffect.CornerRadiusProperty, new CornerRadius(3));
                infoLayout.Children.Add(returnLabel);

                var retWorkLabel = new Label
                {
                    Text = "RIT.LAV",
                    BackgroundColor = Color.DarkViolet,
                    TextColor = Color.White,
                    Padding = new Thickness(5d, 1d),
                    VerticalOptions = LayoutOptions.End
                };
                retWorkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRetWork"));
                retWorkLabel.SetValue(CornerRadiusEffect.CornerRadiusProperty, new CornerRadius(3));
                infoLayout.Children.Add(retWorkLabel);

                var positionLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(positionLabel, 1);
                Grid.SetColumn(positionLabel, 1);
                // EndAndExpand pushes the coordinates to the right end of the info row, and they
                // are shown only for delivered packs.
                positionLabel.SetBinding(Label.TextProperty, new Binding("OutLatLon"));
                positionLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDelivered"));
                infoLayout.Children.Add(positionLabel);

                grid.Children.Add(infoLayout);

                container.Children.Add(grid);
                frame.Content = container;

                return new ViewCell { View = frame };
            });
        }
    }
}
