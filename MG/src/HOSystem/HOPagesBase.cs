using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    /// <summary>
    /// Base for page layouts. Init is guarded by isInited in subclasses so Awake and an earlier
    /// manual call do not register listeners twice.
    /// </summary>
    public abstract class HOPagesBase : MonoBehaviour
    {
        /// <summary>
        /// Game objects on each pages point.
        /// </summary>
        public Dictionary<Page, List<Transform>> GameObjectsOnPages;

        [System.Serializable]
        public class Page
        {
            public GameObject[] PageGameObjects;
        }

        protected int currentPageNumber;

        protected bool isInited;

        void Awake()
        {
            Init();
        }

        public virtual void Init()
        {

        }

        /// <summary>
        /// Updates the visible of pages.
        /// </summary>
        /// <param name="isWithAnimation">If set to <c>true</c> is with animation.</param>
        protected virtual void UpdatePage(bool isWithAnimation)
        {
            HOManager.UpdateInputs();
            HOManager.UpdateLockedTaskIndication();
        }

        /// <summary>
        /// Gets the hint positions for objects.
        /// </summary>
        /// <returns>The hint positions for objects.</returns>
        public virtual List<List<GameObject>> GetHintPositionsForObjects(List<GameObject> findObjects)
        {
            return null;
        }

        /// <summary>
        /// Each inner list becomes one hint action that does not reset earlier hints; a null result
        /// from GetHintPositionsForObjects yields an empty list.
        /// </summary>
        public List<UniversalHOHintAction> GetHintActionsForObjects(List<GameObject> findObjects)
        {
            List<UniversalHOHintAction> actions = new List<UniversalHOHintAction>();

            List<List<GameObject>> gameObjectsForHint = GetHintPositionsForObjects(findObjects);
            if (gameObjectsForHint == null)
            {
                return actions;
            }

            for (int i = 0; i < gameObjectsForHint.Count; i++)
            {
                UniversalHOHintAction action = new UniversalHOHintAction();
                action.GameObjectsForHint = gameObjectsForHint[i];
                action.IsResetHint = false;
                actions.Add(action);
            }
            return actions;
        }

        /// <summary>
        /// Determines whether any of object is on cells of <paramref name="page"/>.
        /// </summary>
        /// <returns><c>true</c> if any of object is on cells of <paramref name="page"/>; otherwise, <c>false</c>.</returns>
        /// <param name="page">Page.</param>
        /// <param name="gameObjects">Game objects.</param>
        public bool IsPageHasAnyOfObject(Page page, List<GameObject> gameObjects)
        {
            // Throws if the page was not registered in Init; objects are matched by their
            // transform, so a child of a page object counts as on that page.
            List<Transform> cells = GameObjectsOnPages[page];
            bool isFind = false;
            for (int i = 0; i < cells.Count; i++)
            {
                for (int j = 0; j < gameObjects.Count; j++)
                {
                    if (cells[i] == gameObjects[j].transform)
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

        /// <summary>
        /// Determines whether any page has any of objects.
        /// </summary>
        /// <returns><c>true</c> if any page has any of objects; otherwise, <c>false</c>.</returns>
        /// <param name="gameObjects">Game objects.</param>
        public virtual bool IsAnyPageHasAnyOfObject(List<GameObject> gameObjects)
        {
            return false;
        }

        /// <summary>
        /// Determines whether current page has any of objects.
        /// </summary>
        /// <returns><c>true</c> if current page has any of objects; otherwise, <c>false</c>.</returns>
        /// <param name="gameObjects">Game objects.</param>
        public virtual bool IsCurrentPageHasAnyOfObject(List<GameObject> gameObjects)
        {
            return false;
        }
    }
}
