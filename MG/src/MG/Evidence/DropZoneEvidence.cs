/*
 * Lights a drop zone to show whether it holds the right evidence, by asking the owning
 * MmgEvidenceStage; either light may be unset and is then skipped.
 */
using UnityEngine;

namespace MG.Evidence
{
    public class DropZoneEvidence : DropZoneBase
    {
        [SerializeField]
        private GameObject _currectLight;
        [SerializeField]
        private GameObject _wrongLight;

        private MmgEvidenceStage _mmgEvidenceStage;

        public void Init(MmgEvidenceStage mmgEvidenceStage)
        {
            _mmgEvidenceStage = mmgEvidenceStage;
            if (_currectLight != null)
            {
                _currectLight.SetActive(false);
            }
            if (_wrongLight != null)
            {
                _wrongLight.SetActive(false);
            }
        }
        public void UpdateState()
        {
            // A free zone turns both lights off; a zone missing from the stage's list never counts
            // as free or correct, so it shows its wrong light.
            if (_mmgEvidenceStage.IsDragZoneFree(this))
            {
                if (_currectLight != null)
                {
                    _currectLight.SetActive(false);
                }
                if (_wrongLight != null)
                {
                    _wrongLight.SetActive(false);
                }

                return;
            }
            
            
            bool isCorrect = _mmgEvidenceStage.IsDragZoneHaveCorrectObject(this);
            if (_currectLight != null)
            {
                _currectLight.SetActive(isCorrect);
            }
            if (_wrongLight != null)
            {
                _wrongLight.SetActive(!isCorrect);
            }
        }
    }
}
