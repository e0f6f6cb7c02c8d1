// Stand-in for the SpringGUI tree control (UITreeNode): one node object of a UITree, with its label, icons and data.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SpringGUI
{
    public class UITreeNode : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
    {
        public Text text;
        public Image togImg;
        public Image icon1;
        public Image icon2;
        public Sprite missIcon;
        public Sprite animIcon;
        public Sprite soundIcon;
        public Sprite textIcon;
        public UITreeData treeData;
        public int layer;

        internal UITree tree;
        internal Action<UITreeNode, bool> callback;

        private static readonly Sprite missSprite = Blank("missIcon");
        private static readonly Sprite animSprite = Blank("animIcon");
        private static readonly Sprite soundSprite = Blank("soundIcon");
        private static readonly Sprite textSprite = Blank("textIcon");

        internal bool IsLeaf => treeData.ChildNodes.Count == 0;

        // Hover and click reach the callback for leaves only.
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (IsLeaf)
            {
                callback(this, true);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsLeaf)
            {
                tree.Click(this);
            }
        }

        internal static UITreeNode Create(UITree tree, UITreeData data, int layer, Action<UITreeNode, bool> callback)
        {
            string label = data.Name ?? "";
            GameObject go = new GameObject(label);
            go.transform.SetParent(tree.transform, false);
            UITreeNode node = go.AddComponent<UITreeNode>();
            node.tree = tree;
            node.treeData = data;
            node.layer = layer;
            node.callback = callback;
            node.text = Child<Text>(go, "Label", true);
            node.text.text = label;
            node.togImg = Child<Image>(go, "TogImg", false);
            node.icon1 = Child<Image>(go, "Icon1", false);
            node.icon2 = Child<Image>(go, "Icon2", false);
            node.missIcon = missSprite;
            node.animIcon = animSprite;
            node.soundIcon = soundSprite;
            node.textIcon = textSprite;
            return node;
        }

        private static T Child<T>(GameObject parent, string name, bool active) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.SetActive(active);
            return go.AddComponent<T>();
        }

        // A blank placeholder sprite, shared by all nodes.
        private static Sprite Blank(string name)
        {
            Sprite sprite = Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = name;
            return sprite;
        }
    }
}
