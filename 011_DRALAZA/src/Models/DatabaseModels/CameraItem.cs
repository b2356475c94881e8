/*
 * Represents a camera from the equipment database and drives the camera part of the insert form.
 * The constructor reads resolutions, matrix size and focal-length range from the XML element.
 * SetCondition turns them into form fields and labels, then calls SetCameraParameters to show the
 * computed distance and angles. Validate checks tilt and focus against their ranges.
 * GetPropertiesFromCondition and GetSerializableItem carry the entered values back into the item
 * and its saved form, and GetPropertiesFromSerializableItem restores them. WriteInsertFile writes
 * the item and its camera settings as a line-based temporary file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using ModulesLibrary.Utils;
using DRALAZA.Misc;
using DRALAZA.Models.ProjectModels;
using DRALAZA.ViewModels;
using DRALAZA.Views;
using System.Xml.Linq;
using System.Xml.Schema;
using Common.WPF;
using Utils = ModulesLibrary.utils.Utils;

namespace DRALAZA.Models.DatabaseModels {
  public class CameraItem : EquipmentItem {
    public CameraItem(XElement element) : base(element) {
      XAttribute focusLengthRange = element.Attribute("focusLengthRange");
      XAttribute matrixSize = element.Attribute("matrixSize");
      XAttribute resolutions = element.Attribute("resolutions");


      // The default recognition coefficient is the value stored under key 250 in
      // GlobalData.RecognitionCoeffiDict; the indexer throws if that key is absent.
      Recognition = GlobalData.RecognitionCoeffiDict[250];

      Resolutions = new List<string>();
      if (resolutions != null) {
        // Resolutions are separated by "##", so "A##B" gives two entries, and the first becomes
        // the current resolution.
        Resolutions.AddRange(resolutions.Value.Split(new[] {"##"}, StringSplitOptions.None));
        Resolution = Resolutions[0];
      }

      if (matrixSize != null) {
        MatrixSize = matrixSize.Value;
      }

      // An empty Tilt, not null, makes SetCondition enable the tilt field with a default of 0.
      // TiltTemplate matches the 0 to 90 range that Validate enforces.
      Tilt = "";
      TiltTemplate = "0-90";
      if (focusLengthRange != null) {
        FocusLength = focusLengthRange.Value;
        // A value with a dash is a range: "2.8-12" sets lower 2.8 and upper 12 and enables the
        // focus field. Parts that fail to parse become 0, and the template is rebuilt with the
        // current culture's number format.
        if (focusLengthRange.Value.Contains('-')) {
          FocusEnabled = true;
          string[] focusRange = focusLengthRange.Value.Split('-');
          double temp;
          double.TryParse(focusRange[0], NumberStyles.Any, CultureInfo.InvariantCulture, out temp);
          double temp1;
          double.TryParse(focusRange[1], NumberStyles.Any, CultureInfo.InvariantCulture, out temp1);
          FocusTemplate = $"{temp}-{temp1}";
          FocusUpperValue = temp1;
          FocusLowerValue = temp;
        } else {
          // A single value leaves FocusEnabled false and both bounds at 0.
          FocusTemplate = focusLengthRange.Value;
        }
      }
    }

    public override void GetPropertiesFromSerializableItem(SerializableItem item) {
      base.GetPropertiesFromSerializableItem(item);
      FocusLength = item.Focus;
      Tilt = item.Tilt;
      Heeling = item.Heeling;
      Turn = item.Turn;
      Recognition = item.Recognition;
      // Resolutions are compared with 'x' and ':' treated as equal, and the matching list entry is
      // taken in its stored form. With no match, the constructor's first entry stays.
      var resolutions = Resolutions
                       .Select(x => x.Replace("x", ":"))
                       .Select((value, index) => new {index, value});
      foreach (var resolution in resolutions) {
        if (resolution.value == item.Resolution.Replace("x", ":")) {
          Resolution = Resolutions[resolution.index];
        }
      }
    }

    public override bool Validate(ViewConditionModel condition) {
      var res = base.Validate(condition);
      if (!res) {
        return false;
      }

      // All camera markers are cleared first; heeling and turn are only cleared, because nothing
      // below checks them.
      condition.CameraHeelingErrorVisibility = Visibility.Hidden;
      condition.CameraTiltErrorVisibility = Visibility.Hidden;
      condition.CameraTurnErrorVisibility = Visibility.Hidden;
      condition.CameraFocusErrorVisibility = Visibility.Hidden;
      condition.CameraHeelingToolTip = null;
      condition.CameraTiltToolTip = null;
      condition.CameraTurnToolTip = null;
      condition.CameraFocusToolTip = null;

      if (condition.CameraTiltEnabled) {
        // A tilt still equal to the template text counts as not entered.
        if (condition.CameraTiltValue == condition.CameraTiltTemplate) {
          condition.CameraTiltErrorVisibility = Visibility.Visible;
          condition.CameraTiltToolTip = "Введите значение угла наклона камеры";
          res = false;
        } else {
          // A comma is read as a decimal point. The negated comparisons also reject NaN, so only 0
          // to 90 inclusive passes.
          if (!double.TryParse(
                condition.CameraTiltValue.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture,
                out double val) || !(val >= 0) || !(val <= 90)) {
            condition.CameraTiltErrorVisibility = Visibility.Visible;
            condition.CameraTiltToolTip = $"Введенное значение угла наклона камеры не попадает в границы {0} - {90}";
            res = false;
          }
        }
      }

      if (condition.CameraFocusEnabled) {
        if (condition.CameraFocus == condition.CameraFocusTemplate) {
          condition.CameraFocusErrorVisibility = Visibility.Visible;
          condition.CameraFocusToolTip = "Введите значение фокусного расстояния";
          res = false;
        } else {
          // The focus must lie within the bounds read from the focusLengthRange attribute.
          if (!double.TryParse(condition.CameraFocus.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture,
                               out double val) || !(val >= FocusLowerValue) || !(val <= FocusUpperValue)) {
            condition.CameraFocusErrorVisibility = Visibility.Visible;
            condition.CameraFocusToolTip =
              $"Введенное значение фокусного расстояния камеры не попадает в границы {FocusLowerValue} - {FocusUpperValue}";
            res = false;
          }
        }
      }

      return res;
    }

    public override void WriteInsertFile(ViewConditionModel condition) {
      string cellingHeight = "";
      // Each key is a set of UGO name prefixes. When one of them starts UgoName, the chosen
      // ceiling height's 1-based position in that key's list is written; it is 0 if the height is
      // not in the list, and empty text if no key matches. A later matching key overwrites an
      // earlier one.
      foreach (var key in GlobalData.CellingHeightDict.Keys) {
        if (key.Any(ugoPrefix => UgoName.StartsWith(ugoPrefix))) {
          cellingHeight = (GlobalData.CellingHeightDict[key].IndexOf(condition.CurrentCeilingHeightValue) + 1)
                         .ToString();
        }
      }

      string argBias = GlobalNames.EquipLibFilePath.Replace("\\", "\\\\");

      using (StreamWriter file = new StreamWriter(
        new FileStream(MainWindowViewModel.UgoTempFilePath, FileMode.CreateNew, FileAccess.Write), Encoding.Default)) {
        double cableHeight = 0;
        // An empty or "*" height is written as 0. Any other text must parse after commas are
        // replaced, or double.Parse throws.
        if (!string.IsNullOrEmpty(CableHeight) && CableHeight != "*") {
          cableHeight = double.Parse(CableHeight.Replace(",", "."),
                                     CultureInfo.InvariantCulture);
        }

        double mountingHeight = 0;
        if (!string.IsNullOrEmpty(MountingHeight) && MountingHeight != "*") {
          mountingHeight = double.Parse(MountingHeight.Replace(",", "."),
                                        CultureInfo.InvariantCulture);
        }

        // The coefficient is written as its dictionary key, found by comparing the value's text to
        // Recognition. With no match, the key type's default is used.
        var recognition = GlobalData.RecognitionCoeffiDict
                                    .FirstOrDefault(x => x.Value.ToString() == Recognition).Key;

        file.WriteLine(IdCat);
        file.WriteLine(UgoName);
        // The position name fills both the third and the fourth line.
        file.WriteLine(Methods.GetPositName(this));
        file.WriteLine(Methods.GetPositName(this));
        file.WriteLine(Type.ToLower());
        file.WriteLine(cableHeight.ToString(CultureInfo.InvariantCulture) + "###" + 
                     mountingHeight.ToString(CultureInfo.InvariantCulture) + "###" + 
                     Article + "###" + 
                     Methods.GetPrefix(this) + "###" + 
                     argBias + "###" + 
                     PositType + "###" + 
                     condition.PositionText + "###" + 
                     "False" + "###" +
                     condition.CurrentPowerValue + "###" + 
                     UgoName + "###" + 
                     cellingHeight);
        file.WriteLine("0");
        // The last line holds the camera settings, with '#' in the resolution replaced by 'x'.
        file.WriteLine(Tilt.Replace(",", ".") + "###" + Resolution.Replace("#", "x") + "###" + MatrixSize + "###" +
                       FocusLength.Replace(",", ".") + "###" + recognition);
      }
    }

    public override void SetCondition(ViewConditionModel condition) {
      base.SetCondition(condition);
      string prefix = Methods.GetPrefix(this);
      // The next free position name among all project equipment is computed with the prefix. The
      // prefix is then removed, so only the number part remains.
      condition.PositionLastNum = Methods.GetNextName(condition.ProjectEquip.Select(x => x.PositName), prefix);
      if (!string.IsNullOrEmpty(prefix)) {
        condition.PositionLastNum = condition.PositionLastNum.Replace(prefix, "");
      }

      // Every camera field is cleared first so values from a previously selected item do not carry
      // over.
      condition.CameraHeelingEnabled = false;
      condition.CameraTurnEnabled = false;
      condition.CameraTiltEnabled = false;
      condition.CameraTurnValue = "";
      condition.CameraTiltValue = "";
      condition.CameraHeelingValue = "";
      condition.CameraFocus = "";
      condition.CameraHeelingTemplate = "";
      condition.CameraTurnTemplate = "";
      condition.CameraTiltTemplate = "";
      condition.CameraFocusTemplate = "";

      if (Tilt != null) {
        condition.CameraTiltToolTip = TiltTemplate;
        // A tilt of "none" leaves the field disabled with only the tooltip set; an empty Tilt
        // defaults the field to 0.
        if (Tilt != "none") {
          condition.CameraTiltTemplate = $"Наклон ({TiltTemplate}), °:";
          condition.CameraTiltEnabled = true;
          condition.CameraTiltValue = string.IsNullOrEmpty(Tilt) ? "0" : Tilt;
        }
      }

      if (FocusLength != null) {
        condition.CameraFocusToolTip = FocusTemplate;
        // For a range, the focus field starts at the lower bound as written in the template; a
        // fixed focus is shown as is.
        if (FocusTemplate.Contains('-')) {
          condition.CameraFocusTemplate = $"Фокус. расст. ({FocusTemplate}), мм:";
          condition.CameraFocus = FocusTemplate.Split('-')[0];
        } else {
          condition.CameraFocusTemplate = "Фокус. расст., мм:";
          condition.CameraFocus = FocusLength;
        }
      }

      if (Resolutions != null) {
        condition.CameraResolutions = Resolutions.Select(x => x.Replace(":", "x")).ToList();
        // The form shows resolutions with 'x' in place of ':'.
        condition.CameraResolution = (Resolution ?? Resolutions.FirstOrDefault())?.Replace(":", "x");
      }

      // Coefficients are listed in key order.
      condition.RecognitionCoefficients = GlobalData.RecognitionCoeffiDict
                                                    .OrderBy(entry => entry.Key).Select(entry => entry.Value).ToList();
      condition.RecognitionCoefficient = Recognition;

      condition.CameraFocusEnabled = FocusEnabled;

      // This is called last because it reads the tilt and focus just placed in the form.
      SetCameraParameters(condition);
    }

    public void SetCameraParameters(ViewConditionModel condition) {
      // Matrix size, resolution and recognition come from the item, while height, tilt and focus
      // come from the form.
      var paramsCam = Utils.GetCameraParameters(
        new Utils.CameraInputParameters {
          MatrixSize = MatrixSize,
          Resolution = Resolution,
          MountingHeight = condition.MountingHeight,
          Tilt = condition.CameraTiltValue.Replace(",", "."),
          FocusLength = condition.CameraFocus.Replace(",", "."),
          Recognition = Recognition
        });
      // A null result shows dashes in place of numbers.
      if (paramsCam == null) {
        condition.CameraDistanceToFarEdge = "Расстояние, м: - ";
        condition.CameraHorizontalAngle = "Гор. угол, °: - ";
        condition.CameraVerticalAngle = "Верт. угол, °: - ";
      } else {
        // The "#.##" format keeps at most two decimals, so 12.346 shows as 12.35 (with the
        // culture's separator) and 0 shows as an empty number.
        condition.CameraDistanceToFarEdge = $"Расстояние, м: {paramsCam.DistanceToFarEdge.ToString("#.##")}";
        condition.CameraHorizontalAngle = $"Гор. угол, °: {paramsCam.HorizontalAngle.ToString("#.##")}";
        condition.CameraVerticalAngle = $"Верт. угол, °: {paramsCam.VerticalAngle.ToString("#.##")}";
      }
    }

    public override void SetVisibility(ViewConditionModel condition) {
      base.SetVisibility(condition);
      condition.CameraParamsVisibility = Visibility.Visible;
    }

    public override SerializableItem GetSerializableItem() {
      // Camera values are added onto the base's serialized item.
      SerializableItem serializableItem = base.GetSerializableItem();
      serializableItem.Tilt = Tilt;
      serializableItem.Turn = Turn;
      serializableItem.Heeling = Heeling;
      serializableItem.Focus = FocusLength;
      serializableItem.Resolution = Resolution;
      serializableItem.Recognition = Recognition;
      return serializableItem;
    }

    public override void GetPropertiesFromCondition(ViewConditionModel condition) {
      base.GetPropertiesFromCondition(condition);
      // Height takes the mounting height entered in the form.
      Height = condition.MountingHeight;
      Turn = condition.CameraTurnValue;
      Tilt = condition.CameraTiltValue;
      Heeling = condition.CameraHeelingValue;
      FocusLength = condition.CameraFocus;
      Recognition = condition.RecognitionCoefficient;
      Resolution = condition.CameraResolution;
    }

    public string Height { get; set; }

    public string Dimension { get; set; }

    public string Turn { get; set; }

    public string Tilt { get; set; }

    public string Heeling { get; set; }

    public string MatrixSize { get; set; }

    public string FocusLength { get; set; }

    public double TurnUpperValue { get; set; }

    public double TurnLowerValue { get; set; }

    public double TiltUpperValue { get; set; }

    public double TiltLowerValue { get; set; }

    public double HeelingUpperValue { get; set; }

    public double HeelingLowerValue { get; set; }

    /// <summary>
    /// These bounds are set only for a focal range; otherwise both stay 0.
    /// </summary>
    public double FocusUpperValue { get; set; }

    public double FocusLowerValue { get; set; }

    public bool FocusEnabled { get; set; }

    public string Recognition { get; set; }

    public string Resolution { get; set; }

    public string TiltTemplate { get; set; }

    public string FocusTemplate { get; set; }

    /// <summary>
    /// The list is created in the constructor, so it is empty rather than null when the element has
    /// no resolutions.
    /// </summary>
    public List<string> Resolutions { get; set; }
  }
}
