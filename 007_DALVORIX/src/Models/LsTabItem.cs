/*
 * Tab item that hides the renumber-mode selector when only boxes are renumbered. Its Renumber
 * forwards the tab's settings to Ls.Renumber.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Parameters;
using ModulesLibrary.Items;
using ModulesLibrary.LsItems;

namespace DALVORIX.Models
{
  public class LsTabItem : BaseTabItem
  {
    #region конструктор

    public bool BoxRenumOnly { get; set; }

    public LsTabItem(Ls ls, bool boxRenumOnly) : base(ls)
    {
      BoxRenumOnly = boxRenumOnly;
      RenumberType.Value = RenumberTypes.First();
      RenumberType.IsVisible = !BoxRenumOnly;
    }

    #endregion

    public override bool Renumber(List<Box> allBox = null, List<Box> boxSequence = null,
      List<Ls> samePrefixEquipLs = null, List<string> busyNames = null)
    {
      // If IsRenumBox is off, both box lists are passed as null. IsReorder carries the mode
      // choice, and BoxRenumOnly carries the constructor flag.
      return Ls.Renumber(
        IsRenumBox.Value ? allBox : null,
        IsRenumBox.Value ? boxSequence : null,
        IsReorder,
        samePrefixEquipLs, busyNames, BoxRenumOnly);
    }

    #region Pareseters

    /// <summary>
    /// Clears the sender's validation state, so this kind of tab never keeps a reserve error.
    /// </summary>
    public override void Validate(object sender, System.EventArgs e)
    {
      ((Parameter) sender).ResetValidation();
    }

    #endregion
  }
}
