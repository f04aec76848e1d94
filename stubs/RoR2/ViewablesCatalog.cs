// Stand-in for RoR2 (absent here): ViewablesCatalog, the tree of "new/viewed" markers for unlockable things in menus.
using System.Collections.Generic;

namespace RoR2
{
    public static partial class ViewablesCatalog
    {
        public partial class Node
        {
            public readonly string name;
            public readonly bool isFolder;
            public Node parent { get; private set; }
            public readonly List<Node> children = new List<Node>();

            public Node(string name, bool isFolder, Node parent = null)
            {
                this.name = name;
                this.isFolder = isFolder;
                this.parent = parent;
                parent?.children.Add(this);
            }

            public string fullName => parent == null ? name : parent.fullName + "/" + name;
        }
    }
}
