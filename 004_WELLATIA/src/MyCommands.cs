/*
 * Exposes three functions that AutoLISP can call. VoltageDropCalc builds a filtered name
 * dictionary, stores it in the static MainWindowViewModel.LsNamesDict, and then replaces any
 * tracked MainWindow with a new modeless one. ShowIveprCalcWindow creates the calculation window
 * and keeps it in _calcWindow. ExportIveprAcad reads that window's view model and returns its data
 * as a nested LISP list, so it returns an empty buffer until ShowIveprCalcWindow has stored a
 * window whose DataContext is an IveprCalcViewModel. Each function logs an exception and echoes it
 * to the active editor instead of letting it escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using WELLATIA.Helpers;
using WELLATIA.Models;
using WELLATIA.ViewModels;
using WELLATIA.Views;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using System.Windows.Forms;
using Exception = System.Exception;

namespace WELLATIA
{
    public class MyCommands
    {
        /// <summary>
        /// The last MainWindow this instance opened, kept so that a repeated call can close it
        /// before it opens a new one.
        /// </summary>
        public MainWindow Window;
        /// <summary>
        /// Set on every ShowIveprCalcWindow call, even when Initialize returns false.
        /// ExportIveprAcad reads it.
        /// </summary>
        private IveprCalcWindow _calcWindow;

        [LispFunction("VoltageDropCalc")]
        public void VoltageDropCalc(ResultBuffer args)
        {
            // Only a call with exactly one argument does anything. A nil or multi-argument call
            // returns silently without a message.
            if (args != null && args.AsArray().Count() == 1)
                try
                {
                    var arg = args.AsArray()[0];

                    // A non-text argument is ignored with no message.
                    if (arg.TypeCode != (int) LispDataType.Text)
                        return;

                    // Non-blank text is split on "||", so "A||B" gives ["A","B"]. Blank text
                    // instead takes the lsName attributes of CommunicLine elements of type
                    // notif_voice from the DB file. Only notif_voice entries with at least one
                    // equipment flagged IsSonarMainEquip are kept, then sorted and keyed
                    // Name→UserName. A duplicate Name makes ToDictionary throw, which the catch
                    // below handles.
                    MainWindowViewModel.LsNamesDict = GenXmlHelper.GetLsList(arg.Value.ToString().Trim() != string.Empty
                            ? arg.Value.ToString().Split(new[] { "||" }, StringSplitOptions.None).ToList()
                            : GenXmlHelper.GetAttrListTagByKey(GlobalNames.LsDbFilePath, "CommunicLines", "CommunicLine", new KeyValuePair<string, string>("type", "notif_voice"), "lsName", false),
                            true, true, null, null)
                        .Where(x => x.Type == "notif_voice")
                        .Where(x => x.GetEquipments("", false).Any(y => y.IsSonarMainEquip))
                        .SortByTypeAndSystemLsNum()
                        .ToDictionary(k => k.Name, y => y.UserName);

                    // An empty result shows an error dialog and returns, leaving any previously
                    // opened window untouched.
                    if (!MainWindowViewModel.LsNamesDict.Any())
                    {
                        MessageBox.Show(@"Не выбрано подходящих речевых линий связи, подключенных к стойке/моноблоку Sonar. " +
                        @"Расчет уровня звукового давления на текущий момент производится только для речевого высокоомного оборудования тм Sonar.",
                        @"Внимание", MessageBoxButtons.OK, MessageBoxIcon.Error);

                        return;
                    }

                    // The dictionary is already assigned before the new window is constructed. The
                    // old window is closed only if it is still open.
                    if (Window != null) if (!Window.IsClosed) Window.Close();
                    Window = new MainWindow();
                    // The window is modeless and owned by the AutoCAD main window, so this call
                    // returns while the window stays open.
                    Application.ShowModelessWindow(Application.MainWindow.Handle, Window);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Ошибка метода VoltageDropCalc:");
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        $"Ошибка метода VoltageDropCalc: {ex.Message}\n");
                }
        }

        [LispFunction("ExportIveprAcad")]
        public ResultBuffer ExportIveprAcad(ResultBuffer args)
        {
            // Starts empty, so a missing window or an early exception returns an empty buffer.
            var result = new ResultBuffer();

            try
            {
                // Requires a window created by ShowIveprCalcWindow whose DataContext is an
                // IveprCalcViewModel.
                if (!(_calcWindow?.DataContext is IveprCalcViewModel vm))
                    return result;

                var iveprs = vm.Iveprs;
                var devicesLists = vm.DevicesLists;
                // Brands are paired with devicesLists by index, so iveprs must be in the same
                // order and at least as long as devicesLists.
                var brands = iveprs.Select(x => x.Brand).ToList();

                // Builds ("ivepr-acad-export" ((brand) (name order alarm count orderTotal
                // alarmTotal result) ...) ...), with one group per device list.
                result.Add(new TypedValue((int)LispDataType.ListBegin));
                result.Add(new TypedValue((int)LispDataType.Text, "ivepr-acad-export"));

                for (var i = 0; i < devicesLists.Count; i++)
                {
                    result.Add(new TypedValue((int)LispDataType.ListBegin));
                    result.Add(new TypedValue((int)LispDataType.ListBegin));
                    result.Add(new TypedValue((int)LispDataType.Text, brands[i]));
                    result.Add(new TypedValue((int)LispDataType.ListEnd));

                    foreach (var x in devicesLists[i])
                    {
                        result.Add(new TypedValue((int)LispDataType.ListBegin));
                        result.Add(new TypedValue((int)LispDataType.Text, x.Name));
                        // Every value is passed as text. Currents go through ToSpecifiedString and
                        // Count through ToString.
                        result.Add(new TypedValue((int)LispDataType.Text, x.OrderCurrent.ToSpecifiedString()));
                        result.Add(new TypedValue((int)LispDataType.Text, x.AlarmCurrent.ToSpecifiedString()));
                        result.Add(new TypedValue((int)LispDataType.Text, x.Count.ToString()));
                        result.Add(new TypedValue((int)LispDataType.Text, x.OrderCurrentTotal.ToSpecifiedString()));
                        result.Add(new TypedValue((int)LispDataType.Text, x.AlarmCurrentTotal.ToSpecifiedString()));
                        result.Add(new TypedValue((int)LispDataType.Text, x.ResultCurrent.ToSpecifiedString()));
                        result.Add(new TypedValue((int)LispDataType.ListEnd));
                    }

                    result.Add(new TypedValue((int)LispDataType.ListEnd));
                }


                result.Add(new TypedValue((int)LispDataType.ListEnd));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Ошибка метода ExportIveprAcad:");
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                    $"Ошибка метода ExportIveprAcad: {ex.Message}\n");
            }

            return result;
        }

        [LispFunction("ShowIveprCalcWindow")]
        public void ShowIveprCalcWindow(ResultBuffer args)
        {
            try
            {
                // Each call creates a new window and replaces the reference without closing the
                // previous one. The window is shown only when Initialize accepts it and returns
                // true.
                _calcWindow = new IveprCalcWindow();
                if (_calcWindow.DataContext is IveprCalcViewModel vm && vm.Initialize(_calcWindow))
                {
                    Application.ShowModelessWindow(Application.MainWindow.Handle, _calcWindow);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Ошибка метода ShowIveprCalcWindow:");
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                    $"Ошибка метода ShowIveprCalcWindow: {ex.Message}\n");
            }
        }
    }
}
