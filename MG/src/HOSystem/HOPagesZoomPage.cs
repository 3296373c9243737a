/*
 * One node of the zoom tree: a size, its own objects, an optional button and a 2D grid of child
 * nodes. It derives from Odin's SerializedMonoBehaviour, which can serialize the ChildPages
 * multidimensional array. Init recursively hands every node its (row, column) path and wires its
 * button to the owner. The activation and search helpers recurse through the grid.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace HOSystem
{
    public class HOPagesZoomPage : SerializedMonoBehaviour
    {
        /// <summary>
        /// HOPagesZoom divides the main page's size by these values to get the zoom scale.
        /// </summary>
        public float Width = 100f;
        public float Height = 100f;

        public GameObject[] GameObjects = new GameObject[0];
        /// <summary>
        /// Init fills this with every object under GameObjects, descendants included. Searches use
        /// this list.
        /// </summary>
        private List<GameObject> _gameObjectsOnPage = new List<GameObject>();

        public GameObject Button;
        /// <summary>
        /// When null, the node is a leaf: RowCount and ColumnCount return 0, so every grid loop is
        /// skipped.
        /// </summary>
        public HOPagesZoomPage[,] ChildPages;

        private HOPagesZoom _hOPagesZoom;

        public int RowCount
        {
            get
            {
                if (ChildPages == null) return 0;
                return ChildPages.GetLength(0);
            }
        }

        public int ColumnCount
        {
            get
            {
                if (ChildPages == null) return 0;
                return ChildPages.GetLength(1);
            }
        }

        /// <summary>
        /// ids is this node's path. The main page is called without it and gets an empty list.
        /// </summary>
        public void Init(HOPagesZoom hOPagesZoom, List<int> ids = null)
        {
            _hOPagesZoom = hOPagesZoom;

            if (ids == null)
            {
                ids = new List<int>();
            }

            if (Button != null)
            {
                var button = Button.GetComponent<OnClickExecuteUnityEvent>();
                if (button == null)
                {
                    button = Button.AddComponent<OnClickExecuteUnityEvent>();
                }
                button.ExecutedUnityEvent.AddListener(() =>
                {
                    // The closure keeps this node's own list. Children get fresh copies, so row 1,
                    // column 2 of the main page gets [1,2] and its child at (0,0) gets [1,2,0,0].
                    _hOPagesZoom.OnClickPageButton(ids);
                });
            }

            for (int i = 0; i < RowCount; i++)
            {
                for (int j = 0; j < ColumnCount; j++)
                {
                    List<int> l = new List<int>(ids);
                    l.Add(i);
                    l.Add(j);
                    ChildPages[i, j].Init(hOPagesZoom, l);
                }
            }

            foreach (var item in GameObjects)
            {
                // Objects that are inactive during Init are recorded as being on this page too.
                Transform[] tss = item.GetComponentsInChildren<Transform>(true);
                for (int j = 0; j < tss.Length; j++)
                {
                    _gameObjectsOnPage.Add(tss[j].gameObject);
                }
            }
        }

        /// <summary>
        /// Only the root objects in GameObjects are toggled. Their descendants follow through the
        /// hierarchy.
        /// </summary>
        public void GameObjectsSetActive(bool isActive)
        {
            foreach (var item in GameObjects)
            {
                item.SetActive(isActive);
            }
        }

        public void GameObjectsSetActiveWithChildPages(bool isActive)
        {
            GameObjectsSetActive(isActive);
            for (int i = 0; i < RowCount; i++)
            {
                for (int j = 0; j < ColumnCount; j++)
                {
                    ChildPages[i, j].GameObjectsSetActiveWithChildPages(isActive);
                }
            }
        }

        public void ButtonSetActive(bool isActive)
        {
            if (Button != null)
            {
                Button.SetActive(isActive);
            }
        }

        public void ButtonSetActiveWithChildPages(bool isActive)
        {
            ButtonSetActive(isActive);
            for (int i = 0; i < RowCount; i++)
            {
                for (int j = 0; j < ColumnCount; j++)
                {
                    ChildPages[i, j].ButtonSetActiveWithChildPages(isActive);
                }
            }
        }

        /// <summary>
        /// True if this node's own objects or any descendant node's objects contain any of the
        /// given objects. Matches are found with the == comparison on GameObject.
        /// </summary>
        public bool IsPageHasAnyOfObject(List<GameObject> gameObjects)
        {
            bool isFind = false;
            for (int i = 0; i < _gameObjectsOnPage.Count; i++)
            {
                for (int j = 0; j < gameObjects.Count; j++)
                {
                    if (_gameObjectsOnPage[i] == gameObjects[j])
                    {
                        isFind = true;
                        break;
                    }
                }

                if (isFind)
                {
                    break;
                }
            }

            // Child nodes are searched recursively, so a match anywhere in the subtree counts.
            for (int i = 0; i < RowCount; i++)
            {
                for (int j = 0; j < ColumnCount; j++)
                {
                    if (ChildPages[i, j].IsPageHasAnyOfObject(gameObjects))
                    {
                        isFind = true;
                        break;
                    }
                }

                if (isFind)
                {
                    break;
                }
            }
            return isFind;
        }

    }
}
