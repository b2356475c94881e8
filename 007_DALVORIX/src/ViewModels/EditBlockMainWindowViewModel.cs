/*
 * Backs a WPF dialog that edits the shared properties of selected AutoCAD items: equipment, risers
 * and breaks. The caller fills the static collections first. The constructor then creates one
 * ParameterString per editable field, hooks Validate to each, and lets InitForm turn the encoded
 * strings in ItemsEditParameters into field values and picker lists. Setting BlockType chooses
 * which fields are visible. Validate rechecks a field, refreshes the derived camera labels and
 * gates Apply/OK. OnConfirm compares the fields with the cached parsed values, builds
 * "type##prop##value" change records, writes them to the XML databases, and writes block display
 * changes to a temp file that it passes to a LISP function.
 */
namespace DALVORIX.ViewModels
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Drawing.Imaging;
  using System.Windows;
  using System.Windows.Media.Imaging;
  using Autodesk.AutoCAD.ApplicationServices.Core;
  using Autodesk.AutoCAD.DatabaseServices;
  using Autodesk.AutoCAD.Internal.Reactors;
  using Autodesk.AutoCAD.Runtime;
  using Common.Parameters;
  using Common.WPF;
  using ModulesLibrary.Items;
  using ModulesLibrary.Items.Equip;
  using ModulesLibrary.LsItems;
  using ModulesLibrary.Names;
  using ModulesLibrary.utils;
  using ModulesLibrary.Utils;
  using System.Linq;
  using System.Globalization;
  using System.Text.RegularExpressions;
  using System.IO;
  using System.Text;
  using ModulesLibrary;
  using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
  using Window = System.Windows.Window;

  /// <summary>
  /// The constructor reads the static collections below through InitForm, so they must be filled
  /// before an instance is created; their contents stay across instances.
  /// </summary>
  public class EditBlockMainWindowViewModel : BaseViewModel
  {
    /// <summary>
    /// Holds one encoded string per item type key. The Equipment value has six "||"-separated
    /// sections: heights, power, ceiling, position name, camera and MRK, each split on "##". The
    /// Riser value holds height##count##brand and the Break value holds length##count.
    /// </summary>
    public static Dictionary<string, string> ItemsEditParameters { get; set; } = new Dictionary<string, string>();
    /// <summary>
    /// Maps an item type to its handles. OnConfirm writes equipment changes only to SelectedEquips
    /// whose Handle is in the Equipment list, and writes riser and break values to every handle
    /// listed for that type.
    /// </summary>
    public static Dictionary<string, List<string>> ItemsGroupHandles { get; set; } = new Dictionary<string, List<string>>();
    /// <summary>
    /// Supplies field visibility, the initial brand text, the camera matrix size and the objects
    /// that power and position-name changes are applied to.
    /// </summary>
    public static List<BaseNamedEquipment> SelectedEquips { get; set; } = new List<BaseNamedEquipment>();
    /// <summary>
    /// Only entries with IsMaster and IsAleksa become choices in the MRK selector.
    /// </summary>
    public static List<Mrk> ProjMrk30AEquips { get; set; } = new List<Mrk>();

    /// <summary>
    /// Set by each constructor call, so it refers to the most recently created dialog model.
    /// </summary>
    public static EditBlockMainWindowViewModel Current;

    /// <summary>
    /// Filled by InitForm and rebuilt after an "id" change in OnConfirm, ordered by the trailing
    /// number of each master's first position name.
    /// </summary>
    public List<Mrk> Mrk30AList { get; set; } = new List<Mrk>();
    /// <summary>
    /// Display names for the MRK picker; InitForm may put a "не назначено" or DifferentValues entry
    /// at index 0.
    /// </summary>
    public ObservableCollectionAdv<string> Mrk30APosNames { get; set; } = new ObservableCollectionAdv<string>();
    /// <summary>
    /// Each Info list is one "##"-split section, and element 0 usually holds the current value.
    /// OnConfirm overwrites those slots after emitting a change, so a later Apply compares against
    /// the last applied value. CamInfo layout: [0] resolution, [1] "$$"-joined resolutions, [2]
    /// focus length, [3] "min-max" range, [4] tilt, [5] recognition key.
    /// </summary>
    public List<string> CamInfo { get; set; } = new List<string>();
    /// <summary>
    /// [0] is the cabling height and [1] is the mounting height; an empty [0] leaves the
    /// constructor defaults in place.
    /// </summary>
    public List<string> BaseEquipInfo { get; set; } = new List<string>();
    /// <summary>
    /// [0] is the current power, or empty when the selection differs; [1] holds the ';'-separated
    /// power choices.
    /// </summary>
    public List<string> SpeachColInfo { get; set; } = new List<string>();
    /// <summary>
    /// [0] is a 1-based index into the ';'-separated heights in [1].
    /// </summary>
    public List<string> CeilingInfo { get; set; } = new List<string>();
    public List<string> PosNameInfo { get; set; } = new List<string>();
    public List<string> RiserInfo { get; set; } = new List<string>();
    public List<string> BreakInfo { get; set; } = new List<string>();
    /// <summary>
    /// [0] is a master TelepId, Mrk.NoGroupNum, DifferentValues, or empty; empty hides the MRK
    /// selector.
    /// </summary>
    public List<string> Mrk30AInfo { get; set; } = new List<string>();
    /// <summary>
    /// Lists every editable field. SetParamsVisabitily hides all of them before revealing some, and
    /// Apply/OK are enabled only while none reports HasErrors.
    /// </summary>
    public List<Parameter> ValidationParameters { get; set; }

    /// <summary>
    /// Once OnConfirm writes resolution, focus length or tilt, the matching flag makes every later
    /// confirm write that field again even if it is unchanged. For recognition the flag only
    /// re-enters the check, and the key comparison still decides.
    /// </summary>
    public bool ResolConfirmed { get; set; }
    public bool RecognConfirmed { get; set; }
    public bool TiltConfirmed { get; set; }
    public bool FocusLengthConfirmed { get; set; }

    /// <summary>
    /// SaveCommand and ApplyCommand both run OnApply with no window, so the dialog stays open and
    /// the drawing is regenerated.
    /// </summary>
    public RelayCommand SaveCommand { get; set; }
    public RelayCommand<Window> OkCommand { get; set; }
    public RelayCommand ApplyCommand { get; set; }
    public RelayCommand<Window> CancelCommand { get; set; }
    public RelayCommand MinimizeCommand { get; set; }

    private bool _isCamParamsVisible;
    private string _cameraVerticalAngle;
    private string _cameraHorizontalAngle;
    private string _cameraDistanceToFarEdge;
    private ParameterString _tilt;
    private ParameterString _equipBrand;
    private ParameterString _focusLength;
    private string _focusLengthRange;
    private ParameterString _resolution;
    private List<string> _resolutions;
    private ParameterString _recognition;
    private WindowState _windowState;
    private string _blockType;
    private BitmapImage _riserUgoImage;
    private ParameterString _powerValue;
    private ParameterString _ceilingHeight;
    private ParameterString _curMrk30APosName;
    private ParameterString _posNamePrefix;
    private ParameterString _posNameSuffix;
    private bool _isApplyEnabled = false;
    private bool _isOkEnabled;
    /// <summary>
    /// The constructor subscribes to ApplicationMainWindowSized on this instance so the dialog
    /// minimizes together with the AutoCAD main window.
    /// </summary>
    private readonly ApplicationEventManager _appEventMgr = ApplicationEventManager.Instance();
    private string _riserType;
    private string _focusLengthRangeText;
    private ParameterString _cablingHeight;
    private ParameterString _mountingHeight;
    private ParameterString _riserHeight;
    private ParameterString _breakLength;
    private Thickness _thickness;
    private List<string> _recognitions;

    /// <summary>
    /// Order matters here. The parameters must exist before ValidationParameters lists them and
    /// before Validate is hooked. InitForm then assigns values and BlockType, which drives
    /// visibility. IsApplyEnabled is cleared last because each parameter property setter used above
    /// sets it to true.
    /// </summary>
    public EditBlockMainWindowViewModel()
    {
      _appEventMgr.ApplicationMainWindowSized += OnMainWindowSized;

      // Publishes this instance through the static Current field.
      Current = this;
      CancelCommand = new RelayCommand<Window>(OnClose);
      MinimizeCommand = new RelayCommand(OnMinimized);
      OkCommand = new RelayCommand<Window>(OnOk);
      ApplyCommand = new RelayCommand(OnApply);
      // Save reuses the Apply handler.
      SaveCommand = new RelayCommand(OnApply);

      // The height and length fields start at "0", while the fields further down start empty.
      // InitForm overwrites either kind only when its section carries data.
      Thickness = new Thickness(10, 10, 10, 10);
      MountingHeight = new ParameterString("MountingHeight", "0");
      CablingHeight = new ParameterString("CablingHeight", "0");
      RiserHeight = new ParameterString("RiserHeight", "0");
      BreakLength = new ParameterString("BreakLength", "0");

      PowerValue = new ParameterString("PowerValue", string.Empty);
      CeilingHeight = new ParameterString("CeilingHeight", string.Empty);
      CurMrk30APosName = new ParameterString("CurMrk30APosName", string.Empty);
      PosNamePrefix = new ParameterString("PosNamePrefix", string.Empty);
      PosNameSuffix = new ParameterString("PosNameSuffix", string.Empty);
      FocusLength = new ParameterString("FocusLength", string.Empty);
      Resolution = new ParameterString("Resolution", string.Empty);
      Recognition = new ParameterString("Recognition", string.Empty);
      EquipBrand = new ParameterString("EquipBrand", string.Empty);
      // Recognition choices are the dictionary values in ascending key order; InitForm may insert
      // DifferentValues at index 0 of this same list.
      Recognitions = GlobalData.RecognitionCoeffiDict.OrderBy(entry => entry.Key).Select(entry => entry.Value).ToList();
      Tilt = new ParameterString("Tilt", string.Empty);
      ValidationParameters = new List<Parameter> ()
      {
        MountingHeight,
        CablingHeight,
        RiserHeight,
        BreakLength,
        PowerValue,
        CeilingHeight,
        PosNamePrefix,
        PosNameSuffix,
        Resolution,
        Recognition,
        Tilt,
        FocusLength,
        EquipBrand,
        CurMrk30APosName
      };
      // Validate receives the changed parameter as sender and dispatches on its Name.
      foreach (Parameter p in ValidationParameters)
      {
        p.ValidateDelegate += Validate;
      }
      // Must run after the Validate hookup so the values it assigns go through the same parameter
      // objects that are validated.
      InitForm();
      // Opens the dialog with Apply disabled until something is edited.
      IsApplyEnabled = false;
    }

    /// <summary>
    /// Takes the first space-separated word of the label, so "Стояк (2)" selects the riser branch.
    /// Every field is hidden first, so only the branch that matches shows anything.
    /// </summary>
    private void SetParamsVisabitily(string blockType)
    {
      // Labels come from InitForm in the form "Name (count)".
      string itemType = blockType.Split(new[] { ' ' }).First();
      foreach (Parameter param in ValidationParameters)
      {
        param.IsVisible = false;
      }
      IsCamParamsVisible = false;

      if (itemType == "Оборудование")
      {
        // Shows the MRK selector only when the project has a master Aleksa MRK and the selection
        // contains a non-master Mrk.
        CurMrk30APosName.IsVisible = ProjMrk30AEquips.Any(x => x.IsMaster && x.IsAleksa) && SelectedEquips.OfType<Mrk>().Any(x => !x.IsMaster);
        // Heights matter only if at least one selected item is cable-connectible.
        MountingHeight.IsVisible = SelectedEquips.Any(x => !x.IsNoCabConnectible);
        CablingHeight.IsVisible = SelectedEquips.Any(x => !x.IsNoCabConnectible);
        // Splitting an empty section gives a one-element list, so Count > 1 means InitForm found
        // data for that section.
        PowerValue.IsVisible = SpeachColInfo.Count() > 1;
        CeilingHeight.IsVisible = CeilingInfo.Count() > 1;
        PosNamePrefix.IsVisible = PosNameInfo.Count() > 1;
        PosNameSuffix.IsVisible = PosNameInfo.Count() > 1;
        Tilt.IsVisible = CamInfo.Count() > 1;
        Recognition.IsVisible = CamInfo.Count() > 1;
        // Resolution is shown only when the cameras reported a value.
        Resolution.IsVisible = CamInfo.Count() > 1 && Resolution.Value != string.Empty;
        // Focus length is editable only for a "min-max" range, such as a varifocal lens range like
        // "2.8-12".
        FocusLength.IsVisible = CamInfo.Count() > 1 && FocusLengthRange != null && FocusLengthRange.Contains('-');
        // The coverage labels appear only when the resolution is known and both focus length and
        // mounting height parse as numbers.
        IsCamParamsVisible = CamInfo.Count() > 1 && Resolution.Value != string.Empty && double.TryParse(FocusLength.Value, out double parsed) && double.TryParse(MountingHeight.Value, out parsed);
        // The brand box is meaningful only for a single selected item.
        EquipBrand.IsVisible = SelectedEquips.Count() == 1;

      }
      else if (itemType == "Стояк")
      {
        RiserHeight.IsVisible = true;
      }
      else if (itemType == "Разрыв")
      {
        BreakLength.IsVisible = true;
      }
    }

    /// <summary>
    /// Runs through each parameter's ValidateDelegate. It clears the parameter's earlier errors,
    /// rechecks only that field, and recomputes the camera labels for camera inputs. Empty text and
    /// MyCommands.DifferentValues are accepted for the numeric fields. Commas become dots and are
    /// parsed with the invariant culture, so "2,5" is read as 2.5.
    /// </summary>
    public void Validate(object sender, EventArgs e)
    {

      Parameter param = (Parameter)sender;
      // Without this reset an error from an earlier value would linger after the value is
      // corrected.
      param.ResetValidation();
      double d;
      string name = param.Name;
      switch (name)
      {
        case "MountingHeight":
          // Mounting height must be a number of at least 0. It is also a camera input, so the
          // coverage labels are refreshed.
          string mountHeight = MountingHeight.Value.Trim().Replace(',', '.');
          if (mountHeight != string.Empty && mountHeight != MyCommands.DifferentValues && (!double.TryParse(mountHeight, NumberStyles.Any, CultureInfo.InvariantCulture, out d) || d < 0))
          {
            MountingHeight.SetErrInfo("Высота установки введена неверно");
          }
          CalcCameraParameters();
          break;
        case "CablingHeight":
          // Cabling height uses the same non-negative rule but does not affect the camera labels.
          string cablHeight = CablingHeight.Value.Trim().Replace(',', '.');
          if (cablHeight != string.Empty && cablHeight != MyCommands.DifferentValues && (!double.TryParse(cablHeight, NumberStyles.Any, CultureInfo.InvariantCulture, out d) || d < 0))
          {
            CablingHeight.SetErrInfo("Высота прокладки кабеля введена неверно");
          }
          break;
        case "RiserHeight":
          string riserHeight = RiserHeight.Value.Trim().Replace(',', '.');
          // Accepts -50 to 1000 inclusive, so "-60" or "1000.5" is flagged.
          if (riserHeight != string.Empty && riserHeight != MyCommands.DifferentValues && (!double.TryParse(riserHeight, NumberStyles.Any, CultureInfo.InvariantCulture, out d) || d > 1000 || d < -50))
          {
            RiserHeight.SetErrInfo("Высота стояка относительно нулевой точки может принимать значение от -50 до 1000 м");
          }
          break;
        case "BreakLength":
          string breakLength = BreakLength.Value.Trim().Replace(',', '.');
          // Accepts 0 to 250000 inclusive.
          if (breakLength != string.Empty && breakLength != MyCommands.DifferentValues && (!double.TryParse(breakLength, NumberStyles.Any, CultureInfo.InvariantCulture, out d) || d > 250000 || d < 0))
          {
            BreakLength.SetErrInfo("Длина разрыва может принимать значение от 0 до 250000 м");
          }
          break;
        case "Tilt":
          string tilt = Tilt.Value.Trim().Replace(',', '.');
          // Accepts 0 to 90 degrees inclusive, so "95" is flagged.
          if (tilt != string.Empty && tilt != MyCommands.DifferentValues && (!double.TryParse(tilt, NumberStyles.Any, CultureInfo.InvariantCulture, out d) || d > 90 || d < 0))
          {
            Tilt.SetErrInfo("Угол наклона камеры может принимать значение от 0 до 90 °");
          }
          CalcCameraParameters();
          break;
        case "FocusLength":
          string focusLength = FocusLength.Value.Trim().Replace(',', '.');
          // The bounds come from FocusLengthRange. "2.8-12" gives min 2.8 and max 12, so "13" or
          // "2" is flagged and "6" passes. A bound that fails to parse stays 0.
          if (FocusLengthRange.Contains('-'))
          {
            string[] minmax = FocusLengthRange.Split('-');
            double.TryParse(minmax[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double max);
            double.TryParse(minmax[0], NumberStyles.Any, CultureInfo.InvariantCulture, out double min);
            if (focusLength != string.Empty && (!double.TryParse(focusLength, NumberStyles.Any, CultureInfo.InvariantCulture, out d) || d > max || d < min))
            {
              FocusLength.SetErrInfo($"Фокусное расстояние может принимать значение от {min} до {max} мм");
            }
          }
          CalcCameraParameters();
          break;
        // Resolution and recognition come from pickers and have no checks of their own; they only
        // refresh the derived labels.
        case "Resolution":
          CalcCameraParameters();
          break;
        case "Recognition":
          CalcCameraParameters();
          break;
        case "PosNamePrefix":
          // For example, "1 .. 2." becomes "1.2" after spaces are removed, dots are collapsed and
          // edge dots are trimmed.
          string prefix = PosNamePrefix.Value.Replace(" ", "").ReplaceManySequenCharToOne('.').Trim('.');
          // Only digits and dots are accepted, after spaces are removed and repeated dots
          // collapsed.
          if (!new Regex(@"^[0-9\.]+$").IsMatch(prefix) && prefix != MyCommands.DifferentValues && prefix != string.Empty)
          {
            PosNamePrefix.SetErrInfo("Некорректное значение в поле с перфиксом позиционного обозначения");
          }
          break;
        case "PosNameSuffix":
          // Uses the same normalization and digits-and-dots rule as the prefix.
          string suffix = PosNameSuffix.Value.Replace(" ", "").ReplaceManySequenCharToOne('.').Trim('.');
          if (!new Regex(@"^[0-9\.]+$").IsMatch(suffix) && suffix != MyCommands.DifferentValues && suffix != string.Empty)
          {
            PosNameSuffix.SetErrInfo("Некорректное значение в поле с суффиксом позиционного обозначения");
          }
          break;
      }
      // Recomputed after every check across all parameters, which overrides the unconditional true
      // set by the parameter property setters.
      IsApplyEnabled = ValidationParameters != null && ValidationParameters.All(x => !x.HasErrors);
      IsOkEnabled = ValidationParameters != null && ValidationParameters.All(x => !x.HasErrors);
    }
    /// <summary>
    /// Passes no window, so OnConfirm regenerates the drawing and keeps the dialog open.
    /// </summary>
    private void OnApply()
    {
      OnConfirm();
    }
    /// <summary>
    /// Passes the window, so OnConfirm closes it at the end, or closes it at once when Apply is
    /// disabled.
    /// </summary>
    private void OnOk(Window window)
    {
      OnConfirm(window);
    }
    /// <summary>
    /// Parses each present type's encoded string into field values, picker lists and the Info
    /// caches that OnConfirm compares against. It adds one "Name (count)" label per type. Assigning
    /// BlockType at the end triggers SetParamsVisabitily, so all Info lists must be parsed before
    /// that assignment.
    /// </summary>
    private void InitForm()
    {
      List<string> types = new List<string>();
      if (ItemsEditParameters.ContainsKey(ItemTypes.Equipment))
      {
        // Equipment data must contain all six "||" sections because indexes 0 to 5 are read below.
        string[] equipText = ItemsEditParameters[ItemTypes.Equipment].Split(new[] { "||" }, StringSplitOptions.None);
        BaseEquipInfo = equipText[0].Split(new[] { "##" }, StringSplitOptions.None).ToList();
        if (SelectedEquips.Any())
        {
          // Falls back to the item's Name when it has no brand.
          EquipBrand.Value = SelectedEquips.First().Brand != string.Empty ? SelectedEquips.First().Brand : SelectedEquips.First().Name;
        }
        // A non-empty cabling height implies BaseEquipInfo also has a mounting height at [1].
        if (BaseEquipInfo[0] != string.Empty)
        {
          CablingHeight.Value = BaseEquipInfo[0];
          MountingHeight.Value = BaseEquipInfo[1];
        }
        SpeachColInfo = equipText[1].Split(new[] { "##" }, StringSplitOptions.None).ToList();
        // An empty current power means the selected items differ, so DifferentValues is prepended
        // to the choices and selected.
        if (SpeachColInfo.Count() > 1)
        {
          List<string> powerValues = SpeachColInfo[1].Split(';').ToList();
          string curPower = SpeachColInfo[0];
          if (curPower != string.Empty)
          {
            PowerValues = new List<string>(powerValues);
            PowerValue.Value = curPower;
          }
          else
          {
            powerValues.Insert(0, MyCommands.DifferentValues);
            PowerValues = new List<string>(powerValues);
            PowerValue.Value = MyCommands.DifferentValues;
          }
        }
        CeilingInfo = equipText[2].Split(new[] { "##" }, StringSplitOptions.None).ToList();
        if (CeilingInfo.Count() > 1)
        {
          List<string> ceilingHeights = CeilingInfo[1].Split(';').ToList();
          string curCeilInd = CeilingInfo[0];
          // The stored index is 1-based: "2" with "2.5;3;3.5" selects "3". Any value that is not
          // an integer is shown as DifferentValues.
          if (curCeilInd != string.Empty && int.TryParse(curCeilInd, out int ind))
          {
            CeilingHeights = new List<string>(ceilingHeights);
            CeilingHeight.Value = ceilingHeights[ind - 1];
          }
          else
          {
            ceilingHeights.Insert(0, MyCommands.DifferentValues);
            CeilingHeights = new List<string>(ceilingHeights);
            CeilingHeight.Value = MyCommands.DifferentValues;
          }
        }
        PosNameInfo = equipText[3].Split(new[] { "##" }, StringSplitOptions.None).ToList();
        if (PosNameInfo.Count() > 1)
        {
          // Applies the same dot normalization as Validate, so "..1..2." is shown as "1.2".
          PosNamePrefix.Value = PosNameInfo[0].ReplaceManySequenCharToOne('.').Trim('.');
          PosNameSuffix.Value = PosNameInfo[1].ReplaceManySequenCharToOne('.').Trim('.');
        }

        CamInfo = equipText[4].Split(new[] { "##" }, StringSplitOptions.None).ToList();
        if (CamInfo.Count() > 1)
        {
          // Resolution choices are loaded only when a current value exists, and DifferentValues is
          // added to them only when the cameras disagree.
          if (CamInfo[0] != string.Empty)
          {
            Resolutions = CamInfo[1].Split(new[] { "$$" }, StringSplitOptions.None).ToList();
            if (CamInfo[0] == MyCommands.DifferentValues)
            {
              Resolutions.Insert(0, MyCommands.DifferentValues);
            }
          }
          Resolution.Value = CamInfo[0];
          // Without a focus length the range stays null, which keeps the focus field hidden in
          // SetParamsVisabitily.
          if (CamInfo[2] != string.Empty)
          {
            FocusLengthRange = CamInfo[3];
            FocusLength.Value = CamInfo[2];
            FocusLengthRangeText = string.Format("Фокуc. расст. ({0}), мм:", FocusLengthRange);
          }
          Tilt.Value = CamInfo[4];
          // CamInfo[5] is either DifferentValues or an integer key of RecognitionCoeffiDict, and
          // the field shows that key's dictionary value.
          if (CamInfo[5] == MyCommands.DifferentValues)
          {
            Recognitions.Insert(0, MyCommands.DifferentValues);
            Recognition.Value = MyCommands.DifferentValues;
          }
          else
          {
            Recognition.Value = GlobalData.RecognitionCoeffiDict[int.Parse(CamInfo[5])];
          }
        }

        // An empty first field hides the MRK selector; otherwise the masters are listed in
        // ascending position-name number.
        Mrk30AInfo = equipText[5].Split(new[] { "##" }, StringSplitOptions.None).ToList();
        if (Mrk30AInfo.Any() && Mrk30AInfo[0] != string.Empty)
        {
          // AddRange appends, so the list holds only this call's masters because it starts empty
          // in a new instance.
          Mrk30AList.AddRange(ProjMrk30AEquips.Where(x => x.IsMaster && x.IsAleksa).OrderBy(x => x.FirstPositionName.LastNum()).ToList());
          Mrk30APosNames.InsertRange(0, Mrk30AList.Select(x => x.ModelPositName()).OrderBy(x => x.LastNum()).ToList());
          // Mrk.NoGroupNum means no master is assigned, which is shown with a "не назначено"
          // entry.
          if (Mrk30AInfo[0] == Mrk.NoGroupNum)
          {
            Mrk30APosNames.Insert(0, "не назначено");
            CurMrk30APosName.Value = "не назначено";
          }
          else if (Mrk30AInfo[0] == MyCommands.DifferentValues)
          {
            Mrk30APosNames.Insert(0, MyCommands.DifferentValues);
            CurMrk30APosName.Value = MyCommands.DifferentValues;
          }
          else
          {
            // First requires a master whose TelepId equals the stored id to be present in
            // Mrk30AList.
            CurMrk30APosName.Value = Mrk30AList.First(x => x.TelepId == Mrk30AInfo[0]).ModelPositName();
          }
        }
        else
        {
          CurMrk30APosName.IsVisible = false;
        }
        types.Add("Оборудование (" + SelectedEquips.Count() + ")");
      }

      if (ItemsEditParameters.ContainsKey(ItemTypes.Riser))
      {
        // Riser data is height##count##brand; an empty brand means the risers differ.
        RiserInfo = ItemsEditParameters[ItemTypes.Riser].Split(new[] { "##" }, StringSplitOptions.None).ToList();
        RiserHeight.Value = RiserInfo[0];
        types.Add("Стояк (" + RiserInfo[1] + ")");
        // Reads the brand attribute of every Equipment element of riser type in the fittings
        // library to fill the riser type picker.
        List<string> brands = GenXmlHelper.GetAttrListTagByKey(
        GlobalNames.FittingsLibFilePath,
        "EquipmentList",
        "Equipment",
        new KeyValuePair<string, string>("type", ItemTypes.Riser),
        "brand",
        false);
        if (RiserInfo[2] != string.Empty)
        {
          // Setting RiserType also loads the matching symbol image through SetRiserUgo.
          RiserTypes = new List<string>(brands);
          RiserType = RiserInfo[2];
        }
        else
        {
          brands.Insert(0, MyCommands.DifferentValues);
          RiserTypes = new List<string>(brands);
          RiserType = MyCommands.DifferentValues;
        }
      }
      if (ItemsEditParameters.ContainsKey(ItemTypes.Break))
      {
        BreakInfo = ItemsEditParameters[ItemTypes.Break].Split(new[] { "##" }, StringSplitOptions.None).ToList();
        BreakLength.Value = BreakInfo[0];
        types.Add("Разрыв (" + BreakInfo[1] + ")");
      }
      // With no known type BlockTypes stays null and only a warning is shown.
      if (types.Any())
      {
        BlockTypes = types;
        BlockType = BlockTypes.First();
      }
      else
      {
        MessageBox.Show("У выбранных блоков нет общих свойств", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
      }
    }

    /// <summary>
    /// Looks up the ugoName attribute for the brand in the fittings library and loads the matching
    /// PNG from the images folder, with "-" changed to "_", so "A-1" loads "A_1.png". An empty
    /// lookup result leaves the current image unchanged.
    /// </summary>
    private void SetRiserUgo(string riserBrand)
    {
      string curRiserUgoName = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.FittingsLibFilePath, new KeyValuePair<string, string>("brand", riserBrand), "ugoName", "EquipmentList", "Equipment");
      if (curRiserUgoName != string.Empty)
      {
        string ugoFileName = curRiserUgoName.Replace("-", "_") + ".png";
        RiserUgoImage = BitmapToImageSource(new Bitmap(Path.Combine(GlobalNames.ImagesDirectoryPath, ugoFileName)));
      }
    }

    /// <summary>
    /// Converts a GDI bitmap to a WPF image through an in-memory BMP. Position is reset so the
    /// decoder reads from the start, and OnLoad makes EndInit read every pixel, so the stream can
    /// be disposed when the using block ends.
    /// </summary>
    private BitmapImage BitmapToImageSource(Bitmap bitmap)
    {
      using (MemoryStream memory = new MemoryStream())
      {
        bitmap.Save(memory, ImageFormat.Bmp);
        memory.Position = 0;
        BitmapImage bitmapimage = new BitmapImage();
        bitmapimage.BeginInit();
        bitmapimage.StreamSource = memory;
        bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
        bitmapimage.EndInit();
        return bitmapimage;
      }
    }

    /// <summary>
    /// Fills the three coverage labels from Utils.GetCameraParameters. Each input must parse with
    /// the invariant culture, and neither resolution nor recognition may be DifferentValues or
    /// empty. In any other case, or when the result is null, each label ends in "-".
    /// </summary>
    public void CalcCameraParameters()
    {
      Utils.CameraOutputParameters result = null;
      if (FocusLength != null && Resolution != null && Tilt != null && MountingHeight != null && Recognition != null)
      {
        string focusLengthText = FocusLength.Value.Trim().Replace(',', '.');
        string tiltText = Tilt.Value.Trim().Replace(',', '.');
        string mountingHeightText = MountingHeight.Value.Trim().Replace(',', '.');
        // Commas are turned into dots above, so these parse with the invariant culture, as Validate does.
        if (double.TryParse(focusLengthText, NumberStyles.Any, CultureInfo.InvariantCulture, out double _) && Resolution.Value != MyCommands.DifferentValues && Resolution.Value != string.Empty && double.TryParse(tiltText, NumberStyles.Any, CultureInfo.InvariantCulture, out double _) && double.TryParse(mountingHeightText, NumberStyles.Any, CultureInfo.InvariantCulture, out double _) && Recognition.Value != MyCommands.DifferentValues)
        {
          // The matrix size comes from the first selected Camera, so one Camera must be among
          // SelectedEquips when these inputs are valid.
          result = Utils.GetCameraParameters(new Utils.CameraInputParameters()
          {
            MatrixSize = SelectedEquips.OfType<Camera>().ToList().First().MatrixSize.ToString(CultureInfo.InvariantCulture),
            Resolution = Resolution.Value,
            MountingHeight = mountingHeightText,
            Tilt = tiltText,
            FocusLength = focusLengthText,
            Recognition = Recognition.Value
          });
        }
      }

      if (result == null)
      {
        CameraDistanceToFarEdge = "Расст., м: - ";
        CameraHorizontalAngle = "Гор. угол, °: - ";
        CameraVerticalAngle = "Верт. угол, °: - ";
        return;
      }
      // The "#.##" format drops trailing zeros and a leading zero: 12.345 shows "12.35", 0.5 shows
      // ".5", and 0 shows an empty number.
      CameraDistanceToFarEdge = string.Format("Расст., м: {0} ", result.DistanceToFarEdge.ToString("#.##"));
      CameraHorizontalAngle = string.Format("Гор. угол, °: {0} ", result.HorizontalAngle.ToString("#.##"));
      CameraVerticalAngle = string.Format("Верт. угол, °: {0} ", result.VerticalAngle.ToString("#.##"));
    }

    /// <summary>
    /// Works in three phases. First it compares each field with the cached Info values and emits
    /// "type##prop##value" records, updating the cache. Then it applies each record to the XML
    /// databases, position names and MRK groups, collecting block display changes as text. Finally
    /// it writes those changes to a temp file, passes the file to LISP, and reports renames that
    /// could not be applied.
    /// </summary>
    private void OnConfirm(Window window = null)
    {
      // OK with nothing to apply just closes. Apply and Save always run the full process.
      if (!IsApplyEnabled && window != null)
      {
        window.Close();
        return;
      }
      // Only changed values are emitted, except the position-name record and the camera fields
      // whose Confirmed flag is set.
      List<string> valuesToChange = new List<string>();
      foreach (string type in ItemsEditParameters.Keys)
      {
        if (type == ItemTypes.Equipment)
        {
          string cablingHeightText = CablingHeight.Value.Trim().Replace(',', '.');
          string mountingHeightText = MountingHeight.Value.Trim().Replace(',', '.');
          // Updating BaseEquipInfo after emitting means a second Apply with the same text emits
          // nothing.
          if (cablingHeightText != string.Empty && cablingHeightText != BaseEquipInfo[0] && cablingHeightText != MyCommands.DifferentValues)
          {
            valuesToChange.Add(type + "##cablingHeight##" + cablingHeightText);
            BaseEquipInfo[0] = cablingHeightText;
          }
          if (mountingHeightText != string.Empty && mountingHeightText != BaseEquipInfo[1] && mountingHeightText != MyCommands.DifferentValues)
          {
            valuesToChange.Add(type + "##mountingHeight##" + mountingHeightText);
            BaseEquipInfo[1] = mountingHeightText;
          }
          if (SpeachColInfo.Count() > 1 && PowerValue.Value != string.Empty && PowerValue.Value != SpeachColInfo[0] && PowerValue.Value != MyCommands.DifferentValues)
          {
            valuesToChange.Add(type + "##power##" + PowerValue.Value);
            SpeachColInfo[0] = PowerValue.Value;
          }
          // Emits the TelepId of the master whose display name matches the selection and stores it
          // in Mrk30AInfo[0]. The later "id" handling reads the group back from that slot.
          if (Mrk30AInfo.Any() && Mrk30AInfo[0] != string.Empty && CurMrk30APosName.Value != Mrk30AInfo[0] && CurMrk30APosName.Value != MyCommands.DifferentValues && CurMrk30APosName.Value != "не назначено")
          {
            string newTeleptId = ProjMrk30AEquips.FirstOrDefault(x => x.IsMaster && x.IsAleksa && x.ModelPositName() == CurMrk30APosName.Value).TelepId;
            valuesToChange.Add(type + "##id##" + newTeleptId);
            Mrk30AInfo[0] = newTeleptId;
          }
          // Converts the chosen height back to a 1-based index. Choosing "3" from "2.5;3;3.5"
          // gives 2, which is emitted only if it differs from the stored index.
          if (CeilingInfo.Count > 1)
          {
            List<string> ceilingHeights = CeilingInfo[1].Split(';').ToList();
            string curCeilInd = CeilingInfo[0];
            if (CeilingInfo.Count() > 1 && CeilingHeight.Value != string.Empty && CeilingHeight.Value != MyCommands.DifferentValues)
            {
              int index = ceilingHeights.IndexOf(CeilingHeight.Value) + 1;
              if (index.ToString() != curCeilInd)
              {
                valuesToChange.Add(type + "##ceilingHeight##" + index);
                CeilingInfo[0] = index.ToString();
              }
            }
          }
          // Emitted on every confirm while the section has data, as "prefix|suffix" with
          // DifferentValues replaced by "notChange", for example "1.2|notChange".
          if (PosNameInfo.Count() > 1)
          {
            string prefix = PosNamePrefix.Value.Replace(" ", "").ReplaceManySequenCharToOne('.').Trim('.');
            string suffix = PosNameSuffix.Value.Replace(" ", "").ReplaceManySequenCharToOne('.').Trim('.');
            if (prefix == MyCommands.DifferentValues)
            {
              prefix = "notChange";
            }
            if (suffix == MyCommands.DifferentValues)
            {
              suffix = "notChange";
            }
            valuesToChange.Add(type + "##positName##" + prefix + "|" + suffix);
          }
          if (CamInfo.Count > 1)
          {
            // A resolution chosen once keeps being re-emitted through ResolConfirmed.
            if ((Resolution.Value != string.Empty && Resolution.Value != CamInfo[0] && Resolution.Value != MyCommands.DifferentValues) || ResolConfirmed)
            {
              valuesToChange.Add(type + "##resolution##" + Resolution.Value);
              CamInfo[0] = Resolution.Value;
              ResolConfirmed = true;
            }
            string focusLengthText = FocusLength.Value.Trim().Replace(',', '.');
            // && binds tighter than ||, so this reads as (non-empty and changed) or already
            // confirmed.
            if (focusLengthText != string.Empty && focusLengthText != CamInfo[2] || FocusLengthConfirmed)
            {
              valuesToChange.Add(type + "##focusLength##" + focusLengthText);
              CamInfo[2] = focusLengthText;
              FocusLengthConfirmed = true;
            }
            string tiltText = Tilt.Value.Trim().Replace(',', '.');
            if (tiltText != string.Empty && tiltText != CamInfo[4] && tiltText != MyCommands.DifferentValues || TiltConfirmed)
            {
              valuesToChange.Add(type + "##tilt##" + tiltText);
              CamInfo[4] = tiltText;
              TiltConfirmed = true;
            }
            // The text is mapped back to its dictionary key with FirstOrDefault, which gives 0
            // when no value matches. Only a key that differs from CamInfo[5] is emitted.
            if ((Recognition.Value != MyCommands.DifferentValues && Recognition.Value != string.Empty && (CamInfo[5] == MyCommands.DifferentValues || Recognition.Value != GlobalData.RecognitionCoeffiDict[int.Parse(CamInfo[5])])) || RecognConfirmed)
            {
              int newReconition = GlobalData.RecognitionCoeffiDict.FirstOrDefault(x => x.Value == Recognition.Value).Key;
              if (newReconition.ToString() != CamInfo[5])
              {
                valuesToChange.Add(type + "##recognition##" + newReconition);
                CamInfo[5] = newReconition.ToString();
                RecognConfirmed = true;
              }
            }
          }
        }
        else if (type == ItemTypes.Riser)
        {
          // Riser height and brand each emit only when changed and not DifferentValues.
          string riserDistanceText = RiserHeight.Value.Trim().Replace(',', '.');
          if (riserDistanceText != string.Empty && riserDistanceText != RiserInfo[0] && riserDistanceText != MyCommands.DifferentValues)
          {
            valuesToChange.Add(type + "##distance##" + riserDistanceText);
            RiserInfo[0] = riserDistanceText;
          }
          string riserType = RiserType.Trim().Replace(',', '.');
          if (riserType != string.Empty && riserType != RiserInfo[2] && riserType != MyCommands.DifferentValues)
          {
            valuesToChange.Add(type + "##brand##" + riserType);
            RiserInfo[2] = riserType;
          }
        }
        else if (type == ItemTypes.Break)
        {
          // Break length follows the same changed-only rule.
          string breakLength = BreakLength.Value.Trim().Replace(',', '.');
          if (breakLength != string.Empty && breakLength != BreakInfo[0] && breakLength != MyCommands.DifferentValues)
          {
            valuesToChange.Add(type + "##distance##" + breakLength);
            BreakInfo[0] = breakLength;
          }
        }
      }

      // Each accumulator collects "||"-joined records keyed by the part of a handle before its
      // first '#'. The three strings become the three lines of the temp file.
      string dynPropsFilePath = GlobalNames.DocTempFilePath;
      Dictionary<string, string> posNamesToChange = new Dictionary<string, string>();
      List<string> dynPropsChangeInfo = new List<string>();
      string equipHeightValues = string.Empty;
      string riserUgoValues = string.Empty;
      string cameraParamsValues = string.Empty;
      string cameraTilt = string.Empty;
      string cameraResolution = string.Empty;
      string cameraRecognition = string.Empty;
      string cameraMountingHeight = string.Empty;
      string cameraFocusLength = string.Empty;
      foreach (string valuesPath in valuesToChange)
      {
        List<BaseNamedEquipment> allSelectedEquipHandles = new List<BaseNamedEquipment>();
        string[] valuesSplit = valuesPath.Split(new[] { "##" }, StringSplitOptions.None);
        string type = valuesSplit[0];
        string propName = valuesSplit[1];
        string value = valuesSplit[2];
        // Renaming needs every equipment item known to GenXmlHelper so that new names can be
        // checked against names already used.
        if (propName == "positName")
        {
          allSelectedEquipHandles = GenXmlHelper.GetEquipments(null).OfType<BaseNamedEquipment>().ToList();
        }

        if (type == ItemTypes.Equipment)
        {
          // Camera values are kept so the per-camera records below can combine the changed values
          // with each camera's current ones.
          if (propName == "resolution")
          {
            cameraResolution = value;
          }
          else if (propName == "recognition")
          {
            cameraRecognition = value;
          }
          else if (propName == "tilt")
          {
            cameraTilt = value;
          }
          else if (propName == "focusLength")
          {
            cameraFocusLength = value;
          }
          else if (propName == "mountingHeight")
          {
            cameraMountingHeight = value;
          }
          List<string> equipHandles = ItemsGroupHandles[ItemTypes.Equipment];
          Dictionary<string, string> changedBrand = new Dictionary<string, string>();
          // The handle filter limits writes to items of the Equipment group.
          foreach (BaseNamedEquipment curEquip in SelectedEquips.Where(x => equipHandles.Contains(x.Handle)))
          {
            // The item and its image mates are left out of collision checks so their own shared
            // name does not block them.
            IEnumerable<BaseNamedEquipment> imageMatesEquip = curEquip.ImageMate.OfType<BaseNamedEquipment>().Concat(new List<BaseNamedEquipment>() { curEquip });
            // Sets the power, rebuilds the position name from the model, and queues the handle for
            // the database write.
            if (propName == "power")
            {
              SpeachColumn curSpeachCol = curEquip as SpeachColumn;
              if (curSpeachCol != null)
              {
                curSpeachCol.Power = double.Parse(value, CultureInfo.InvariantCulture);
                string posModelName = curSpeachCol.ModelPositName();
                curSpeachCol.SetPositName(posModelName);
                changedBrand.Add(curEquip.Handle, value);
              }
            }
            else if (propName == "positName")
            {
              // Only non-addressed items are renumbered by prefix and suffix.
              if (curEquip.PositType == PositionTypes.NOADDRESS)
              {
                string[] prefAndSuffix = value.Split(new[] { "|" }, StringSplitOptions.None);
                string posNAmePrefix = prefAndSuffix[0];
                string posNAmeSuffix = prefAndSuffix[1];
                var curPosNameInd = curEquip.FirstPositionName.LastNum();
                // "notChange" keeps the text before PositionText in the current name.
                if (posNAmePrefix == "notChange")
                {
                  posNAmePrefix = curEquip.FirstPositionName.Split(new[] { curEquip.PositionText }, StringSplitOptions.None)[0];
                }
                if (posNAmeSuffix == "notChange")
                {
                  // "notChange" for the suffix keeps the text after PositionText, with the current
                  // trailing number removed and dots trimmed.
                  posNAmeSuffix = curEquip.FirstPositionName.Split(new[] { curEquip.PositionText }, StringSplitOptions.None)[1].RemoveFromEnd(curPosNameInd.ToString()).Trim('.');
                }
                List<string> allUsingPosNames = allSelectedEquipHandles.Where(x => !imageMatesEquip.Contains(x)).Select(x => x.FirstPositionName).ToList();
                // The new base is prefix + PositionText + suffix, plus a trailing dot only when
                // the suffix is non-empty.
                string posNamePrefix = posNAmePrefix + curEquip.PositionText + posNAmeSuffix + (posNAmeSuffix != string.Empty ? "." : "");
                List<int?> usingPosNamesInds = allSelectedEquipHandles.Where(x => !imageMatesEquip.Contains(x) && x.FirstPositionName.PrefixPosName() == posNamePrefix).Select(x => x.FirstPositionName.LastNum()).ToList();
                // Picks the smallest index from 1 not used by other items with the same base. If 1
                // and 2 are taken it picks 3; if nothing up to 99999 is free, the current index
                // stays.
                for (int i = 1; i < 100000; i++)
                {
                  if (!usingPosNamesInds.Contains(i))
                  {
                    curPosNameInd = i;
                    break;
                  }
                }
                string newPosNAme = posNamePrefix + curPosNameInd;
                if (newPosNAme != curEquip.FirstPositionName)
                {
                  if (!allUsingPosNames.Contains(newPosNAme))
                  {
                    // Updating the matching entry in allSelectedEquipHandles lets later items in
                    // this loop see the new name when they choose their own free index.
                    BaseNamedEquipment equipGroupHandle = allSelectedEquipHandles.FirstOrDefault(x => x.Equals(curEquip));
                    if (equipGroupHandle != null)
                    {
                      equipGroupHandle.FirstPositionName = newPosNAme;
                    }
                    curEquip.SetPositName(newPosNAme);
                    allUsingPosNames.Add(newPosNAme);
                  }
                  else if (!posNamesToChange.ContainsKey(curEquip.FirstPositionName) && curEquip.FirstPositionName != newPosNAme)
                  {
                    posNamesToChange.Add(curEquip.FirstPositionName, newPosNAme);
                  }
                }
              }
            }
            else if (propName == "ceilingHeight")
            {
              // Ceiling height changes a block display property, so it goes to the temp file as
              // "handle##index", and only for full equipment that has a ceiling index.
              BaseFullEquipment curFullEquip = curEquip as BaseFullEquipment;
              if (curFullEquip != null && curFullEquip.CeilingHeightIndex != string.Empty)
              {
                equipHeightValues += curFullEquip.Handle.Split('#')[0] + "##" + value + "||";
                changedBrand.Add(curEquip.Handle, value);
              }
            }
            else if (propName != "id" || !curEquip.IsMrk30AMaster)
            {
              IEnumerable<BaseItemDb> imageMates = curEquip.ImageMate;
              List<BaseItemDb> equipList = new List<BaseItemDb>();
              equipList.Add(curEquip);
              foreach (BaseItemDb imageMate in imageMates.Concat(equipList))
              {
                changedBrand[imageMate.Handle] = value;
              }
            }
            // changedBrand keeps growing across this loop, so each call writes every handle
            // collected so far. "id" is written by the MRK logic below instead.
            if (propName != "id")
            {
              GenXmlHelper.SetGroupAttrByKey(
              GlobalNames.EquipDbFilePath,
              "handle",
              propName,
              changedBrand,
              "EquipmentList",
              "Equipment",
              false);
            }
          }
          // Binds the selected slave MRKs to the chosen master. It first checks the master's slave
          // limit, then the address limit of its address line, then tries to place the new slaves'
          // addresses right after the master's index. Afterwards it reloads all masters from the
          // database.
          if (propName == "id")
          {
            Mrk curMrk30A = Mrk30AList.FirstOrDefault(x => x.IsMaster && x.ModelPositName() == CurMrk30APosName.Value);
            // Counts the existing groupmates together with the selected slaves. With a limit of 32
            // and a union of 34, the warning reports 2 extra addresses and no write happens.
            int groupmateCnt = curMrk30A.Groupmate.Union(SelectedEquips.OfType<Mrk>().Where(y => y.IsAleksa && !y.IsMaster)).Count();
            bool updateMrkSumm = true;
            if (groupmateCnt > Mrk.MaxSlaveCount)
            {
              MessageBox.Show($"В результате операции привязки к МРК-30А {curMrk30A.ModelPositName()} будет привязано больше максимального количества адресов ({Mrk.MaxSlaveCount}) на {groupmateCnt - Mrk.MaxSlaveCount} адресов.");
            }
            else
            {
              // The master's first connected segment of type "address" identifies the line whose
              // address capacity is checked.
              LsSegment curALS = Mrk30AList.FirstOrDefault(x => x.IsMaster && x.ModelPositName() == CurMrk30APosName.Value).ConnectedLsSegments.FirstOrDefault(x => x.LsType == "address");
              List<Mrk> allSelectedMrk30AHandles = SelectedEquips.OfType<Mrk>().Where(x => x.IsAleksa && !x.IsMaster).ToList();
              // Only selected slaves that are not yet in the master's group need new addresses.
              List<BaseFullEquipment> selectedMrk30AMates = allSelectedMrk30AHandles.Except(curMrk30A.Groupmate).OfType<BaseFullEquipment>().ToList();

              if (curALS != null)
              {
                Ls curLs = GenXmlHelper.Read(curALS.LsName, true, true);
                if (curLs.MainHandle != string.Empty)
                {
                  // The line's capacity is the maxAddressCnt attribute of its main device's
                  // article in the equipment library.
                  string maxAdressSlaveCount = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath, new KeyValuePair<string, string>("article", curLs.MainEquip.Article), "maxAddressCnt", "EquipmentList", "Equipment");
                  List<BaseItemDb> slavesWithoutMrk30A = curLs.GetEquipments(PositionTypes.ADDRESS, false).Where(x => x.IsMrk30AMaster || !(x is Mrk)).ToList();
                  // The total counts AddressCnt over the line's non-MRK and master-MRK addresses
                  // plus the selected slaves.
                  groupmateCnt = slavesWithoutMrk30A.Union(allSelectedMrk30AHandles).OfType<BaseNamedEquipment>().Sum(x => x.AddressCnt);
                  int maxSlaveCnt = int.Parse(maxAdressSlaveCount);
                  if (maxSlaveCnt < groupmateCnt)
                  {
                    MessageBox.Show($"В результате операции на линии связи {curLs.UserName} будет привязано больше максимального количества адресов на шлейфе ППКП ({maxAdressSlaveCount}) на {groupmateCnt - maxSlaveCnt} адресов.");
                    // Going over the line capacity skips the database write through updateMrkSumm.
                    updateMrkSumm = false;
                  }
                  else
                  {
                    // Walks indices starting after the master's index. An index held by an
                    // existing groupmate widens the window by one, a free index is reserved, and
                    // an index held by another device is recorded as a conflict. With the master
                    // at 10, two new slaves and a groupmate at 11, the walk checks 11 (widening to
                    // 13), 12 and 13.
                    var allToSet = slavesWithoutMrk30A.Except(curMrk30A.Groupmate).Except(selectedMrk30AMates).OfType<BaseNamedEquipment>().ToList();
                    int? curMrk30APosNameInd = curMrk30A.FirstPositionName.LastNum();
                    List<int?> alreadyUsingPosNamesIndex = allToSet.Select(x => x.FirstPositionName.LastNum()).ToList();
                    List<int?> allUsingPosNamesIndex = curMrk30A.Groupmate.OfType<Mrk>().Select(x => x.FirstPositionName.LastNum()).ToList();
                    List<string> eqiupsPositNamesWithError = new List<string>();
                    int excessCnt = selectedMrk30AMates.Count;
                    int? quipPosNameInd = curMrk30APosNameInd + 1;
                    while (quipPosNameInd <= curMrk30APosNameInd + excessCnt)
                    {
                      if (!allUsingPosNamesIndex.Contains(quipPosNameInd))
                      {
                        if (!alreadyUsingPosNamesIndex.Contains(quipPosNameInd))
                        {
                          allUsingPosNamesIndex.Add(quipPosNameInd);
                        }
                        else
                        {
                          eqiupsPositNamesWithError.Add(allToSet.First(x => x.FirstPositionName.LastNum() == quipPosNameInd).ModelPositName());
                        }
                      }
                      else
                      {
                        excessCnt++;
                      }
                      quipPosNameInd++;
                    }
                    // Written here, so updateMrkSumm is cleared to prevent a second write below.
                    GenXmlHelper.SetGroupAttrByKey(
                      GlobalNames.EquipDbFilePath,
                      "handle",
                      propName,
                      changedBrand,
                      "EquipmentList",
                      "Equipment",
                      false);
                    updateMrkSumm = false;
                    if (eqiupsPositNamesWithError.Any())
                    {
                      // On OK the whole line gets default names and is renumbered. Cancel leaves
                      // the already written id without renumbering.
                      if (MessageBox.Show("Адреса для радио извещателей АЛЕКСа заняты другими адресными устройствам на линии связи: " + string.Join(", ", eqiupsPositNamesWithError) + ". \n Адреса извещателей АЛЕКСа должны идти после адреса МРК-30А без пропусков. \n\n  Перенумеровать линию связи? " + curLs.UserName + "?", "Внимание", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                      {
                        curLs.GetEquipments("", false).OfType<BaseFullEquipment>().SetDefaultPositNames(false);
                        curLs.InitEquipInfo();
                        curLs.Renumber(null, null, false);
                      }
                    }
                    else
                    {
                      // Without conflicts the new slaves get default names and the master's
                      // TelepId. They then take free addresses starting at the master's index + 1.
                      selectedMrk30AMates.SetDefaultPositNames(false);
                      selectedMrk30AMates.ForEach(x => (x as Mrk).InitGroupmateInfo());
                      selectedMrk30AMates.ForEach(x => (x as Mrk).TelepId = curMrk30A.TelepId);
                      curLs.InitEquipInfo();
                      (curLs as Als).SetFreeAddrPosName(selectedMrk30AMates, false, curMrk30APosNameInd.Value + 1);
                    }
                  }
                }
                else
                {
                  // A line without a main handle only resets the slaves' default names.
                  selectedMrk30AMates.ForEach(x => x.SetDefaultPositName(true));
                }
              }
              else
              {
                selectedMrk30AMates.ForEach(x => x.SetDefaultPositName(true));
              }
              // Reached only when neither limit was exceeded and no write happened in the branch
              // above.
              if (updateMrkSumm)
              {
                GenXmlHelper.SetGroupAttrByKey(
                      GlobalNames.EquipDbFilePath,
                      "handle",
                      propName,
                      changedBrand,
                      "EquipmentList",
                      "Equipment",
                      false);
              }
            }
            // Reloads all MRK items so the picker and the master position names reflect the new
            // grouping. The selection is restored from the TelepId stored in Mrk30AInfo[0].
            IEnumerable<Mrk> mrk30AllEquips = GenXmlHelper.GetEquipments(new List<SearchCondit>() { new SearchCondit("type", new List<string>() { ItemTypes.Mrk }, true) }).OfType<Mrk>();
            List<Mrk> master30AInProj = mrk30AllEquips.Where(x => x.IsMaster && x.IsAleksa).ToList();
            master30AInProj.ForEach(x => x.InitGroupmateInfo());
            Mrk30AList = master30AInProj.OrderBy(x => x.FirstPositionName.LastNum()).ToList();
            Mrk30APosNames.Clear();
            Mrk30APosNames.InsertRange(0, Mrk30AList.Select(x => x.ModelPositName()).OrderBy(x => x.LastNum()).ToList());
            CurMrk30APosName.Value = Mrk30AList.First(x => x.TelepId == Mrk30AInfo[0]).ModelPositName();
            foreach (Mrk Mrk30A in master30AInProj)
            {
              Mrk30A.UpdatePosName();
            }
          }
        }
        else
        {
          // A riser brand changes the block symbol, so it goes to the temp file as
          // "handle##ugoName##brand" for every riser and is not written to the database here.
          if (type == ItemTypes.Riser && propName == "brand")
          {
            string riserUgoName = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.FittingsLibFilePath, new KeyValuePair<string, string>("brand", value), "ugoName", "EquipmentList", "Equipment");
            foreach (string curRiser in ItemsGroupHandles[type])
            {
              riserUgoValues += curRiser.Split('#')[0] + "##" + riserUgoName + "##" + value + "||";
            }
            continue;
          }
          // Riser height and break length are written to every handle of the type in the fittings
          // database.
          Dictionary<string, string> changedBrand = ItemsGroupHandles[type].ToDictionary(handle => handle, handle => value);
          GenXmlHelper.SetGroupAttrByKey(
                  GlobalNames.FittingsDbFilePath,
                  "handle",
                  propName,
                  changedBrand,
                  "EquipmentList",
                  "Equipment",
                  false);
        }
      }
      // Builds one record per selected camera when focus length, tilt, recognition or resolution
      // changed; a mounting height change alone does not add one. Fields the user did not change
      // are taken from the camera object.
      if (cameraFocusLength != string.Empty || cameraTilt != string.Empty || cameraRecognition != string.Empty || cameraResolution != string.Empty)
      {
        List<Camera> changeCams = SelectedEquips.OfType<Camera>().ToList();
        foreach (Camera curCam in changeCams)
        {
          cameraParamsValues += curCam.Handle.Split('#')[0] +
            "##" + (cameraMountingHeight != string.Empty ? cameraMountingHeight : curCam.MountingHeight.ToString(CultureInfo.InvariantCulture)) +
            "##" + (cameraTilt != string.Empty ? cameraTilt : curCam.Tilt.ToString(CultureInfo.InvariantCulture)) +
            "##" + (cameraResolution != string.Empty ? cameraResolution : curCam.Resolution) +
            "##" + curCam.MatrixSize + "##" +
            (cameraFocusLength != string.Empty ? cameraFocusLength : curCam.FocusLength.ToString(CultureInfo.InvariantCulture)) +
            "##" + (cameraRecognition != string.Empty ? cameraRecognition : curCam.Recognition) +
            "||";
        }
      }

      // The file always has three lines in the order heights, riser symbols, cameras, and a line
      // may be empty. It is written in the Windows-1251 code page.
      if (equipHeightValues != string.Empty || riserUgoValues != string.Empty || cameraParamsValues != string.Empty)
      {
        dynPropsChangeInfo.Add(equipHeightValues.TrimEnd('|'));
        dynPropsChangeInfo.Add(riserUgoValues.TrimEnd('|'));
        dynPropsChangeInfo.Add(cameraParamsValues.TrimEnd('|'));
        if (File.Exists(dynPropsFilePath))
        {
          File.Delete(dynPropsFilePath);
        }
        File.WriteAllLines(dynPropsFilePath, dynPropsChangeInfo, Encoding.GetEncoding(1251));
      }
      else
      {
        // An empty path tells the code below that there is nothing to send to LISP.
        dynPropsFilePath = string.Empty;
      }
      if (posNamesToChange.Any())
      {
        string messageText = "Позиционные обозначения " + string.Join(", ", posNamesToChange.Keys.ToArray()) + " не удалось перенумеровать в " + string.Join(", ", posNamesToChange.Values.ToArray()) + " соответственно, т.к. они уже заняты на чертеже.";
        // With OK the dialog closes, so the message is also written to the command line.
        if (window != null)
        {
          AcAp.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + messageText + "\n");
          messageText += "\n\n Сообщение скопировано в командную строку.";
        }
        MessageBox.Show
              (
              messageText,
              "Внимание", MessageBoxButton.OK, MessageBoxImage.Information
              );
      }
      if (dynPropsFilePath != string.Empty)
      {
        // Invokes the LISP function named in the first value, passing the temp file path.
        ResultBuffer acargs = new ResultBuffer(new TypedValue((int)LispDataType.Text, "c:rc-ops-edit-apply-changes"), new TypedValue((int)LispDataType.Text, dynPropsFilePath));
        AcAp.Invoke(acargs);
        acargs.Dispose();
      }
      // Apply and Save regenerate the drawing to show the changes; OK closes the dialog instead.
      if (window == null)
      {
        AcAp.DocumentManager.MdiActiveDocument.Editor.Regen();
      }
      else
      {
        window.Close();
      }
      // Apply stays enabled when some renames could not be applied.
      if (posNamesToChange.Count == 0)
      {
        IsApplyEnabled = false;
      }
    }

    private void OnMinimized()
    {
      WindowState = WindowState.Minimized;
    }

    /// <summary>
    /// The null-conditional makes a missing window a no-op.
    /// </summary>
    private void OnClose(Window window)
    {
      window?.Close();
    }

    /// <summary>
    /// Minimizes the dialog when AutoCAD's main window is minimized. Restoring is not mirrored
    /// here.
    /// </summary>
    private void OnMainWindowSized(object sender, EventArgs e)
    {
      if (AcAp.MainWindow.WindowState == Autodesk.AutoCAD.Windows.Window.State.Minimized)
      {
        WindowState = WindowState.Minimized;
      }
    }

    public bool IsCamParamsVisible
    {
      get { return _isCamParamsVisible; }
      set
      {
        _isCamParamsVisible = value;
        OnPropertyChanged("IsCamParamsVisible");
      }
    }

    public string CameraVerticalAngle
    {
      get { return _cameraVerticalAngle; }
      set
      {
        _cameraVerticalAngle = value;
        OnPropertyChanged("CameraVerticalAngle");
      }
    }
    public string CameraHorizontalAngle
    {
      get { return _cameraHorizontalAngle; }
      set
      {
        _cameraHorizontalAngle = value;
        OnPropertyChanged("CameraHorizontalAngle");
      }
    }
    public string CameraDistanceToFarEdge
    {
      get { return _cameraDistanceToFarEdge; }
      set
      {
        _cameraDistanceToFarEdge = value;
        OnPropertyChanged("CameraDistanceToFarEdge");
      }
    }
    /// <summary>
    /// These parameter setters run only when the whole ParameterString is replaced, as in the
    /// constructor. Edits to its Value do not pass through them.
    /// </summary>
    public ParameterString Tilt
    {
      get { return _tilt; }
      set
      {
        _tilt = value;
        OnPropertyChanged("Tilt");
        IsApplyEnabled = true;
      }
    }
    public ParameterString EquipBrand
    {
      get { return _equipBrand; }
      set
      {
        _equipBrand = value;
        OnPropertyChanged("EquipBrand");
      }
    }
    public ParameterString FocusLength
    {
      get { return _focusLength; }
      set
      {
        _focusLength = value;
        OnPropertyChanged("FocusLength");
        IsApplyEnabled = true;
      }
    }
    /// <summary>
    /// Holds a "min-max" string; Validate reads the bounds from it, and SetParamsVisabitily shows
    /// the focus field only when it contains '-'.
    /// </summary>
    public string FocusLengthRange
    {
      get { return _focusLengthRange; }
      set
      {
        _focusLengthRange = value;
        OnPropertyChanged("FocusLengthRange");
        IsApplyEnabled = true;
      }
    }
    public ParameterString Resolution
    {
      get { return _resolution; }
      set
      {
        _resolution = value;
        OnPropertyChanged("Resolution");
        IsApplyEnabled = true;
      }
    }
    public List<string> Resolutions
    {
      get { return _resolutions; }
      set
      {
        _resolutions = value;
        OnPropertyChanged("Resolutions");
      }
    }
    public ParameterString Recognition
    {
      get { return _recognition; }
      set
      {
        _recognition = value;
        OnPropertyChanged("Recognition");
        IsApplyEnabled = true;
      }
    }
    public WindowState WindowState
    {
      get { return _windowState; }
      set
      {
        _windowState = value;
        OnPropertyChanged("WindowState");
      }
    }
    public List<string> BlockTypes { get; set; }
    /// <summary>
    /// Recomputes field visibility before notifying, so the view sees the updated IsVisible flags
    /// along with the new type.
    /// </summary>
    public string BlockType
    {
      get { return _blockType; }
      set
      {
        _blockType = value;
        SetParamsVisabitily(_blockType);
        OnPropertyChanged("BlockType");
      }
    }
    public BitmapImage RiserUgoImage
    {
      get { return _riserUgoImage; }
      set
      {
        _riserUgoImage = value;
        OnPropertyChanged("RiserUgoImage");
        IsApplyEnabled = true;
      }
    }
    public List<string> PowerValues { get; set; }
    public ParameterString PowerValue
    {
      get { return _powerValue; }
      set
      {
        _powerValue = value;
        OnPropertyChanged("PowerValue");
        IsApplyEnabled = true;
      }
    }
    public List<string> CeilingHeights { get; set; }
    public ParameterString CeilingHeight
    {
      get { return _ceilingHeight; }
      set
      {
        _ceilingHeight = value;
        OnPropertyChanged("CeilingHeight");
        IsApplyEnabled = true;
      }
    }

    public ParameterString CurMrk30APosName
    {
      get { return _curMrk30APosName; }
      set
      {
        _curMrk30APosName = value;
        OnPropertyChanged("CurMrk30APosName");
        IsApplyEnabled = true;
      }
    }
    public ParameterString PosNamePrefix
    {
      get { return _posNamePrefix; }
      set
      {
        _posNamePrefix = value;
        OnPropertyChanged("PosNamePrefix");
        IsApplyEnabled = true;
      }
    }
    public ParameterString PosNameSuffix
    {
      get { return _posNameSuffix; }
      set
      {
        _posNameSuffix = value;
        OnPropertyChanged("PosNameSuffix");
        IsApplyEnabled = true;
      }
    }
    /// <summary>
    /// Written by Validate, by the parameter property setters and by OnConfirm.
    /// </summary>
    public bool IsApplyEnabled
    {
      get { return _isApplyEnabled; }
      set
      {
        _isApplyEnabled = value;
        OnPropertyChanged(() => IsApplyEnabled);
      }
    }
    public bool IsOkEnabled
    {
      get { return _isOkEnabled; }
      set
      {
        _isOkEnabled = value;
        OnPropertyChanged(() => IsOkEnabled);
      }
    }
    public List<string> RiserTypes { get; set; }
    /// <summary>
    /// Loading the symbol image happens on every assignment, including the DifferentValues entry.
    /// </summary>
    public string RiserType
    {
      get { return _riserType; }
      set
      {
        _riserType = value;
        SetRiserUgo(_riserType);
        OnPropertyChanged("RiserType");
        IsApplyEnabled = true;
      }
    }
    public string FocusLengthRangeText
    {
      get { return _focusLengthRangeText; }
      set
      {
        _focusLengthRangeText = value;
        OnPropertyChanged("FocusLengthRangeText");
      }
    }
    public ParameterString CablingHeight
    {
      get
      {
        return _cablingHeight;
      }
      set
      {
        _cablingHeight = value;
        OnPropertyChanged("CablingHeight");
        IsApplyEnabled = true;
      }
    }
    public ParameterString MountingHeight
    {
      get
      {
        return _mountingHeight;
      }
      set
      {
        _mountingHeight = value;
        OnPropertyChanged("MountingHeight");
        IsApplyEnabled = true;
      }
    }
    public ParameterString RiserHeight
    {
      get
      {
        return _riserHeight;
      }
      set
      {
        _riserHeight = value;
        OnPropertyChanged("RiserHeight");
        IsApplyEnabled = true;
      }
    }
    public ParameterString BreakLength
    {
      get
      {
        return _breakLength;
      }
      set
      {
        _breakLength = value;
        OnPropertyChanged("BreakLength");
        IsApplyEnabled = true;
      }
    }
    public Thickness Thickness
    {
      get
      {
        return _thickness;
      }
      set
      {
        _thickness = value;
        OnPropertyChanged("Thickness");
      }
    }
    /// <summary>
    /// Bound to the recognition picker; InitForm may insert DifferentValues into this same list.
    /// </summary>
    public List<string> Recognitions
    {
      get
      {
        return _recognitions;
      }
      set
      {
        _recognitions = value;
        OnPropertyChanged("Recognitions");
      }
    }
  }
}
