using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Common.WPF.Controls.TreeList
{
    /// <summary> Узел дерева для TreeList: дочерние узлы и признак раскрытия </summary>
    public abstract class TreeNodeViewModel : BaseViewModel
    {
        private bool _isExpanded;

        protected TreeNodeViewModel()
        {
            Nodes = new ObservableCollection<TreeNodeViewModel>();
            Nodes.CollectionChanged += OnNodesChanged;
        }

        /// <summary> Дочерние узлы; родитель узла меняется вместе с этой коллекцией </summary>
        public ObservableCollection<TreeNodeViewModel> Nodes { get; }

        internal TreeNodeViewModel ParentNode { get; private set; }

        /// <summary> Узел раскрыт: его дочерние узлы видны в списке </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged(() => IsExpanded);
            }
        }

        private void OnNodesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (TreeNodeViewModel node in e.OldItems)
                    if (node.ParentNode == this)
                        node.ParentNode = null;

            if (e.NewItems != null)
                foreach (TreeNodeViewModel node in e.NewItems)
                    node.ParentNode = this;
        }
    }

    /// <summary> Узел дерева с типизированными родителем и дочерними узлами </summary>
    public class TreeNodeViewModel<T> : TreeNodeViewModel where T : TreeNodeViewModel<T>
    {
        /// <summary> Родительский узел (null у корневого) </summary>
        public T Parent => (T)ParentNode;

        public IEnumerable<T> Children => Nodes.Cast<T>();

        public int ChildrenCount => Nodes.Count;

        /// <summary> Положение узла среди дочерних узлов родителя (-1 у корневого) </summary>
        public int VisualIndex => ParentNode == null ? -1 : ParentNode.Nodes.IndexOf(this);

        /// <summary> Добавление дочернего узла в конец; узел уходит от прежнего родителя </summary>
        public void AddChild(T child)
        {
            child.ParentNode?.Nodes.Remove(child);
            Nodes.Add(child);
        }

        /// <summary> Добавление дочернего узла в начало; узел уходит от прежнего родителя </summary>
        public void AddChildFirst(T child)
        {
            child.ParentNode?.Nodes.Remove(child);
            Nodes.Insert(0, child);
        }

        public void RemoveChild(T child)
        {
            Nodes.Remove(child);
        }

        /// <summary> Вставка узла рядом с этим узлом у того же родителя: после него (after) или перед ним </summary>
        public void InsertTo(T item, bool after)
        {
            item.ParentNode?.Nodes.Remove(item);
            var parent = ParentNode;
            parent.Nodes.Insert(parent.Nodes.IndexOf(this) + (after ? 1 : 0), item);
        }

        public T GetChildByVisualIndex(int index)
        {
            return (T)Nodes[index];
        }

        /// <summary> Дочерние узлы: только прямые или (recursive) все потомки в порядке обхода дерева </summary>
        public List<T> GetAllChildren(bool recursive)
        {
            var result = new List<T>();
            foreach (var child in Children)
            {
                result.Add(child);
                if (recursive)
                    result.AddRange(child.GetAllChildren(true));
            }

            return result;
        }
    }
}
