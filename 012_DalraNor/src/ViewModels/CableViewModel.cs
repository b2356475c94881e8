/*
 * A bindable row for one cable in the journal, where each setter raises a change notification. The
 * CableStart and CableEnd setters also re-validate the whole journal through
 * CableJournalViewModel.Current. The row converts to and from the CableItem model, copying eight
 * fields each way. Ls, IsNew, Correct, Handle and DwgId are never part of that conversion.
 */
using Common.WPF;
using Microsoft.Win32;
using DalraNor.Models;

namespace DalraNor.ViewModels
{
    public class CableViewModel : BaseViewModel
    {
        #region BaseModel Properties

        private string _label;
        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                OnPropertyChanged(() => Label);
            }
        }

        /// <summary>
        /// The category key that CableJournalViewModel.Sort groups rows by, such as "address" or
        /// "power12".
        /// </summary>
        private string _ls;
        public string Ls
        {
            get { return _ls; }
            set
            {
                _ls = value;
                OnPropertyChanged(() => Ls);
            }
        }

        private string _cableStart;
        public string CableStart
        {
            get { return _cableStart; }
            set
            {
                _cableStart = value;
                // Re-checks every row in the journal, not only this one, before notifying. Because
                // it dereferences the static Current, it throws NullReferenceException if no
                // CableJournalViewModel has been constructed yet.
                CableJournalViewModel.Current.OnCheck();
                OnPropertyChanged(() => CableStart);
            }
        }

        private string _cableEnd;
        public string CableEnd
        {
            get { return _cableEnd; }
            set
            {
                _cableEnd = value;
                CableJournalViewModel.Current.OnCheck();
                OnPropertyChanged(() => CableEnd);
            }
        }

        private string _type;
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged(() => Type);
            }
        }

        private string _cableName;
        public string CableName
        {
            get { return _cableName; }
            set
            {
                _cableName = value;
                OnPropertyChanged(() => CableName);
            }
        }

        private string _numCable;
        public string NumCable
        {
            get { return _numCable; }
            set
            {
                _numCable = value;
                OnPropertyChanged(() => NumCable);
            }
        }

        private double _length;
        public double Length
        {
            get { return _length; }
            set
            {
                _length = value;
                OnPropertyChanged(() => Length);
            }
        }

        private string _note;
        public string Note
        {
            get { return _note; }
            set
            {
                _note = value;
                OnPropertyChanged(() => Note);
            }
        }

        private bool _isNew;
        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                _isNew = value;
                OnPropertyChanged(() => IsNew);
            }
        }

        /// <summary>
        /// Written by CableJournalViewModel.OnCheck, which sets it to false for rows with invalid
        /// endpoints.
        /// </summary>
        private bool _correct;
        public bool Correct
        {
            get { return _correct; }
            set
            {
                _correct = value;
                OnPropertyChanged(() => Correct);
            }
        }

        /// <summary>
        /// ZoomToCable passes Handle and DwgId to AutoCAD as string arguments.
        /// </summary>
        public string Handle { get; set; }
        public string DwgId { get; set; }

        #endregion BaseModel Properties


        public CableViewModel()
        {
            // DwgId stays null here. Ls, Handle and DwgId are also left unset by the CableItem
            // constructor below.
            Handle = string.Empty;
        }

        /// <summary>
        /// Setting CableStart and CableEnd here runs two full journal checks for each row built.
        /// </summary>
        public CableViewModel(CableItem cableJournalItem)
        {
            Label = cableJournalItem.Label;
            CableStart = cableJournalItem.CableStart;
            CableEnd = cableJournalItem.CableEnd;
            Type = cableJournalItem.Type;
            CableName = cableJournalItem.CableName;
            NumCable = cableJournalItem.NumCable;
            Length = cableJournalItem.Length;
            Note = cableJournalItem.Note;
        }

        /// <summary>
        /// Builds a new CableItem on each access, so changes made to the returned object do not
        /// flow back to this row.
        /// </summary>
        public CableItem CableJournal => new CableItem
        {
            Label = Label,
            CableStart = CableStart,
            CableEnd = CableEnd,
            Type = Type,
            CableName = CableName,
            NumCable = NumCable,
            Length = Length,
            Note = Note
        };
    }
}
