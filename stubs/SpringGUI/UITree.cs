// Stand-in for the SpringGUI tree control (UITree): builds node objects for a list of paths or a UITreeData tree.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace SpringGUI
{
    public class UITree : MonoBehaviour
    {
        public Slider process;

        private readonly List<GameObject> nodeObjects = new List<GameObject>();
        private readonly List<UITreeNode> leaves = new List<UITreeNode>();
        private UITreeNode selected;
        private KeyCode previousKey;
        private KeyCode nextKey;

        private void Awake()
        {
            if (process == null)
            {
                GameObject go = new GameObject("Progress");
                go.transform.SetParent(transform, false);
                process = go.AddComponent<Slider>();
            }
        }

        // Folder nodes for each distinct folder of the paths (relative to root), in first-seen order;
        // a leaf per item whose state is the item's index.
        public void PopulateList(List<string> items, Action<UITreeNode, bool> callback, string root)
        {
            UITreeData top = new UITreeData("", new List<UITreeData>(), 0);
            Dictionary<string, UITreeData> folders = new Dictionary<string, UITreeData>();
            for (int i = 0; i < items.Count; i++)
            {
                string path = string.IsNullOrEmpty(root) ? items[i] : Path.GetRelativePath(root, items[i]);
                string[] parts = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                UITreeData parent = top;
                string key = "";
                for (int p = 0; p < parts.Length - 1; p++)
                {
                    key += parts[p] + "/";
                    if (!folders.TryGetValue(key, out UITreeData folder))
                    {
                        folder = new UITreeData(parts[p], new List<UITreeData>(), p + 1);
                        folders.Add(key, folder);
                        parent.AddChild(folder);
                    }
                    parent = folder;
                }
                parent.AddChild(new UITreeData(parts[parts.Length - 1], i.ToString(), parts.Length));
            }
            Inject(top, 0, callback);
        }

        // Nodes for data's children, recursively, in display order; data itself is not shown.
        public void Inject(UITreeData data, int layer, Action<UITreeNode, bool> callback)
        {
            foreach (GameObject go in nodeObjects)
            {
                // Destroy takes effect at the end of the frame: hide the old nodes now.
                go.SetActive(false);
                Destroy(go);
            }
            nodeObjects.Clear();
            leaves.Clear();
            selected = null;
            AddNodes(data, layer, callback);
        }

        public void SetKey(KeyCode previous, KeyCode next)
        {
            previousKey = previous;
            nextKey = next;
        }

        private void AddNodes(UITreeData data, int layer, Action<UITreeNode, bool> callback)
        {
            foreach (UITreeData child in data.ChildNodes)
            {
                UITreeNode node = UITreeNode.Create(this, child, layer, callback);
                nodeObjects.Add(node.gameObject);
                if (node.IsLeaf)
                {
                    leaves.Add(node);
                }
                AddNodes(child, layer + 1, callback);
            }
        }

        internal void Click(UITreeNode node)
        {
            selected = node;
            node.callback(node, false);
        }

        private void Update()
        {
            int step = Input.GetKeyDown(nextKey) ? 1 : Input.GetKeyDown(previousKey) ? -1 : 0;
            // With no selection IndexOf gives -1, so next goes to the first leaf; there is no wrapping.
            int i = leaves.IndexOf(selected) + step;
            if (step != 0 && i >= 0 && i < leaves.Count)
            {
                Click(leaves[i]);
            }
        }
    }
}
