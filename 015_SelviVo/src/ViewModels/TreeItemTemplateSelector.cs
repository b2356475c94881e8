/*
 * Picks the row template in this order: an assigned DataTemplate always wins. Next comes the
 * "DefaultRowTemplate" resource found from the container, cached once found. Last is the base
 * choice.
 */
using System.Windows;
using System.Windows.Controls;


namespace SelviVo.ViewModels
{
    class TreeItemTemplateSelector : DataTemplateSelector
    {
        private DataTemplate _defaultTemplate;
        public DataTemplate DataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = (FrameworkElement)container;

            if (DataTemplate != null)
                return DataTemplate;

            // A failed lookup is not cached, so it is tried again for each item until the resource
            // is found.
            if (this._defaultTemplate == null)
                _defaultTemplate = element.TryFindResource("DefaultRowTemplate") as DataTemplate;

            if (this._defaultTemplate != null)
                return this._defaultTemplate;

            return base.SelectTemplate(item, container);
        }

    }
}
