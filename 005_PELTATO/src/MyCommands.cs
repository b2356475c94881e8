/*
 * LISP-callable entry points that run the check workflow as a chain of windows. ShowList opens the
 * modal check-selection window. OpenProjectDwgs opens the project drawings and queues
 * LaunchProgressBarWindow, which shows the modal progress window. ShowErrorsList then shows the
 * modeless results window. Each step starts the next by queuing a LISP call with
 * SendStringToExecute, and each launcher closes the window of the previous step. The static fields
 * each hold the single open instance of one window, so a repeated call only focuses it, and every
 * window's close handler resets all three fields to null.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using PELTATO.Misc;
using PELTATO.Views;
using Exception = System.Exception;

namespace PELTATO
{
    public class MyCommands
    {
        /// <summary>
        /// Non-null while the check-selection window is open; the check windows' close handlers set
        /// it back to null.
        /// </summary>
        public static CheckBoxes CheckBoxesWindow;

        public static ErrorsTable ErrorListWindow;

        public static ProgressBarWindow ProgressBarWindow;


        [LispFunction("LaunchProgressBarWindow")]
        public void LaunchProgressBarWindow(ResultBuffer args)
        {
            try
            {
                // Only one progress window is allowed; an existing instance is focused instead of
                // creating another.
                if (ProgressBarWindow == null)
                {
                    ProgressBarWindow = new ProgressBarWindow();
                    Application.ShowModalWindow(Application.MainWindow.Handle, ProgressBarWindow, false);

                    // ShowModalWindow returns only after the progress window closes, so the
                    // check-selection window is closed and its field cleared at that point, not
                    // when the progress window appears.
                    CheckBoxesWindow?.Close();
                    CheckBoxesWindow = null;
                }
                else
                {
                    ProgressBarWindow.Focus();
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Ошибка при запуске окна с прогресс баром проверок");
            }
        }


        [LispFunction("OpenProjectDwgs")]
        public void OpenProjectDwgs(ResultBuffer args)
        {
            try
            {
                // Opens the drawing at each path in the current project's DWG list, in list order.
                AcDbHelper.OpenAllDwg(StaticHelper.Current.DwgList.Select(dwgItem => dwgItem.DwgPath).ToList(), false);
                // The progress window is started as a queued LISP call, so it runs in the active
                // document after this function has returned.
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute("(LaunchProgressBarWindow) ", true,
                    false, false);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Ошибка при открытии DWG для проверок");
            }
        }


        [LispFunction("ShowErrorsList")]
        public void ShowErrorsList(ResultBuffer args)
        {
            try
            {
                if (ErrorListWindow == null)
                {
                    ErrorListWindow = new ErrorsTable();
                    // Modeless, so this call returns at once and the progress window is closed
                    // right after the results window appears.
                    Application.ShowModelessWindow(Application.MainWindow.Handle, ErrorListWindow, false);

                    ProgressBarWindow?.Close();
                    ProgressBarWindow = null;
                }
                else
                {
                    ErrorListWindow.Focus();
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Ошибка при запуске окна с результатом проверок");
            }
        }


        [LispFunction("CloseErrorListIfOpen")]
        public void CloseErrorListIfOpen(ResultBuffer args)
        {
            try
            {
                // Only closes the window; its own close handler clears the field.
                ErrorListWindow?.Close();
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Ошибка CloseErrorListIfOpen");
            }
        }


        [LispFunction("ShowList")]
        public void ShowList(ResultBuffer args)
        {
            try
            {
                // Drops any reference to a results window first, so a later ShowErrorsList builds
                // a fresh one.
                ErrorListWindow = null;
                // The value "none" means no project is open, in which case only a message box is
                // shown.
                if (GlobalNames.CurrentProjectDirPath != "none")
                {
                    if (args != null)
                    {
                        // An integer first argument of -1 sets the pre-document check mark, and
                        // any other integer clears it: (ShowList -1) sets it, (ShowList 0) clears
                        // it. A null argument buffer or a non-numeric first value leaves the mark
                        // as it was.
                        if (int.TryParse(args.AsArray()[0].Value.ToString(), out var value))
                            GlobalVariables.PreDocumentCheckMark = value == -1;
                    }

                    try
                    {
                        if (CheckBoxesWindow == null)
                        {
                            // The in-memory data is written to disk only when a new check window
                            // is about to open, not when an existing one is refocused.
                            GenXmlHelper.SaveDbMemToDisk(true, true);
                            Logger.Info("Открытие модуля проверок");

                            CheckBoxesWindow = new CheckBoxes();

                            // Blocks until the check-selection window closes.
                            Application.ShowModalWindow(Application.MainWindow.Handle, CheckBoxesWindow, false);
                        }
                        else
                        {
                            CheckBoxesWindow.Focus();
                        }
                    }
                    catch (Exception exception)
                    {
                        // Failures while opening the window are logged and also echoed to the
                        // command line, whereas the outer catch only logs.
                        Logger.Error(exception, "Ошибка метода ShowList:");
                        Application
                            .DocumentManager
                            .MdiActiveDocument
                            .Editor
                            .WriteMessage("Ошибка метода ShowList: " +
                                          exception.Message +
                                          "\n");
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Для того чтобы начать работу сперва создайте или откройте проект.");
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Ошибка при запуске модуля проверок");
            }
        }
    }
}
