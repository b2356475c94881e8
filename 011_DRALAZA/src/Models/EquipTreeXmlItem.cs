using System.Collections.Generic;
using Common.WPF;

namespace DRALAZA.Models
{
    /// <summary>
    /// Узел дерева категорий из EquipmentTreeView.xml. Состояние дерева сохраняется в ExpandedTree.xml
    /// через XmlSerializer, поэтому все поля - открытые свойства.
    /// </summary>
    public class EquipTreeXmlItem
    {
        public string Name { get; set; }

        /// <summary>
        /// idCat самого узла и всех узлов под ним
        /// </summary>
        public List<string> IdCat { get; set; }

        public bool IsFavorite { get; set; }
        public bool IsObsolete { get; set; }
        public bool IsExpanded { get; set; }
        public ObservableCollectionAdv<EquipTreeXmlItem> Items { get; set; }
    }
}
