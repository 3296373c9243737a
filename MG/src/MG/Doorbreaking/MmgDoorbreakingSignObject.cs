/*
 * Detects contacts for one sign point, which belongs to a rotating object or to the stage's begin
 * or end sign object. It does this through 2D collisions with sign objects or drag objects whose
 * Sign differs. A link between two sign points marks the owning rotating object connected. It then
 * reports either the finish link or a link id to the stage, where the id is the higher of the two
 * owner ids. A drag object touching the sign connects at once if the owner is already linked;
 * otherwise it waits on the owner's ConnectionNotification. Exits undo the same steps and report
 * the matching disconnection.
 */
using System;
using UnityEngine;

namespace MG.Doorbreaking
{
    [RequireComponent(typeof(Collider2D))]
    public class MmgDoorbreakingSignObject : MonoBehaviour
    {
        [SerializeField] private Sign _sign;
        [SerializeField] private GameObject _highlighter;

        private Collider2D _collider;
        private MmgDoorbreakingStage _mgManager;
        private MmgDoorbreakingRotatingObject _rotationObject;
        private int _id;
        private bool _isFinish;
        
        public Sign Sign => _sign;

        public int Id => _id;

        public bool IsFinish => _isFinish;

        /// <summary>
        /// The defaults describe the begin sign object: no rotating object, id -1, not finish.
        /// Colliders start off, and the stage turns them on step by step.
        /// </summary>
        public void Init(MmgDoorbreakingStage mgManager, MmgDoorbreakingRotatingObject rotationObject = null, int id = -1, bool isFinish = false)
        {
            _collider = GetComponent<Collider2D>();
            _mgManager = mgManager;
            _rotationObject = rotationObject;
            _id = id;
            _isFinish = isFinish;
            SwitchCollider(false);
            _highlighter.SetActive(false);
        }

        public void SwitchCollider(bool newState)
        {
            _collider.enabled = newState;
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            var doorbreakingSign = collision.gameObject.GetComponent<MmgDoorbreakingSignObject>();
            // Contacts with a sign object of the same Sign fall through to the drag-object check.
            if (doorbreakingSign != null && doorbreakingSign.Sign != _sign)
            {
                _highlighter.SetActive(true);
                if (_rotationObject != null)
                    _rotationObject.SetConnected(true);
                if (_isFinish || doorbreakingSign.IsFinish)
                    _mgManager.NotifyAboutFinalConnection(true, transform, collision.transform);
                else
                    _mgManager.NotifyAboutNewConnection(Math.Max(_id, doorbreakingSign.Id), transform, collision.transform);
            }
            else
            {
                var dragObj = collision.gameObject.GetComponent<MmgDoorbreakingDragObject>();
                if (dragObj != null && dragObj.Sign != _sign)
                {
                    // A sign with no rotating object connects a drag object at once.
                    if (_rotationObject == null || _rotationObject.Connected)
                    {
                        Connect();
                    }
                    else
                    {
                        if (_rotationObject != null)
                            _rotationObject.ConnectionNotification = Connect;
                    }
                    
                    // The local function captures dragObj, so the deferred call still connects the
                    // same drag object.
                    void Connect()
                    {
                        _highlighter.SetActive(true);
                        dragObj.Connected = true;
                        dragObj.Highlighter.SetActive(true);
                        _mgManager.NotifyAboutNewDragConnection(dragObj.Id, dragObj.transform, transform);
                    }
                }
            }
        }

        private void OnCollisionExit2D(Collision2D collision)
        {
            var doorbreakingSign = collision.gameObject.GetComponent<MmgDoorbreakingSignObject>();
            if (doorbreakingSign != null && doorbreakingSign.Sign != _sign)
            {
                // Unlinking clears the owner's Connected flag, which also drops any drag object
                // waiting on it.
                if (_rotationObject != null)
                    _rotationObject.SetConnected(false);
                
                _highlighter.SetActive(false);
                if (_isFinish || doorbreakingSign.IsFinish)
                    _mgManager.NotifyAboutFinalConnection(false, transform, collision.transform);
                else
                    _mgManager.NotifyAboutDisconnection(Math.Max(_id, doorbreakingSign.Id));
            }
            else
            {
                var dragObj = collision.gameObject.GetComponent<MmgDoorbreakingDragObject>();
                if (dragObj != null && dragObj.Sign != _sign)
                {
                    if (_rotationObject != null)
                        _rotationObject.ConnectionNotification = null;
                    dragObj.Connected = false;
                    _highlighter.SetActive(false);
                    dragObj.Highlighter.SetActive(false);
                    _mgManager.NotifyAboutDragDisconnection(dragObj.Id);
                }
            }
        }
    }
}
