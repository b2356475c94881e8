/*
 * Lists the project's drawings and the named areas found in them, lets the user pick a scope, and
 * encodes that choice as a string in DialResult when OK is pressed. Initialaize drops drawings
 * whose files are gone, then fills AllDwgs and AllAreas and keeps the full Area records in
 * AreasInfo. OnOk reads the mode flags and the checked items, asks to open any drawing that is not
 * open in AutoCAD, and leaves out the ones that fail to open. The mode is encoded as "1", "2", "3"
 * or "4", and each part of the string is separated by "##".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Autodesk.AutoCAD.ApplicationServices;
using Common.Parameters;
using Common.WPF;
using ModulesLibrary.DWG;
using ModulesLibrary.Items;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using BRATENIX.Model;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using IO = System.IO;

namespace BRATENIX.ViewModels
{
    public class AreaSelectionViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the full Area records, one per AllAreas item and in the same order; OnOk matches
        /// checked items back to these by name to find each area's drawing path.
        /// </summary>
        private List<Area> AreasInfo { get; } = new List<Area>();
        #region Поля
        private bool _isAllProj;
        private bool _isSelectedDwg;
        private ParameterBool _isSelectedArea;
        private bool _isSelectBorder;
        private bool _isAllDwgChecked;
        private bool _isAllAreaChecked;
        private bool _isBreakByAreas;
        private bool _hasAnyArea;
        public List<Parameter> ValidationParameters { get; set; }
        /// <summary>
        /// Stays "exit" whenever the window closes through CloseCommand, or is closed by other
        /// means before OnOk reaches its end.
        /// </summary>
        public string DialResult { get; set; } = "exit";
        public ObservableCollectionAdv<CheckedItem> AllDwgs { get; set; } = new ObservableCollectionAdv<CheckedItem>();
        public ObservableCollectionAdv<CheckedItem> AllAreas { get; set; } = new ObservableCollectionAdv<CheckedItem>();
        #endregion

        #region конструктор
        public AreaSelectionViewModel()
        {
            CloseCommand = new RelayCommand<Window>(OnClose);
            OkCommand = new RelayCommand<Window>(OnOk);
            // Starts disabled; Initialaize enables it only when at least one area was found in the
            // project drawings.
            IsSelectedArea = new ParameterBool("IsSelectedArea") { IsEnabled = false, };
            ValidationParameters = new List<Parameter>
            {
                IsSelectedArea,
            };
            foreach (Parameter parameter in ValidationParameters)
            {
                // Validate is hooked up before Initialaize runs, so it is already in place when
                // the user toggles area mode.
                parameter.ValidateDelegate += Validate;
            }

            Initialaize();
        }
        #endregion




        /// <summary>
        /// When area mode is switched on, IsAllDwgChecked is cleared, and its setter then unchecks
        /// every drawing item.
        /// </summary>
        private void Validate(object sender, EventArgs e)
        {
            Parameter parameter = (Parameter)sender;
            parameter.ResetValidation();
            string name = parameter.Name;
            switch (name)
            {
                case "IsSelectedArea":
                    if (IsSelectedArea.Value)
                    {
                        IsAllDwgChecked = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets whole-project mode as the default before loading the drawings and their areas.
        /// </summary>
        public void Initialaize()
        {
            IsAllProj = true;
            List<DwgInfo> projectDwgsInfo = DwgHelper.GetProjectDwgsInfo();
            List<string> erasedDwgPaths = new List<string>();
            foreach (DwgInfo info in projectDwgsInfo)
            {
                // A drawing whose file no longer exists on disk is deleted from the project
                // database and collected so it can be dropped from the list below.
                if (!IO.File.Exists(info.Path))
                {
                    GenXmlHelper.DeleteDwgFromDb(info.Path);
                    erasedDwgPaths.Add(info.Path);
                }
            }

            // Removal happens after the loop because removing items from a list while a foreach
            // runs over it would throw.
            projectDwgsInfo.RemoveAll(x => erasedDwgPaths.Contains(x.Path));
            // One bitmap instance is shared by every drawing item.
            BitmapImage imgDwg = new BitmapImage(new Uri(IO.Path.Combine(GlobalNames.ImagesDirectoryPath, "DWG.png")));
            foreach (DwgInfo info in projectDwgsInfo)
            {
                AllDwgs.Add(new CheckedItem { Name = IO.Path.GetFileName(info.Path), Image = imgDwg });
                // Only the file name is kept for display; OnOk later rebuilds the full path from
                // ProjectDwgDirectoryPath.
                AreasInfo.AddRange(AcDbHelper.GetDwgAreas(info.Path, "area").OfType<Area>());
            }

            IsSelectedArea.IsEnabled = AreasInfo.Count > 0;
            foreach (Area area in AreasInfo)
            {
                AllAreas.Add(new CheckedItem { Name = area.Name });
            }

        }






















        private void OnOk(Window window)
        {
            string result = "";
            // Drawing modes take precedence over area mode, which is used only when neither
            // drawing flag is set.
            if (IsAllProj || IsSelectedDwg)
            {
                List<string> dwgs = new List<string>();
                result = IsAllProj ? "1" : "2";
                // In whole-project mode every drawing is included whatever its check state, and
                // only "Selected" mode looks at IsChecked.
                List<CheckedItem> objects = AllDwgs.Where(x => x.IsChecked || IsAllProj).ToList();
                // Example: item "a.dwg" with directory "C:\P" gives "C:\P\a.dwg", the form
                // compared with Document.Name below.
                dwgs = objects.Cast<CheckedItem>().Select(dwg => IO.Path.Combine(GlobalNames.ProjectDwgDirectoryPath, dwg.Name)).ToList();

                if (dwgs.Count == 0)
                {
                    MessageBox.Show("Не выбран ни один чертеж!", "Внимание", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                List<string> failedOpenDwgNames = new List<string>();
                foreach (string dwgPath in dwgs)
                {
                    DocumentCollection acDocMgr = AcApp.DocumentManager;
                    bool isOpen = false;
                    // A drawing counts as open only when its full path matches a document name
                    // exactly.
                    foreach (Document document in acDocMgr)
                    {
                        if (document.Name == dwgPath)
                        {
                            isOpen = true;
                            break;
                        }
                    }

                    if (!isOpen)
                    {
                        // Because of short-circuit evaluation, OpenDwg is called only after the
                        // user confirms; a refusal or a failure both put the path on the failed
                        // list.
                        if (MessageBox.Show($"Для получения объектов требуется открытие чертежа {IO.Path.GetFileName(dwgPath)}. \n Открыть чертеж?", "Внимание", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK
                            || !OpenDwg(acDocMgr, dwgPath))
                        {
                            failedOpenDwgNames.Add(dwgPath);
                        }
                    }
                }

                // Example: "1##C:\P\a.dwg||C:\P\b.dwg". If every drawing fails to open, the result
                // is just "1##" and the window still closes.
                result += "##" + string.Join("||", dwgs.Except(failedOpenDwgNames).ToArray());
            }
            else if (IsSelectedArea.Value)
            {
                result = "3";
                // With no area checked the window stays open and DialResult keeps its previous
                // value.
                if (AllAreas.Count(x => x.IsChecked) == 0)
                {
                    MessageBox.Show("Не выбрана ни одна область!", "Внимание", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                List<string> areas = new List<string>();
                foreach (CheckedItem item in AllAreas.Where(x => x.IsChecked))
                {
                    foreach (Area area in AreasInfo)
                    {
                        // Areas are matched by name only, so every area whose name equals a
                        // checked item's name is handled.
                        if (area.Name != item.Name)
                        {
                            continue;
                        }

                        DocumentCollection acDocMgr = AcApp.DocumentManager;
                        bool isOpen = false;
                        foreach (Document document in acDocMgr)
                        {
                            if (document.Name == area.DwgPath)
                            {
                                isOpen = true;
                                break;
                            }
                        }

                        if (!isOpen)
                        {
                            // As in the drawing branch, a failure to open is reported and the area
                            // is left out.
                            if (MessageBox.Show($"Для получения объектов из области \"{area.Name}\" требуется открытие чертежа {IO.Path.GetFileName(area.DwgPath)}. \n Открыть чертеж?", "Внимание", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK
                                && OpenDwg(acDocMgr, area.DwgPath))
                            {
                                // Each entry has the form "a.dwg$$Area1", made of the drawing file
                                // name and the area name.
                                areas.Add(IO.Path.GetFileName(area.DwgPath) + "$$" + area.Name);
                            }
                        }
                        else
                        {
                            areas.Add(IO.Path.GetFileName(area.DwgPath) + "$$" + area.Name);
                        }
                    }
                }

                // If none of the chosen areas could be used, the window stays open and DialResult
                // is unchanged.
                if (areas.Count == 0)
                {
                    return;
                }
                // Example: "3##1##a.dwg$$A1||b.dwg$$B2", where the middle field is 1 when
                // IsBreakByAreas is set and 0 otherwise.
                result += "##" + (IsBreakByAreas ? 1 : 0) + "##" + string.Join("||", areas.ToArray());
            }
            else
            {
                // Used when no mode flag is set.
                result = "4";
            }

            DialResult = result;
            window?.Close();
        }

        /// <summary>Opens a closed drawing; a failure is shown and logged, and false is returned.</summary>
        private static bool OpenDwg(DocumentCollection acDocMgr, string dwgPath)
        {
            try
            {
                // The third argument is forReadOnly, so the drawing is opened for editing.
                DocumentCollectionExtension.Open(acDocMgr, dwgPath, false);
                return true;
            }
            catch (System.Exception e)
            {
                MessageBox.Show("Ошибка открытия dwg файла: \n" + e.Message + "\n", "Внимание", MessageBoxButton.OK, MessageBoxImage.Hand);
                Logger.Error(e, "Ошибка открытия dwg файла");
                return false;
            }
        }
        /// <summary>
        /// Closes without touching DialResult, so the caller still sees "exit".
        /// </summary>
        private void OnClose(Window window)
        {
            window?.Close();
        }

        #region Свойства

        public RelayCommand<Window> CloseCommand { get; set; }
        public RelayCommand<Window> OkCommand { get; set; }
        public bool IsAllProj
        {
            get => this._isAllProj;
            set
            {
                this._isAllProj = value;
                this.OnPropertyChanged("IsAllProj");
            }
        }
        /// <summary>
        /// Choosing selected-drawing mode unchecks every area item through IsAllAreaChecked and
        /// clears IsBreakByAreas.
        /// </summary>
        public bool IsSelectedDwg
        {
            get => this._isSelectedDwg;
            set
            {
                this._isSelectedDwg = value;
                if (this._isSelectedDwg)
                {
                    IsAllAreaChecked = false;
                    IsBreakByAreas = false;
                }
                this.OnPropertyChanged("IsSelectedDwg");
            }
        }
        public ParameterBool IsSelectedArea
        {
            get => this._isSelectedArea;
            set
            {
                this._isSelectedArea = value;
                this.OnPropertyChanged("IsSelectedArea");
            }
        }
        public bool IsSelectBorder
        {
            get => this._isSelectBorder;
            set
            {
                this._isSelectBorder = value;
                this.OnPropertyChanged("IsSelectBorder");
            }
        }
        /// <summary>
        /// Acts as a select-all switch: setting it pushes the same value to every drawing item.
        /// </summary>
        public bool IsAllDwgChecked
        {
            get => this._isAllDwgChecked;
            set
            {
                this._isAllDwgChecked = value;
                foreach (CheckedItem allDwg in this.AllDwgs) allDwg.IsChecked = this._isAllDwgChecked;
                this.OnPropertyChanged("IsAllDwgChecked");
            }
        }
        /// <summary>
        /// Acts as a select-all switch for the area items, in the same way as IsAllDwgChecked.
        /// </summary>
        public bool IsAllAreaChecked
        {
            get => this._isAllAreaChecked;
            set
            {
                this._isAllAreaChecked = value;
                foreach (CheckedItem allArea in this.AllAreas) allArea.IsChecked = this._isAllAreaChecked;
                this.OnPropertyChanged("IsAllAreaChecked");
            }
        }
        public bool IsBreakByAreas
        {
            get => this._isBreakByAreas;
            set
            {
                this._isBreakByAreas = value;
                this.OnPropertyChanged("IsBreakByAreas");
            }
        }
        public bool HasAnyArea
        {
            get => this._hasAnyArea;
            set
            {
                this._hasAnyArea = value;
                this.OnPropertyChanged("HasAnyArea");
            }
        }
        #endregion
    }
}
