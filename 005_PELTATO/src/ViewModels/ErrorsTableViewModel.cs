/*
 * Backs the errors window: it holds the errors of the last check, steps through them in a loop and
 * zooms the drawing to the selected one. PrevCommand and NextCommand both go through
 * MoveSelection, which sets SelectedError and then calls DoubleClickHighlight. That static method
 * needs only the error itself: it activates or opens the drawing, resolves the handles, zooms and
 * selects. IsCompact switches between the table and the prev/next buttons by resizing the window
 * and notifying both visibility properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Common.WPF;
using ModulesLibrary.DWG;
using ModulesLibrary.utils;
using PELTATO.Models;
using PELTATO.Views;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace PELTATO.ViewModels
{
    /// <summary>
    /// Модель окна со списком ошибок (ErrorsTable): ошибки последней проверки
    /// (GlobalVariables.Errors), переход по ним и компактный режим окна, в котором вместо таблицы
    /// видны только кнопки перехода к предыдущей и следующей ошибке.
    /// </summary>
    public class ErrorsTableViewModel : BaseViewModel
    {
        private TypError _selectedError;

        private bool _isCompact;

        public ErrorsTableViewModel()
        {
            // The list is read once at construction and a null becomes an empty list, so bindings
            // and MoveSelection never see null. The property has no setter and raises no change
            // notification.
            Errors = GlobalVariables.Errors ?? new List<TypError>();
            PrevCommand = new RelayCommand(() => MoveSelection(-1));
            NextCommand = new RelayCommand(() => MoveSelection(1));
            // The toggle only flips the flag; the IsCompact setter does the resizing and the
            // notifications.
            CompactCommand = new RelayCommand(() => IsCompact = !IsCompact);
            MinimizeCommand = new RelayCommand(ErrorsTable.Minimize);
            CloseCommand = new RelayCommand<Window>(OnClose);
        }

        public List<TypError> Errors { get; }

        public RelayCommand PrevCommand { get; }

        public RelayCommand NextCommand { get; }

        public RelayCommand CompactCommand { get; }

        public RelayCommand MinimizeCommand { get; }

        public RelayCommand<Window> CloseCommand { get; }

        public TypError SelectedError
        {
            get => _selectedError;
            set
            {
                _selectedError = value;
                OnPropertyChanged(() => SelectedError);
            }
        }

        public bool IsCompact
        {
            get => _isCompact;
            set
            {
                _isCompact = value;
                // MinWindow receives the inverse of the flag, so it gets true when the table is
                // shown again. The two visibility properties are computed from IsCompact and have
                // no setters, so without the notifications below the view would keep its old
                // layout.
                ErrorsTable.MinWindow(!value);
                OnPropertyChanged(() => IsCompact);
                OnPropertyChanged(() => TableVisibility);
                OnPropertyChanged(() => CompactVisibility);
            }
        }

        public Visibility TableVisibility => IsCompact ? Visibility.Collapsed : Visibility.Visible;

        public Visibility CompactVisibility => IsCompact ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Выбирает предыдущую или следующую ошибку (по кругу) и приближается к ее объекту.
        /// </summary>
        private void MoveSelection(int step)
        {
            // With no errors, Count is 0 and the modulo below would throw DivideByZeroException.
            if (!Errors.Any())
                return;
            var index = Errors.IndexOf(SelectedError);
            // IndexOf gives -1 when nothing is selected, so Next starts at the first error and
            // Prev starts at the last. Adding Count keeps the result non-negative. With 5 errors,
            // index 0 and step -1 give (0 - 1 + 5) % 5 = 4, and index 4 and step +1 give 0.
            index = index < 0
                ? (step > 0 ? 0 : Errors.Count - 1)
                : (index + step + Errors.Count) % Errors.Count;
            SelectedError = Errors[index];
            DoubleClickHighlight(SelectedError);
        }

        /// <summary>
        /// Делает текущим чертеж ошибки (открывает, если он закрыт), приближается к объекту окном
        /// полуразмером error.Size и выделяет его; у линии связи - все ее отрезки из ошибки на
        /// этом чертеже.
        /// </summary>
        public static void DoubleClickHighlight(TypError error)
        {
            try
            {
                // First throws if nothing comes back for the id; the catch below logs it.
                var dwgInfo = DwgHelper.GetProjectDwgsInfo(new List<string> { error.DwgId }).First();
                var docs = Application.DocumentManager;
                // Open drawings are matched by comparing Name with the path. Otherwise the file is
                // opened with read-only set to false.
                var doc = docs.OfType<Document>().FirstOrDefault(x => x.Name == dwgInfo.Path) ??
                          docs.Open(dwgInfo.Path, false);
                if (docs.MdiActiveDocument != doc)
                    docs.MdiActiveDocument = doc;

                // A line can run over several drawings. Only the pairs whose second element equals
                // this error's DwgId are kept, because only those handles exist in this database.
                var handles = error is LineError lineError
                    ? lineError.SingleLsHandles.Where(x => x[1] == error.DwgId).Select(x => x[0]).ToList()
                    : new List<string> { error.ObjectHandle };

                // The lock covers the transaction, the zoom and the selection, since all of them
                // touch the document from the window rather than from a command.
                using (doc.LockDocument())
                {
                    var ids = new List<ObjectId>();
                    var center = new Point3d();
                    using (var tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        foreach (var handle in handles)
                        {
                            // Handles that fail this check are skipped. Zoom and selection use
                            // only the ids that pass.
                            if (handle.IsHandleValid(out var id, doc.Database, false))
                                ids.Add(id);
                        }

                        // Блок - по точке вставки, отрезок - по середине
                        if (ids.Any())
                        {
                            // Only the first resolved object sets the centre, so a multi-segment
                            // line is centred on one segment.
                            var entity = (Entity)tr.GetObject(ids.First(), OpenMode.ForRead);
                            var extents = entity.GeometricExtents;
                            center = entity is BlockReference block
                                ? block.Position
                                : new Point3d((extents.MinPoint.X + extents.MaxPoint.X) / 2,
                                    (extents.MinPoint.Y + extents.MaxPoint.Y) / 2, 0);
                        }

                        tr.Commit();
                    }

                    // If no handle resolved, the drawing stays active but nothing is zoomed or
                    // selected.
                    if (!ids.Any())
                        return;
                    // The corners are upper-left and lower-right of a square with side 2·Size. For
                    // example, centre (1000, 500) with Size 50 gives (950, 550) and (1050, 450).
                    ZoomClass.Zoom(new Point3d(center.X - error.Size, center.Y + error.Size, 0),
                        new Point3d(center.X + error.Size, center.Y - error.Size, 0), new Point3d(), 1);
                    // Puts the objects into the editor's implied (pickfirst) selection so they
                    // show as selected.
                    doc.Editor.SetImpliedSelection(ids.ToArray());
                }
            }
            catch (Exception exception)
            {
                // Any failure is logged and swallowed, so the window stays usable for the next
                // error.
                Logger.Error(exception, "Ошибка перехода к объекту с ошибкой");
            }
        }

        /// <summary>
        /// Закрывает окно; после проверки перед выпуском документации (ShowList -1) ставит в
        /// очередь ее продолжение, как и Escape.
        /// </summary>
        private void OnClose(Window window)
        {
            // Called before Close, so it runs even when window is null. The progress window's
            // close passes false here.
            GlobalVariables.SendAfterCheckIfMarked(true);

            window?.Close();
        }
    }
}
