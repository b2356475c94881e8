/*
 * Backs a WPF window for editing the risers of one building or section. Initialize parses a
 * delimited string into riser records loaded by handle from the fittings database, then builds one
 * row view model per riser. The rows are bound to the window together with the brand list and the
 * commands. OnEdit compares each row with the riser it was built from. It writes changed heights
 * to the database and packs every changed row into Result, which the caller reads after the window
 * closes. Result stays "exit" when the window is closed without a successful edit.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Common.WPF;
using ModulesLibrary;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Teleport;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using ModulesLibrary.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using Path = System.IO.Path;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using MessageBox = System.Windows.Forms.MessageBox;

namespace FENDEVEL_FLOOR_MANAGER.wpf.ViewModels
{
    public class TypicalAreaEditingViewModel : BaseViewModel
    {

        /// <summary>
        /// Riser records loaded by Initialize; OnEdit matches rows back to them by Handle.
        /// </summary>
        private List<Riser> _risers;
        private List<string> _riserBrands;
        private BitmapImage _currentImage;
        private string _title;
        /// <summary>
        /// Starts as "exit", so a caller that reads it after a plain close sees no edits.
        /// </summary>
        public string Result = "exit";
        public TypicalAreaEditingViewModel()
        {
            CloseWindowCommand = new RelayCommand<Window>(OnCloseWindow);
            MinimizeWindowCommand = new RelayCommand<Window>(OnMinimizeWindow);
            RiserImageSelectionChangedCommand = new RelayCommand<string>(OnRiserImageSelectionChanged);
            EditCommand= new RelayCommand<Window>(OnEdit);
            

            Risers = new ObservableCollectionAdv<RiserViewModel>();
            _risers= new List<Riser>();
            // Initialize appends the quoted building name to this prefix.
            Title = "Редактирование стояков в здании\\секции ";

        }

        /// <summary>
        /// The brand text is trimmed before it is used as the lookup key for the picture.
        /// </summary>
        private void OnRiserImageSelectionChanged(string riserBrand)
        {
            UpdatePicture(riserBrand.Trim());
        }

        /// <summary>
        /// Expects "name$$r1||r2...", where each riser is "handle##floor##topText##lowerText". Any
        /// other top-level split leaves the list empty. A riser part with fewer than four fields,
        /// or with a non-integer floor, throws here.
        /// </summary>
        public void Initialize(string prms, bool isRunAfterMultipl)
        {
            string agpName = string.Empty;
            var temp = prms.Split(new[] { "$$" }, StringSplitOptions.None);
            if (temp.Length == 2)
            {
                agpName = temp[0];
                Title = Title + "\"" + agpName + "\"";
                var risers = temp[1].Split(new[] { "||" }, StringSplitOptions.None);
                foreach (string s in risers)
                {
                    var ss = s.Split(new[] { "##" }, StringSplitOptions.None);
                    var handle = ss[0];
                    var floorN = int.Parse(ss[1]);
                    var topLeadText = ss[2];
                    var lowerLeadText = ss[3];
                    // A handle that resolves to nothing, or to an item that is not a Riser, is
                    // skipped silently.
                    var riser = GenXmlHelper.GetItemByHandle(handle, GlobalNames.FittingsDbFilePath) as Riser;
                    if (riser != null)
                    {
                        riser.LowerLeadText = lowerLeadText;
                        riser.TopLeadText = topLeadText;
                        riser.Location = new BuildingLocation(agpName, string.Empty, floorN);
                        _risers.Add(riser);
                        // The list is re-sorted by floor after every add, so it stays
                        // floor-ordered throughout the loop.
                        _risers = _risers.OrderBy(x => x.Location.FloorNum).ToList();
                    }
                }
                _riserBrands = GenXmlHelper.GetAttrListTagByKey(GlobalNames.FittingsLibFilePath, "EquipmentList",
                    "Equipment", new KeyValuePair<string, string>("type", ItemTypes.Riser),
                    "brand");

                // Display order is by the LastNum value of TelepId, then floor, then height.
                foreach (Riser riser in _risers.OrderBy(x => x.TelepId.LastNum()).ThenBy(x => x.Location.FloorNum).ThenBy(x => x.Distance))
                {
                    // After multiplication, the stored lead texts are replaced with generated
                    // ones, for example floor 5 gives "С 4 этажа" and "На 6 этаж". The brand is
                    // forced to one fixed value.
                    RiserViewModel risVm = new RiserViewModel()
                    {
                        FloorNum = riser.Location.FloorNum.ToString(),
                        RiserId = riser.TelepId,
                        RisHeight = riser.Distance.ToString(CultureInfo.InvariantCulture),
                        LowerLeadText = isRunAfterMultipl ? "С " + (riser.Location.FloorNum - 1) + " этажа" : riser.LowerLeadText,
                        TopLeadText = isRunAfterMultipl ? "На " + (riser.Location.FloorNum + 1) + " этаж" : riser.TopLeadText,
                        Handle = riser.Handle,
                        RiserBrands =new ObservableCollectionAdv<string>()
                    };
                    // Each row gets its own collection filled with the same shared brand list.
                    risVm.RiserBrands.InsertRange(0, _riserBrands);
                    risVm.RiserBrand = isRunAfterMultipl ? "Стояк снизу вверх" : riser.Brand;
                    Risers.Add(risVm);
                }
            }

        }
        private void OnCloseWindow(Window window)
        {
            // A non-empty Result, whether "exit" or packed edits, is kept as is.
            if (String.IsNullOrEmpty(Result))
            {
                Result = "exit";
            }
            window?.Close();
        }

        private void OnMinimizeWindow(Window window)
        {
            if (window != null) window.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Validates every row before it accepts anything. On an empty or unparsable height it
        /// stops at the first bad row, and no height is written to the database.
        /// </summary>
        private void OnEdit(Window window)
        {
            List<string> riserInfoList = new List<string>();
            List<Action> pendingUpdates = new List<Action>();
            foreach (RiserViewModel riser in Risers)
            {
                
                // A row whose handle has no loaded riser is ignored rather than reported.
                Riser curRiser = _risers.FirstOrDefault(x => x.Handle == riser.Handle);
                if (curRiser == null) continue;

                var topLeadText = riser.TopLeadText ?? string.Empty;
                var lowerLeadText = riser.LowerLeadText ?? string.Empty;
                var brand = riser.RiserBrand;

                // Commas become dots so that "2,5" parses as 2.5 under the invariant culture.
                var replacedString = (riser.RisHeight ?? string.Empty).Replace(',', '.');
                if (replacedString == string.Empty)
                {
                    MessageBox.Show(string.Format("Высота стояка на этаже № {0}. \n не может быть пустой", curRiser.Location.FloorNum), 
                        "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                double height;
                if (!double.TryParse(replacedString,NumberStyles.Any, CultureInfo.InvariantCulture, out height))
                {
                    MessageBox.Show(string.Format("Высота стояка на этаже № {0}. \n введена некорректно", curRiser.Location.FloorNum), 
                        "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                
                // The height is compared with exact double equality, so any parsed difference
                // counts as a change.
                if (
                    curRiser.LowerLeadText != lowerLeadText ||
                    curRiser.TopLeadText != topLeadText ||
                    !curRiser.Distance.Equals(height) ||
                    curRiser.Brand != brand)
                {
                    // The symbol name is looked up in the fittings library by the selected brand
                    // and sent back in Result.
                    var ugoName = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.FittingsLibFilePath,
                       new KeyValuePair<string, string>("brand", brand), $"ugoName", "EquipmentList", "Equipment");
                    
                    // Only the height is written here, and only after all rows pass. The lead
                    // texts and brand reach the caller solely through Result.
                    pendingUpdates.Add(() => curRiser.UpdateInDb("distance", height.ToString(CultureInfo.InvariantCulture)));

                    // Field order: handle, TelepId, top text, lower text, symbol name, brand.
                    riserInfoList.Add(curRiser.Handle + "##" + curRiser.TelepId + "##" + topLeadText + "##" + lowerLeadText + "##" + ugoName + "##" + brand);
                }
            }
            // When nothing changed, the window stays open and Result is untouched.
            if (!riserInfoList.Any())
            {
                MessageBox.Show("Не изменены данные ни по одному из стояков", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            foreach (Action update in pendingUpdates)
            {
                update();
            }
            // Rows are joined with "||", matching the separator Initialize uses between risers.
            Result = String.Join("||", riserInfoList.ToArray());
            OnCloseWindow(window);
        }
        private void UpdatePicture(string riserBrand)
        {
            // An empty symbol name leaves the current picture unchanged.
            var btn = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.FittingsLibFilePath, 
                new KeyValuePair<string, string>("brand", riserBrand), $"ugoName","EquipmentList","Equipment");
            if (btn != string.Empty)
            {
                // Dashes become underscores, for example "A-1" becomes "A_1.png" in the images
                // directory.
                string imageName = btn.Replace("-", "_") + ".png";
                CurrentImage = new BitmapImage(
                    new Uri(Path.Combine(GlobalNames.ImagesDirectoryPath, imageName)));
            }
        }
        public ObservableCollectionAdv<RiserViewModel> Risers { get; set; }
        public RelayCommand<Window> CloseWindowCommand { get; set; }
        public RelayCommand<Window> MinimizeWindowCommand { get; set; }
        public RelayCommand<Window> EditCommand { get; set; }
        public RelayCommand<string> RiserImageSelectionChangedCommand { get; set; }
        /// <summary>
        /// Raises change notification so the bound picture refreshes when UpdatePicture sets it.
        /// </summary>
        public BitmapImage CurrentImage
        {
            get { return _currentImage; }
            set
            {
                _currentImage = value;
                OnPropertyChanged(() => CurrentImage);
            }
        }

        /// <summary>
        /// Raises change notification because Initialize changes the title after the window may
        /// already be bound.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged(() => Title);
            }
        }

    }
}
