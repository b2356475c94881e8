/*
 * Tests TreeNodeViewModel child handling: adding at the end or front, inserting siblings before or
 * after a node, removal, visual indexes and subtree enumeration. Parent links are expected to
 * follow every change.
 */
using Common.WPF.Controls.TreeList;
using Xunit;

namespace Common.Tests
{
    public class TreeNodeTests
    {
        private class Node : TreeNodeViewModel<Node>
        {
            public string Name { get; set; }
        }

        [Fact]
        public void InsertRemoveAndVisualIndex()
        {
            var root = new Node { Name = "root" };
            var a = new Node { Name = "a" };
            var c = new Node { Name = "c" };
            root.AddChild(a);
            root.AddChild(c);
            root.AddChildFirst(new Node { Name = "first" });
            // InsertTo with true puts the new node right after a as a sibling; with false it goes
            // right before a.
            a.InsertTo(new Node { Name = "b" }, true);
            a.InsertTo(new Node { Name = "before a" }, false);

            Assert.Equal(new[] { "first", "before a", "a", "b", "c" }, Names(root));
            Assert.Same(root, c.Parent);
            // VisualIndex is the position among the parent's children: first = 0, "before a" = 1,
            // a = 2.
            Assert.Equal(2, a.VisualIndex);
            Assert.Same(c, root.GetChildByVisualIndex(c.VisualIndex));
            // The root has no parent, so its index is -1.
            Assert.Equal(-1, root.VisualIndex);

            root.RemoveChild(a);
            // Removing through the Nodes collection clears Parent just as RemoveChild does.
            root.Nodes.Remove(c);
            Assert.Null(a.Parent);
            Assert.Null(c.Parent);
            Assert.Equal(new[] { "first", "before a", "b" }, Names(root));
        }

        [Fact]
        public void AllChildrenDirectOrWholeSubtreeAndMovedNodeLeavesOldParent()
        {
            var root = new Node { Name = "root" };
            var category = new Node { Name = "category" };
            var item = new Node { Name = "item" };
            root.AddChild(category);
            category.AddChild(item);
            root.AddChild(new Node { Name = "last" });

            // false gives only direct children; true walks the whole subtree depth first, putting
            // "item" under "category" before "last".
            Assert.Equal(new[] { "category", "last" }, Names(root.GetAllChildren(false)));
            Assert.Equal(new[] { "category", "item", "last" }, Names(root.GetAllChildren(true)));

            var other = new Node();
            // Adding item to another parent detaches it from category, leaving category with no
            // children.
            other.AddChild(item);
            Assert.Equal(0, category.ChildrenCount);
            Assert.Same(other, item.Parent);
        }

        private static string[] Names(Node node) => Names(node.Children);

        private static string[] Names(System.Collections.Generic.IEnumerable<Node> nodes)
        {
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(nodes, x => x.Name));
        }
    }
}
