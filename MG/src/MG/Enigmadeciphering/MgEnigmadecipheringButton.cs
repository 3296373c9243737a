/*
 * Inspector data a push button passes to the stage on click: the direction its wire travels, the
 * first cell in its path, and how many cells it can reach.
 */
using UnityEngine;


namespace MG.Enigmadeciphering
{
	public class MgEnigmadecipheringButton : MonoBehaviour
	{
		[SerializeField] private MovementType _movementType;
		[SerializeField] private int _adjacentCellIndex;
	    [SerializeField] private int _length;
	    
	    public MovementType MovementType
	    {
		    get => _movementType;
		    private set => _movementType = value;
	    }

	    public int AdjacentCellIndex
	    {
		    get => _adjacentCellIndex;
		    private set => _adjacentCellIndex = value;
	    }

	    public int Length
	    {
		    get => _length;
		    private set => _length = value;
	    }
	}
}
