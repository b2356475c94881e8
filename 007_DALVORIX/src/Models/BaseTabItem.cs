/*
 * Wraps one Ls as a tab in the renumbering UI. It exposes the address reserve, the renumber mode
 * and the box-renumbering flag as parameter objects, and every setter raises PropertyChanged. The
 * constructor seeds the reserve from the Ls and hooks the virtual Validate. Renumber here does
 * nothing and returns false, so subclasses supply the real behaviour. Setting IsChecked recomputes
 * the main view model's selection flags.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Parameters;
using ModulesLibrary.Annotations;
using ModulesLibrary.Items;
using ModulesLibrary.LsItems;
using ModulesLibrary.utils;
using DALVORIX.ViewModels;

namespace DALVORIX.Models
{
  public class BaseTabItem : INotifyPropertyChanged
  {
    private bool _isChecked;

    private ParameterRange _addressReserve;
    private ParameterString _renumberType;
    private ParameterBool _isRenumBox;

    #region конструктор

    public BaseTabItem(Ls ls)
    {
      // The reserve text comes from the ls argument, because the Ls property is only assigned
      // further down.
      AddressReserve = new ParameterRange("AddressReserve", ls.AddressReserve.IntRangeToStr());
      // Validate is virtual, so this subscription runs the subclass override. The base version
      // does nothing.
      AddressReserve.ValidateDelegate += Validate;

      //переумерация короба и шкафа
      IsRenumBox = new ParameterBool("IsRenumBox", true);

      IsChecked = false;
      Ls = ls;
      RenumberTypes = new List<string>
      {
        "Упорядочить имеющиеся номера",
        "Назначить свободные номера"
      };

      // Starting on the first entry makes IsReorder true by default.
      RenumberType = new ParameterString("RenumberType", RenumberTypes.First());
    }

    #endregion

    public Ls Ls { get; set; }


    public virtual bool Renumber(List<Box> allBox = null, List<Box> boxSequence = null,
      List<Ls> samePrefixEquipLs = null, List<string> busyNames = null)
    {
      return false;
    }

    /// <summary>
    /// True only when the current value equals the first entry. A value not in the list gives
    /// IndexOf -1, which is false.
    /// </summary>
    public bool IsReorder => RenumberTypes.IndexOf(RenumberType.Value) == 0;

    public virtual string Name => Ls.UserName;



    #region Property

    public bool IsChecked
    {
      get { return _isChecked; }
      set
      {
        // There is no equality check, so every assignment raises the event and triggers the rescan
        // below.
        _isChecked = value;
        OnPropertyChanged("IsChecked");

        //активна ли вообще кнопка переумерации или она задизейблена
        if (RenumberMainWindowViewModel.Current != null)
        {
          // Rescans all tabs: IsAnySelected counts any checked tab, while IsAlsSelected counts
          // only checked tabs whose Ls is Als. The whole update is skipped while no main view
          // model exists.
          RenumberMainWindowViewModel.Current.IsAnySelected =
            LsTableViewModel.LsTabItems.Any(x => x.IsChecked);

          RenumberMainWindowViewModel.Current.IsAlsSelected =
            LsTableViewModel.LsTabItems.Any(x => x.IsChecked && x.Ls is Als);
        }
      }
    }

    public ParameterRange AddressReserve
    {
      get { return _addressReserve; }
      set
      {
        _addressReserve = value;
        OnPropertyChanged("AddressReserve");
      }
    }
    //Объект отображающий Параметр перенумерации "Всегда упорядоченить показываение"

    public ParameterString RenumberType
    {
      get { return _renumberType; }
      set
      {
        _renumberType = value;
        OnPropertyChanged("RenumberType");
      }
    }

    //Объект отображающий Параметр перенумерации "переумерации короба и шкафа"
    public ParameterBool IsRenumBox
    {
      get { return _isRenumBox; }
      set
      {
        _isRenumBox = value;
        OnPropertyChanged("IsRenumBox");
      }
    }

    //Параметры перенумерации
    public List<string> RenumberTypes { get; set; }

    //разрешение на редактирование
    public bool IsReserveEnabled => this is AlsTabItem;

    //разрешение на редактирование
    public bool IsRenumTypeSelectEnabled => this is LsTabItem;
    #endregion

    #region Pareseters

    public virtual void Validate(object sender, System.EventArgs e)
    {
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
