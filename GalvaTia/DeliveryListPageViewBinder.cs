/*
 * Binds the delivery list page to the delivery group currently chosen in DataManager.Instance and
 * to a state filter picked on the page. The constructor wires a DeliveryListPresenter to receive
 * user actions, loads the group with SetDeliveryGroup, and then sets the page's picker.
 * SetDeliveryGroup copies the group's deliveries into DeliveryList, and ApplyFilter derives
 * DeliveryListToShow from it. Refresh and ResetData rebuild or empty that pair. The filter index
 * and the loading guard are static, so every instance shares them and they outlive the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalvaTia.ViewModels;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using System.Windows.Input;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace GalvaTia
{
        public class DeliveryListPageViewBinder : BaseViewModel, IDeliveryListView
        {
                #region private Interactor filter idx

                /// <summary>
                /// Last applied filter index, or -1 until one is applied. It is shared by all
                /// instances, so a new page reopens with the same filter.
                /// </summary>
                private static int CurrentIdx = -1;

                #endregion

                #region Commands
                public ICommand SettingsCommand { get; private set; }
                /// <summary>
                /// Each read builds a new Command instance.
                /// </summary>
                public ICommand CancelCommand
                {
                        get
                        {
                                return new Command(() => GoBack());
                        }
                }
                public ICommand ReloadCommand { get; private set; }


                #endregion

                #region Public

                public DeliveryListPage CurrentPage
                {
                        get
                        {
                                return _currentPage;
                        }
                }

                #endregion
                #region Interactor properties

                /// <summary>
                /// Picker entries, in the order ApplyFilter(int) reads them: index 0 filters on
                /// TODELIVER, 1 on DELIVERED, and 2 shows the whole list.
                /// </summary>
                private List<string> _StateList = new List<string>() { "Aperte e sospese", "Chiuse", "Tutte" };

                #endregion

                #region private vars
                private DeliveryListPage _currentPage;
                private IDeliveryListDataPresenter _dataPresenter;
                private IDeliveryListInputActionPresenter _presenter;
                /// <summary>
                /// Full list for the selected group. DeliveryListToShow is either a filtered copy
                /// of it or, after ClearFilter, the very same instance.
                /// </summary>
                private ObservableCollection<DeliveryClientViewModel> DeliveryList;
                private ObservableCollection<DeliveryClientViewModel> _DeliveryListToShow;
                private DeliveryVectorViewModel _DeliveryVector;
                private List<DeliveryVectorViewModel> _DeliveryGroupKeyList;
                private int _SelectedIndexFilter;
                private string _DeliveryGroupKey;
                /// <summary>
                /// Reentrancy guard for SetDeliveryGroup. Because it is static, a load running in
                /// any instance makes loads in all other instances return at once until it
                /// finishes.
                /// </summary>
                private static bool loadingGroup = false;
                private bool _MovsAreRefreshing;
                #endregion

                #region Constructor
                /// <summary>
                /// When no key is given, the group key remembered by DataManager.Instance is used.
                /// </summary>
                public DeliveryListPageViewBinder(DeliveryListPage currentPage, string deliveryGroupKey = null)
                {
                        this._currentPage = currentPage;
                        // One presenter object fills both roles and receives this binder as its
                        // view.
                        var listPresenter = new DeliveryListPresenter(this);
                        _presenter = listPresenter;
                        _dataPresenter = listPresenter;

                        SettingsCommand = new Command(GoToSettingsPage);
                        ReloadCommand = new Command(ExecuteLoadDeliveryList);

                        if (deliveryGroupKey == null) deliveryGroupKey = DataManager.Instance.CurrentDeliveryGroupKey;
                        // The group loads before the picker is set. The filter applied inside
                        // reads the picker's index as it stands now and falls back to CurrentIdx
                        // when that index is negative.
                        SetDeliveryGroup(deliveryGroupKey);
                        DeliveryGroupKeyList = DataManager.Instance.DeliveryVectorList;

                        // Posted to the main thread. It selects the stored filter, or index 2 (all
                        // deliveries) when none has been applied yet.
                        Device.BeginInvokeOnMainThread(() => currentPage.FilterStatePickerCtrl.SelectedIndex = CurrentIdx >= 0 ? CurrentIdx : 2);
                }
                #endregion
                #region Public

                public ObservableCollection<DeliveryClientViewModel> DeliveryListToShow
                {
                        get
                        {
                                return _DeliveryListToShow;
                        }
                        set
                        {
                                _DeliveryListToShow = value;
                                OnPropertyChanged("DeliveryListToShow");
                        }
                }

                public DeliveryVectorViewModel DeliveryVector
                {
                        get
                        {
                                return _DeliveryVector;
                        }
                        set
                        {
                                _DeliveryVector = value;
                                OnPropertyChanged("DeliveryVector");
                        }
                }
                public List<DeliveryVectorViewModel> DeliveryGroupKeyList
                {
                        get
                        {
                                return _DeliveryGroupKeyList;
                        }
                        set
                        {
                                _DeliveryGroupKeyList = value;
                                OnPropertyChanged("DeliveryGroupKeyList");
                        }
                }
                public List<string> StateList
                {
                        get
                        {
                                return _StateList;
                        }
                        set
                        {
                                _StateList = value;
                                OnPropertyChanged("StateList");
                        }
                }
                public int SelectedIndexFilter
                {
                        get
                        {
                                return _SelectedIndexFilter;
                        }
                        set
                        {
                                _SelectedIndexFilter = value;
                                OnPropertyChanged("SelectedIndexFilter");
                        }
                }
                public string DeliveryGroupKey
                {
                        get
                        {
                                return _DeliveryGroupKey;
                        }
                        set
                        {
                                _DeliveryGroupKey = value;
                                OnPropertyChanged("DeliveryGroupKey");
                        }
                }

                public bool MovsAreRefreshing
                {
                        get => _MovsAreRefreshing;
                        set
                        {
                                _MovsAreRefreshing = value;
                                OnPropertyChanged("MovsAreRefreshing");
                        }
                }

                /// <summary>
                /// Reloads the bound state for a group key. With no key, it keeps the current
                /// DeliveryGroupKey. If that is blank and DataManager holds a non-empty vector list
                /// whose first entry is set, the first vector's key is used. A non-null key is
                /// stored and its group fetched; when the group is found, the matching vector, the
                /// deliveries and the filtered list are set. A null key clears the vector, the key
                /// list and the DataManager selection instead.
                /// </summary>
                public void SetDeliveryGroup(string deliveryGroupKey = null)
                {
                        // Progress marker sent with any tracked error, so the failing stage can be
                        // identified.
                        string step = "";

                        if (loadingGroup) return;

                        try
                        {
                                loadingGroup = true;

                                // Both lists are emptied in place before reloading. When
                                // ClearFilter has made them one instance, this clears the same
                                // collection twice.
                                DeliveryList?.Clear();
                                DeliveryListToShow?.Clear();
                                step = "1";
                                
                                if (deliveryGroupKey == null) deliveryGroupKey = this.DeliveryGroupKey;
                                if (string.IsNullOrWhiteSpace(deliveryGroupKey) && !DataManager.Instance.DeliveryListEmpty && DataManager.Instance.DeliveryVectorList != null 
                                && DataManager.Instance.DeliveryVectorList.Count > 0 && DataManager.Instance.DeliveryVectorList[0] != null) 
                                {
                                        deliveryGroupKey = DataManager.Instance.DeliveryVectorList[0].Key;
                                }
                                step = "2";
                                if (deliveryGroupKey != null)
                                {
                                        step = "2a";
                                        DeliveryGroupKey = deliveryGroupKey;
                                        // When this lookup yields null, the lists stay as just
                                        // cleared and DeliveryVector keeps its previous value.
                                        var dg = DataManager.Instance.GetDeliveryGroup(deliveryGroupKey, true);
                                        if (dg != null)
                                        {
                                                step = "3";
                                                // Picks the vector entry whose key equals the
                                                // group's vector key. The result is null if the
                                                // group has no vector or no entry matches.
                                                DeliveryVector = DataManager.Instance.DeliveryVectorList?.
                                                        FirstOrDefault(d => dg.DeliveryVector != null && d.Key == dg.DeliveryVector.Key);

                                                step = "4";
                                                // Copied into a new collection, so the in-place
                                                // Clear at the start of the next load leaves the
                                                // group's own Deliveries untouched.
                                                DeliveryList = dg?.Deliveries == null ? null : new ObservableCollection<DeliveryClientViewModel>(dg.Deliveries);

                                                step = "5";
                                                // Reapplies the picker's current filter to the
                                                // freshly loaded list.
                                                this.ApplyFilter(CurrentPage.FilterStatePickerCtrl.SelectedIndex);
                                        }
                                }
                                else
                                {
                                        step = "2b";
                                        DeliveryVector = null;
                                        DeliveryGroupKeyList = null;
                                        DataManager.Instance.ClearSelection();
                                        step = "7";
                                }
                        }
                        catch (Exception ex)
                        {
                                // Errors are tracked with the last step reached and otherwise
                                // swallowed. The finally block still releases the guard.
                                App.TrackError(ex, "step", step);
                        }
                        finally
                        {
                                loadingGroup = false;
                        }
                }

                /// <summary>
                /// Reloads the current group and re-raises change notifications for the list and
                /// the vector, even when they were set to equal values. It then clears the
                /// refreshing flag.
                /// </summary>
                public void Refresh()
                {
                        this.SetDeliveryGroup(DeliveryGroupKey);
                        OnPropertyChanged("DeliveryListToShow");
                        OnPropertyChanged("DeliveryVector");
                        MovsAreRefreshing = false;
                }

                /// <summary>
                /// Shows the full list by sharing the same collection instance, not a copy.
                /// </summary>
                public void ClearFilter()
                {
                        DeliveryListToShow = DeliveryList;
                }

                /// <summary>
                /// Empties the page but reloads the group list from DataManager. The key and vector
                /// are cleared, so a later Refresh passes no key and SetDeliveryGroup falls back to
                /// the first vector when one is available.
                /// </summary>
                public void ResetData()
                {
                        this.DeliveryGroupKeyList = DataManager.Instance.DeliveryVectorList;
                        this.DeliveryVector = null;
                        this.DeliveryGroupKey = null;
                        DeliveryList?.Clear();
                        DeliveryListToShow?.Clear();
                        OnPropertyChanged("DeliveryListToShow");
                }


                public void GoBack()
                {
                        _presenter.ActionGoBack();
                }
                public void GoToSettingsPage()
                {
                        _presenter.GoToSettingsPage();
                }
                /// <summary>
                /// These commands only forward to the presenter, which does the navigation and
                /// loading.
                /// </summary>
                public void ExecuteLoadDeliveryList()
                {
                        _presenter.ActionGetDeliveryList();
                }

                /// <summary>
                /// Maps a picker index to a filter. A negative index reuses CurrentIdx when one is
                /// stored; any other value becomes the new CurrentIdx. An out-of-range value falls
                /// to the default case and leaves the shown list unchanged. Example: with
                /// CurrentIdx 1, ApplyFilter(-1) filters on DELIVERED and keeps CurrentIdx at 1.
                /// </summary>
                public void ApplyFilter(int idx)
                {
                        if (idx < 0 && CurrentIdx >= 0) idx = CurrentIdx;
                        else CurrentIdx = idx;
                        try
                        {
                                switch (idx)
                                {
                                        case 0: ApplyFilter(new[] { EN_DELIVER_STATE.TODELIVER }); break;
                                        case 1: ApplyFilter(new[] { EN_DELIVER_STATE.DELIVERED }); break;
                                        case 2: ClearFilter(); break;
                                        default: break;
                                }
                        }
                        catch (Exception e)
                        {
                                App.TrackError(e, "idx", idx);
                        }
                }

                /// <summary>
                /// Builds a new shown list holding only the deliveries whose STATE is among the
                /// given states, in their original order. A missing full list gives a null shown
                /// list.
                /// </summary>
                public void ApplyFilter(EN_DELIVER_STATE[] statesToFilter)
                {
                        if (this.DeliveryList == null)
                        {
                                DeliveryListToShow = null;
                                return;
                        }

                        var tmp = DeliveryList?.Where(d => statesToFilter.Contains(d.STATE))?.ToList();
                        DeliveryListToShow = tmp != null ? new ObservableCollection<DeliveryClientViewModel>(tmp) : null;
                }

                /// <summary>
                /// Opening a delivery passes the current group key along with the client key.
                /// </summary>
                public void ExecuteGoToDeliveryPage(string deliveryClientKey)
                {
                        _presenter.ActionGoToDeliveryPage(this.DeliveryGroupKey, deliveryClientKey);
                }

                #endregion

        }
}
