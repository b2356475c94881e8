/*
 * Bindable wrapper that exposes a single Project to a view.
 */
using Common.WPF;
using MelneTec.Models;

namespace MelneTec.ViewModels
{
    public class ProjectViewModel : BaseViewModel
    {
        public Project Project { get; set; }
    }
}
