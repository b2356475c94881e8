/*
 * Code-behind of the specification tree list that keeps SpecificationsViewModel.Current in step
 * with the user's selection. A plain selection replaces SelectedSpecificationViewModels with that
 * one row and sets SelectedSpecificationViewModel. A selection made with Ctrl held toggles the
 * row's IsRowSelected and adds the row to, or removes it from, the collection. A left mouse press
 * clears SelectedTreeNode, and the keypad plus and minus keys are typed into text boxes by hand.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Common.WPF;
using Common.WPF.Controls.TreeList;
using SelviVo.ViewModels;


namespace SelviVo.Views
{
    public partial class SpecificationsView
    {
        public SpecificationsView()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseMove(object sender, MouseEventArgs e)
        {
        }

        private void UIElement_OnMouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Any left press over the tree list clears its SelectedTreeNode; other buttons leave it
        /// alone.
        /// </summary>
        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                TreeList treeList = sender as TreeList;
                if (treeList != null)
                {
                    treeList.SelectedTreeNode = null;
                }
            }
        }

        /// <summary>
        /// Remembers the last Ctrl-clicked row and the state it was toggled to, so a repeated
        /// selection event for the same row toggles that state back.
        /// </summary>
        private bool _lastClickedItemSelectionState;
        private SpecificationViewModel _lastClickedItem;
        private void TreeList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var treeList = sender as TreeList;
            SpecificationViewModel item = treeList?.SelectedItem as SpecificationViewModel;
            if (item != null)
            {
                // Ctrl path, traced for a row A not selected before. On the first event A becomes
                // the last item, IsRowSelected goes from false to true, the stored state becomes
                // true, and A is added. On another event for A the state becomes !true = false and
                // A is removed. SelectedSpecificationViewModel is not changed on this path.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ObservableCollectionAdv<SpecificationViewModel> selectedItems =
                        ViewModels.SpecificationsViewModel.Current.SelectedSpecificationViewModels;
                    
                    // Same row again: flip the stored state.
                    if (item == _lastClickedItem)
                    {
                        item.IsRowSelected = !_lastClickedItemSelectionState;
                        _lastClickedItemSelectionState = item.IsRowSelected;
                    }
                    else
                    {
                        _lastClickedItem = item;
                        item.IsRowSelected = !item.IsRowSelected;
                        _lastClickedItemSelectionState = item.IsRowSelected;
                    }

                    // The Contains checks keep the collection free of duplicates and make removing
                    // a row that is absent a no-op.
                    if (item.IsRowSelected)
                    {
                        if (!selectedItems.Contains(item))
                        {
                            selectedItems.Add(item);
                        }
                    }
                    else
                    {
                        if (selectedItems.Contains(item))
                        {
                            selectedItems.Remove(item);
                        }
                    }
                }
                else
                {
                    // Without Ctrl the multi-selection collapses to this single row.
                    // _lastClickedItem is kept, so a later Ctrl-selection of the same row flips
                    // the stored state, not the row's current one.
                    ViewModels.SpecificationsViewModel.Current.SelectedSpecificationViewModels.Clear();
                    ViewModels.SpecificationsViewModel.Current.SelectedSpecificationViewModels.Add(item);
                    ViewModels.SpecificationsViewModel.Current.SelectedSpecificationViewModel = item;
                }
               
            }
        }

        private void UIElement_OnKeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = e.OriginalSource as TextBox;
            if (textBox != null)
            {
                // Key.Add and Key.Subtract are the numeric keypad keys. The sign is inserted here
                // and the event is marked handled, so the key does nothing further.
                if (e.Key == Key.Add || e.Key == Key.Subtract)
                {
                    var symbol = e.Key == Key.Add ? "+" : "-";
                    if (textBox.SelectionLength == 0)
                    {
                        int pos = textBox.CaretIndex;
                        textBox.Text = textBox.Text.Insert(pos, symbol);
                        textBox.CaretIndex = pos + 1;
                    }
                    else
                    {
                        // A selection is replaced by the sign. Text "123" with start 1 and length
                        // 1 becomes "1+3", with the caret at 2.
                        int pos = textBox.SelectionStart;
                        int len = textBox.SelectionLength;
                        string str = "";
                        str += textBox.Text.Substring(0, pos);
                        str += symbol;
                        str += textBox.Text.Substring(pos + len);
                        textBox.Text = str;
                        textBox.CaretIndex = pos + 1;
                    }

                    e.Handled = true;
                }
            }
        }
    }
}
