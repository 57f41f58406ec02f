// libthemes stand-in.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace libthemes.Interactivity
{
    public abstract class Behavior
    {
        internal abstract void Attach(UIElement host);
    }

    public static class Interaction
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, Behaviors> Table = new();
        public static ICollection<Behavior> GetBehaviors(DependencyObject element) => Table.GetValue(element, e => new((UIElement)e));
        private class Behaviors(UIElement host) : System.Collections.ObjectModel.Collection<Behavior>
        {
            protected override void InsertItem(int index, Behavior item)
            {
                base.InsertItem(index, item);
                item.Attach(host);
            }
        }
    }

    public class FileDragDropBehavior : Behavior
    {
        public event EventHandler<string[]>? FilesDropped;
        internal override void Attach(UIElement host)
        {
            host.AllowDrop = true;
            host.Drop += (_, e) =>
            {
                e.Handled = true;
                if (e.Data.GetData(DataFormats.FileDrop) is string[] files) FilesDropped?.Invoke(this, files);
            };
        }
    }

    public class DropInitiatedEventArgs(object dragged, object target) : EventArgs
    {
        public object DraggedItem => dragged;
        public object TargetItem => target;
    }

    public class ItemsControlDragDropBehavior : Behavior
    {
        public event EventHandler<DropInitiatedEventArgs>? DropInitiated;
        internal override void Attach(UIElement host)
        {
            var list = (ItemsControl)host;
            var (start, item) = (new Point(), (object?)null);
            object? ItemAt(object hit) => (list.ContainerFromElement((DependencyObject)hit) as FrameworkElement)?.DataContext;
            list.AllowDrop = true;
            list.PreviewMouseLeftButtonDown += (_, e) => (start, item) = (e.GetPosition(list), ItemAt(e.OriginalSource));
            list.PreviewMouseMove += (_, e) =>
            {
                if (item != null && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && (e.GetPosition(list) - start).Length > SystemParameters.MinimumHorizontalDragDistance)
                    DragDrop.DoDragDrop(list, new DataObject(GetType(), item), DragDropEffects.Move);
            };
            list.Drop += (_, e) =>
            {
                if (e.Data.GetData(GetType()) is { } dragged && ItemAt(e.OriginalSource) is { } target && target != dragged)
                    DropInitiated?.Invoke(this, new(dragged, target));
            };
        }
    }
}

namespace libthemes.Controls.Loaders
{
    public class LoadingIndicator : Decorator
    {
        public LoadingIndicator()
        {
            Child = new System.Windows.Shapes.Ellipse { Width = 16, Height = 16, Fill = System.Windows.Media.Brushes.White };
            Child.BeginAnimation(OpacityProperty, new DoubleAnimation(0.2, TimeSpan.FromSeconds(1)) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever });
        }
    }
}

namespace libthemes
{
    public static class TabExtensions
    {
        public static List<TabItem> GetTabItems(this DependencyObject element) =>
            LogicalTreeHelper.GetParent(element) is not { } parent ? [] : LogicalTreeHelper.GetChildren(parent).OfType<TabControl>().FirstOrDefault()?.Items.OfType<TabItem>().ToList() ?? parent.GetTabItems();
    }
}
