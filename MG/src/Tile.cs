/*
 * A board grid cell that stores its coordinates and passes pointer down, enter and up to its board
 * as click, drag and release. Init must run before any pointer event, since the board reference
 * starts out null.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Tile : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerUpHandler
{
    public int XIndex
    {
        get;
        set;
    }

    public int YIndex
    {
        get;
        set;
    }

    private Board _setBoard;

    public void Init(int x, int y, Board board)
    {
        XIndex = x;
        YIndex = y;
        _setBoard = board;
    }

    public void  OnPointerDown(PointerEventData eventData)
    {
        _setBoard.ClickTile(this);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _setBoard.DragToTile(this);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        _setBoard.ReleaseTile();
    }
}
