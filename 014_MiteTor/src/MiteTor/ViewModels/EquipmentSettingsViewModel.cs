/*
 * Holds one node of an editable equipment settings tree and validates the text typed into its
 * fields. A node is either a leaf that stores its own values, or a category (IsCategory) whose
 * getters report the value its children share and whose setters push a value down to them. Each
 * value setter marks the main window's apply button active and flags unsaved changes on
 * UgoEquipSettingsViewModel.Current, so both static Current objects must exist before any field is
 * set. The four *Change methods each check one field, show or hide its border and tooltip, and
 * update a static set of invalid nodes from which the shared CanUserApply is derived.
 */
using Common.WPF;
using ModulesLibrary.utils;
using MiteTor.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;

namespace MiteTor.ViewModels
{
    public class EquipmentSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Accepts plain digits, or digits, one dot or comma, then digits: "12", "12.5" and "12,5"
        /// match, while "-3", ".5" and "12." do not.
        /// </summary>
        private static readonly Regex _regex = new Regex("^(\\d+)$|^(\\d+[\\.\\,]{1}\\d+)$");

        private bool _isSelected;
        /// <summary>
        /// Only a real change is acted on; turning selection on makes this node the
        /// SelectedEquipment of UgoEquipSettingsViewModel.Current, while turning it off leaves that
        /// reference as it was.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                    if (_isSelected)
                        UgoEquipSettingsViewModel.Current.SelectedEquipment = this;
                }
            }
        }


        //============================================================================================
        public EquipmentSettingsViewModel()
        {
            Children = new ObservableCollection<EquipmentSettingsViewModel>();

            CableHeightBorderVisibility = Visibility.Collapsed;
            InstallHeightBorderVisibility = Visibility.Collapsed;
            ReserveBorderVisibility = Visibility.Collapsed;
            PositTextBorderVisibility = Visibility.Collapsed;
            // Both constructors clear the static invalid-node set and set CanUserApply to true, so
            // building any node discards the validation errors collected on all existing nodes.
            EquipmentSettingsViewModel.CanUserApply = true;
            _invalidNodes.Clear();
        }

        /// <summary>
        /// Differs from the parameterless constructor only in storing the given list in Layers;
        /// Children is still created here, so the category getters can enumerate it at once.
        /// </summary>
        public EquipmentSettingsViewModel(List<LayerViewModel> layers)
        {
            EquipmentSettingsViewModel.CanUserApply = true;
            _invalidNodes.Clear();

            CableHeightBorderVisibility = Visibility.Collapsed;
            InstallHeightBorderVisibility = Visibility.Collapsed;
            ReserveBorderVisibility = Visibility.Collapsed;
            PositTextBorderVisibility = Visibility.Collapsed;

            Layers = layers;
            Children = new ObservableCollection<EquipmentSettingsViewModel>();
        }

        public List<string> UgoName { get; set; }

        public bool IsCategory { get; set; }
        /// <summary>
        /// False only for a category whose children are all categories; because All is true on an
        /// empty sequence, a category with no children also reports false.
        /// </summary>
        public bool HasEditableProps
        {
            get
            {
                if (IsCategory)
                    if (Children.All(child => child.IsCategory))
                        return false;
                return true;
            }
        }

        private bool _hasPositText;
        public bool HasPositText
        {
            // A category never reports a position text field, even when its backing flag was set.
            get { return HasEditableProps && !IsCategory && _hasPositText; }
            set { _hasPositText = value; }
        }

        private string _positText;
        public string PositText
        {
            get
            {
                // Categories do not aggregate position text the way the height fields do, so a
                // category always reads as empty here.
                if (IsCategory)
                    return "";
                return _positText;
            }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                UgoEquipSettingsViewModel.Current.IsSomeChangesAreDone = true;
                _positText = value;
                OnPropertyChanged("PositText");
            }
        }

        public ObservableCollection<EquipmentSettingsViewModel> Children { get; set; }


        public List<LayerViewModel> Layers { get; set; }
        private LayerViewModel _selectesLayer;
        public LayerViewModel SelectedLayer
        {
            get
            {
                // A category reports a layer only when every child holds the same one, else null:
                // children on L1 and L1 give L1, children on L1 and L2 give null.
                if (IsCategory)
                    if (Children.Any(child => Children.First().SelectedLayer != child.SelectedLayer))
                        return null;
                    else
                        return Children.First().SelectedLayer;
                else
                    return _selectesLayer;
            }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                UgoEquipSettingsViewModel.Current.IsSomeChangesAreDone = true;
                // Assigning a layer to a category assigns it to each child, recursing through
                // nested categories; the category keeps no layer of its own.
                if (IsCategory)
                {
                    foreach (var item in Children)
                    {
                        item.SelectedLayer = value;
                    }
                }
                else
                    _selectesLayer = value;
                OnPropertyChanged("SelectedLayer");
            }
        }


        private bool _hasInstallHeight;
        public bool HasInstallHeight
        {
            get
            {
                // A node with children has the field only when all of them do, so one child
                // without it hides the field for the whole group; a leaf uses its stored flag.
                if (HasEditableProps)
                {
                    if (Children.Count > 0)
                        return Children.All(child => child.HasInstallHeight);

                    return _hasInstallHeight;
                }
                return false;
            }
            set { _hasInstallHeight = value; }
        }

        private string _installHeight;
        public string InstallHeight
        {
            get
            {
                // A category shows its children's common value, or an empty string when any child
                // differs: children "2.5" and "2.5" give "2.5", children "2.5" and "3" give "".
                if (IsCategory)
                {
                    if (!Children.Any(child => Children.First().InstallHeight != child.InstallHeight))
                        return Children.First().InstallHeight;
                    return "";
                }
                if (_installHeight != "")
                    return _installHeight.ToString(CultureInfo.InvariantCulture);
                return "";
            }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                UgoEquipSettingsViewModel.Current.IsSomeChangesAreDone = true;
                if (IsCategory)
                {
                    // The value reaches the children only when all of them support the field;
                    // otherwise it is dropped, although the change flags above are still set and
                    // the notification below still fires.
                    if (Children.All(child => child.HasInstallHeight))
                        foreach (var item in Children)
                        {
                            item.InstallHeight = value;
                        }
                }
                else
                {
                    _installHeight = value;
                }
                OnPropertyChanged("InstallHeight");
            }
        }

        /// <summary>
        /// Reads the value through the getter, so on a category whose children differ it sees ""
        /// and flags the node. On failure the node joins the static invalid set and applying is
        /// blocked for every node.
        /// </summary>
        public void InstallHeightChange()
        {
            double val;
            // A failed parse leaves val at 0, which passes the sign test, so the regex is what
            // rejects non-numeric text.
            double.TryParse(InstallHeight, NumberStyles.Any, CultureInfo.InvariantCulture, out val);
            if (val < 0d || InstallHeight == "" || !_regex.IsMatch(InstallHeight.Trim()))
            {
                InstallHeightBorderVisibility = Visibility.Visible;
                // A second add of the same node is ignored, so a node flagged in several fields
                // holds one entry and leaves the set only once all four borders are collapsed.
                _invalidNodes.Add(this);
                EquipmentSettingsViewModel.CanUserApply = false;
                MainWindowView.EnableToolTip("installheight", true);
            }
            else
            {
                MainWindowView.EnableToolTip("installheight", false);
                InstallHeightBorderVisibility = Visibility.Collapsed;
                // The shared CanUserApply goes back to true only when none of the four fields of
                // this node is flagged and no other node is still flagged.
                if (CableHeightBorderVisibility == Visibility.Collapsed && ReserveBorderVisibility == Visibility.Collapsed &&
                   PositTextBorderVisibility == Visibility.Collapsed)
                {
                    _invalidNodes.Remove(this);
                    EquipmentSettingsViewModel.CanUserApply = _invalidNodes.Count == 0;
                }
            }
        }



        private bool _hasCableHeight;
        /// <summary>
        /// Same aggregation as HasInstallHeight: a node with children needs every child to have a
        /// cable height.
        /// </summary>
        public bool HasCableHeight
        {
            get
            {
                if (HasEditableProps)
                {
                    if (Children.Count > 0)
                        return Children.All(child => child.HasCableHeight);

                    return _hasCableHeight;
                }
                return false;
            }
            set { _hasCableHeight = value; }
        }

        private string _cableHeight;
        public string CableHeight
        {
            get
            {
                // Same rule as InstallHeight: the children's shared value, or "" when they differ.
                if (IsCategory)
                {
                    if (!Children.Any(child => Children.First().CableHeight != child.CableHeight))
                        return Children.First().CableHeight;
                    return "";
                }
                if (_cableHeight != "")
                    return _cableHeight.ToString(CultureInfo.InvariantCulture);
                return "";
            }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                UgoEquipSettingsViewModel.Current.IsSomeChangesAreDone = true;
                if (IsCategory)
                {
                    // Passed down only when every child has a cable height; otherwise the value is
                    // dropped but changes are still marked.
                    if (Children.All(child => child.HasCableHeight))
                        foreach (var item in Children)
                        {
                            item.CableHeight = value;
                        }
                }
                else
                {
                    _cableHeight = value;
                }
                OnPropertyChanged("CableHeight");
            }
        }

        /// <summary>
        /// Applies the same regex and sign test as InstallHeightChange to the cable height, with
        /// its own border and the "cableheight" tooltip key.
        /// </summary>
        public void CableHeightChange()
        {
            double val;
            double.TryParse(CableHeight, NumberStyles.Any, CultureInfo.InvariantCulture, out val);
            if (val < 0d || CableHeight == "" || !_regex.IsMatch(CableHeight.Trim()))
            {
                CableHeightBorderVisibility = Visibility.Visible;
                _invalidNodes.Add(this);
                EquipmentSettingsViewModel.CanUserApply = false;
                MainWindowView.EnableToolTip("cableheight", true);
            }
            else
            {
                // The tooltip is hidden even if another field of this node stays flagged; only the
                // invalid set and CanUserApply wait for the other three borders.
                MainWindowView.EnableToolTip("cableheight", false);
                CableHeightBorderVisibility = Visibility.Collapsed;
                if (InstallHeightBorderVisibility == Visibility.Collapsed && ReserveBorderVisibility == Visibility.Collapsed &&
                    PositTextBorderVisibility == Visibility.Collapsed)
                {
                    _invalidNodes.Remove(this);
                    EquipmentSettingsViewModel.CanUserApply = _invalidNodes.Count == 0;
                }
            }
        }




        private string _name;
        /// <summary>
        /// Name has no category logic, yet its setter also marks changes, so setting Name in an
        /// object initializer already needs both Current objects.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                UgoEquipSettingsViewModel.Current.IsSomeChangesAreDone = true;
                _name = value;
                OnPropertyChanged(() => Name);
            }
        }




        private bool _hasReserve;
        /// <summary>
        /// Same aggregation as the other Has* flags: every child must have a reserve for a parent
        /// to show it.
        /// </summary>
        public bool HasReserve
        {
            get
            {
                if (HasEditableProps)
                {
                    if (Children.Count > 0)
                        return Children.All(child => child.HasReserve);

                    return _hasReserve;
                }
                return false;
            }
            set { _hasReserve = value; }
        }

        private string _reserve;
        public string Reserve
        {
            get
            {
                if (IsCategory)
                {
                    // A category shows the reserve its children share, or "" when they differ.
                    if (!Children.Any(child => Children.First().Reserve != child.Reserve))
                        return Children.First().Reserve;
                    return "";
                }
                if (_reserve != "")
                    return _reserve.ToString(CultureInfo.InvariantCulture);
                return "";
            }
            set
            {
                MainWindowViewModel.Current.ApplyButtonActive = true;
                UgoEquipSettingsViewModel.Current.IsSomeChangesAreDone = true;
                if (IsCategory)
                {
                    if (Children.All(child => child.HasReserve))
                        foreach (var item in Children)
                        {
                            item.Reserve = value;
                        }
                }
                else
                {
                    _reserve = value;
                }
                OnPropertyChanged("Reserve");
            }
        }

        /// <summary>
        /// Shared by every node: one flagged field on any node keeps it false until that node
        /// clears all its flags.
        /// </summary>
        public static bool CanUserApply { get; set; }

        /// <summary>
        /// Nodes with at least one flagged field; CanUserApply is recomputed from its count
        /// whenever a node clears its last flag.
        /// </summary>
        private static readonly HashSet<EquipmentSettingsViewModel> _invalidNodes = new HashSet<EquipmentSettingsViewModel>();

        /// <summary>
        /// Checks the Reserve field by the same regex and sign test as the two height checks, using
        /// the "reserve" tooltip key.
        /// </summary>
        public void ReserveHeightChange()
        {
            double val;
            double.TryParse(Reserve, NumberStyles.Any, CultureInfo.InvariantCulture, out val);
            if (val < 0d || Reserve == "" || !_regex.IsMatch(Reserve.Trim()))
            {
                ReserveBorderVisibility = Visibility.Visible;
                _invalidNodes.Add(this);
                EquipmentSettingsViewModel.CanUserApply = false;
                MainWindowView.EnableToolTip("reserve", true);
            }
            else
            {
                MainWindowView.EnableToolTip("reserve", false);
                ReserveBorderVisibility = Visibility.Collapsed;
                if (CableHeightBorderVisibility == Visibility.Collapsed && InstallHeightBorderVisibility == Visibility.Collapsed &&
                    PositTextBorderVisibility == Visibility.Collapsed)
                {
                    _invalidNodes.Remove(this);
                    EquipmentSettingsViewModel.CanUserApply = _invalidNodes.Count == 0;
                }
            }
        }



        /// <summary>
        /// Rejects empty text, text containing '#', '$' or '|', and text for which
        /// MyExtensions.LastNum returns a value; it has no regex or sign test. On a category
        /// PositText reads "", so this always flags a category node.
        /// </summary>
        public void PositTextChange()
        {
            if (PositText == "" || PositText.Contains("#") || PositText.Contains("$") || PositText.Contains("|")
                || MyExtensions.LastNum(PositText) != null)
            {
                PositTextBorderVisibility = Visibility.Visible;
                _invalidNodes.Add(this);
                EquipmentSettingsViewModel.CanUserApply = false;
                MainWindowView.EnableToolTip("posittext", true);
            }
            else
            {
                MainWindowView.EnableToolTip("posittext", false);
                PositTextBorderVisibility = Visibility.Collapsed;
                if (CableHeightBorderVisibility == Visibility.Collapsed && InstallHeightBorderVisibility == Visibility.Collapsed
                    && ReserveBorderVisibility == Visibility.Collapsed)
                {
                    _invalidNodes.Remove(this);
                    EquipmentSettingsViewModel.CanUserApply = _invalidNodes.Count == 0;
                }
            }
        }


        private Visibility _installHeightBorderVisibility;
        /// <summary>
        /// Each border visibility is set only by the constructors and its matching *Change method;
        /// the *Change methods read the other three to decide whether the node is fully valid.
        /// </summary>
        public Visibility InstallHeightBorderVisibility
        {
            get { return _installHeightBorderVisibility; }
            set
            {
                _installHeightBorderVisibility = value;
                OnPropertyChanged("InstallHeightBorderVisibility");
            }
        }

        private Visibility _cableHeightBorderVisibility;
        public Visibility CableHeightBorderVisibility
        {
            get { return _cableHeightBorderVisibility; }
            set
            {
                _cableHeightBorderVisibility = value;
                OnPropertyChanged("CableHeightBorderVisibility");
            }
        }

        private Visibility _reserveBorderVisibility;
        public Visibility ReserveBorderVisibility
        {
            get { return _reserveBorderVisibility; }
            set
            {
                _reserveBorderVisibility = value;
                OnPropertyChanged("ReserveBorderVisibility");
            }
        }

        private Visibility _positTextBorderVisibility;
        public Visibility PositTextBorderVisibility
        {
            get { return _positTextBorderVisibility; }
            set
            {
                _positTextBorderVisibility = value;
                OnPropertyChanged("PositTextBorderVisibility");
            }
        }
    }

}
