using Common.WPF;
using WELLATIA.Models;

namespace WELLATIA.ViewModels
{
    /// <summary>
    /// Таблица узлов рассчитываемой линии в порядке обхода (громкоговорители и промежуточные узлы)
    /// </summary>
    public static class NodesTableViewModel
    {
        public static ObservableCollectionAdv<Node> LsNodes { get; } = new ObservableCollectionAdv<Node>();
    }
}
