using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Common.WPF.Controls.TreeList
{
    /// <summary>
    /// Дерево в виде списка (ListView): строками идут корневые узлы Nodes и, под каждым раскрытым узлом,
    /// его дочерние узлы. Строки перестраиваются при изменении состава узлов и их раскрытия.
    /// </summary>
    public class TreeList : ListView
    {
        public static readonly DependencyProperty NodesProperty = DependencyProperty.Register(
            nameof(Nodes), typeof(IEnumerable), typeof(TreeList), new PropertyMetadata(null, OnNodesPropertyChanged));

        private readonly ObservableCollectionAdv<TreeNodeViewModel> _rows = new ObservableCollectionAdv<TreeNodeViewModel>();
        private readonly List<TreeNodeViewModel> _watchedNodes = new List<TreeNodeViewModel>();

        public TreeList()
        {
            ItemsSource = _rows;
        }

        /// <summary> Корневые узлы дерева </summary>
        public IEnumerable Nodes
        {
            get { return (IEnumerable)GetValue(NodesProperty); }
            set { SetValue(NodesProperty, value); }
        }

        /// <summary> Выбранный узел </summary>
        public TreeNodeViewModel SelectedTreeNode
        {
            get { return SelectedItem as TreeNodeViewModel; }
            set { SelectedItem = value; }
        }

        private static void OnNodesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var treeList = (TreeList)d;
            if (e.OldValue is INotifyCollectionChanged oldNodes)
                oldNodes.CollectionChanged -= treeList.OnTreeChanged;
            if (e.NewValue is INotifyCollectionChanged newNodes)
                newNodes.CollectionChanged += treeList.OnTreeChanged;
            treeList.UpdateRows();
        }

        private void OnTreeChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateRows();
        }

        private void OnNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TreeNodeViewModel.IsExpanded))
                UpdateRows();
        }

        /// <summary> Перестроение строк по текущему дереву с сохранением выбранного узла </summary>
        private void UpdateRows()
        {
            var selected = SelectedTreeNode;
            foreach (var node in _watchedNodes)
            {
                node.Nodes.CollectionChanged -= OnTreeChanged;
                node.PropertyChanged -= OnNodePropertyChanged;
            }

            _watchedNodes.Clear();
            var rows = new List<TreeNodeViewModel>();
            if (Nodes != null)
                foreach (TreeNodeViewModel node in Nodes)
                    AddRows(node, rows);

            _rows.Clear();
            _rows.InsertRange(0, rows);
            if (selected != null && _rows.Contains(selected))
                SelectedItem = selected;
        }

        private void AddRows(TreeNodeViewModel node, List<TreeNodeViewModel> rows)
        {
            rows.Add(node);
            node.Nodes.CollectionChanged += OnTreeChanged;
            node.PropertyChanged += OnNodePropertyChanged;
            _watchedNodes.Add(node);
            if (node.IsExpanded)
                foreach (var child in node.Nodes)
                    AddRows(child, rows);
        }
    }
}
