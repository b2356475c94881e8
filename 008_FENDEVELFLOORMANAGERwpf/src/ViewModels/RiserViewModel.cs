/*
 * Holds the editable fields of one riser row for binding: brand, the list of brands to choose
 * from, id, floor number, height and two lead texts, plus a Handle. Every property except Handle
 * reports its change through BaseViewModel's OnPropertyChanged, so bound controls refresh when a
 * value is assigned.
 */
using System.Windows;
using FENDEVEL_FLOOR_MANAGER.wpf.Views;
using Common;
using Common.WPF;
using System.Windows.Controls;

namespace FENDEVEL_FLOOR_MANAGER.wpf.ViewModels
{
    public class RiserViewModel : BaseViewModel
    {
        /// <summary>
        /// Setters here assign and notify without comparing with the old value, so assigning the
        /// same string again still raises a notification.
        /// </summary>
        public string RiserBrand 
        { 
            get => _riserBrand; 
            set
            {
                _riserBrand = value;
                OnPropertyChanged(() => RiserBrand);
            }
        }
        /// <summary>
        /// Assigning a new list notifies bindings; adding or removing items in the current list
        /// does not pass through this setter.
        /// </summary>
        public ObservableCollectionAdv<string> RiserBrands
        {
            get => _riserBrands;
            set
            {
                _riserBrands = value;
                OnPropertyChanged(() => RiserBrands);
            }
        }
        public string RiserId 
        { 
            get => _riserId;
            set
            {
                _riserId = value;
                OnPropertyChanged(() => RiserId);
            }
        }
        public string FloorNum 
        { 
            get => _floorNum;
            set
            {
                _floorNum = value;
                OnPropertyChanged(() => FloorNum);
            }
        }
        public string RisHeight 
        {
            get => _risHeight;
            set
            {
                _risHeight = value;
                OnPropertyChanged(() => RisHeight);
            }
        }

        private string _riserBrand;
        private ObservableCollectionAdv<string> _riserBrands;
        private string _riserId;
        private string _floorNum;
        private string _risHeight;

        /// <summary>
        /// Plain auto-property with no notification, so a binding will not see values assigned
        /// after it has first read it.
        /// </summary>
        public string Handle { get; set; }

        public string LowerLeadText 
        { 
            get => _lowerLeadText;
            set
            {
                _lowerLeadText = value;
                OnPropertyChanged(() => LowerLeadText);
            }
        }

        public string TopLeadText 
        { 
            get => _topLeadText;
            set
            {
                _topLeadText = value;
                OnPropertyChanged(() => TopLeadText);
            }
        }

        private string _lowerLeadText;
        private string _topLeadText;
    }
}
