/*
 * Each zone trigger adds one to a card's InsideZoneCounter when the card's collider enters it and
 * subtracts one on exit. Overlapping zones therefore stack, and the card counts as inside while
 * any zone covers it.
 */
using UnityEngine;

namespace MG.Gettingaccesscard
{
    public class MmgGettingaccesscardZone : MonoBehaviour
    {
        MmgGettingaccesscardItem mmgGettingaccesscardItem;
        
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.TryGetComponent<MmgGettingaccesscardItem>(out mmgGettingaccesscardItem))
            {
                mmgGettingaccesscardItem.InsideZoneCounter++;
            }
            
        }
        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.TryGetComponent<MmgGettingaccesscardItem>(out mmgGettingaccesscardItem))
            {
                mmgGettingaccesscardItem.InsideZoneCounter--;
            }
            
        }
    }
}
