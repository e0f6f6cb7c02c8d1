// Stand-in for the SpringGUI tree control (UITreeData): a named tree entry with a state string and children.
using System.Collections.Generic;

namespace SpringGUI
{
    public class UITreeData
    {
        public string Name;
        public string state;
        public int Layer;
        public List<UITreeData> ChildNodes;

        // A group: its state is an empty JSON object.
        public UITreeData(string name, List<UITreeData> children, int layer)
        {
            Name = name;
            ChildNodes = children;
            Layer = layer;
            state = "{}";
        }

        public UITreeData(string name, string state, int layer)
        {
            Name = name;
            this.state = state;
            Layer = layer;
            ChildNodes = new List<UITreeData>();
        }

        public void AddChild(UITreeData child)
        {
            ChildNodes.Add(child);
        }
    }
}
