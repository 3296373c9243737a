using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Crest
{
    /// <summary>
    /// Init fetches this component with GetComponent, so requiring it keeps Peh from being null.
    /// </summary>
    [RequireComponent(typeof(PointerEnterHandler))]
    public class MgCrestPuzzle : MonoBehaviour, IPointerDownHandler
    {
        //Part that describes both current and corresponding default state of the puzzle element
        private int _type; //Category of a puzzle for swapping, if that makes sense
        private int _id; //Id of a puzzle, unique per category
        private PointerEnterHandler _peh;
        private MgCrestStage _mgManager;

        public int Type => _type;
        public int Id => _id;
        public PointerEnterHandler Peh => _peh;

        public void Init(int type, int id, MgCrestStage mgManager)
        {
            _type = type;
            _id = id;
            _peh = GetComponent<PointerEnterHandler>();
            _mgManager = mgManager;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Clicks that arrive before Init do nothing, because the manager is still null.
            if (_mgManager != null)
                _mgManager.OnPuzzleClick(this);
        }
    }
}
