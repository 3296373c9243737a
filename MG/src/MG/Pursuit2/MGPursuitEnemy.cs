/*
 * Drives one enemy on the tile grid. Init places it on its tile, or hides it when X is −1.
 * UpdatUnavalibleTiles stores the map that Move passes to the calculator, so it must be called
 * before Move. Move asks the calculator for BFS paths from the current cell, picks one, cuts it to
 * at most two steps and starts MoveCoroutine. Move returns the new cell right away, or (−1, −1) if
 * the path crosses a Hole. MoveCoroutine animates one step at a time through tween callbacks, and
 * on a Hole it raises OnFall and fades the enemy out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.Pursuit2
{
    public class MgPursuitEnemy : MonoBehaviour
    {
        /// <summary>
        /// Raised when the tween onto a Hole tile completes, before the fade-out starts.
        /// </summary>
        public Action<MgPursuitEnemy> OnFall;
    
        private Position _position;
        private int[][] _map;

        private MgPursuitTile[][] _tilesMap;
        private MgPursuitTilesCalculator _calculator;

        /// <summary>
        /// Инициализация позиции врага и присвоение полей
        /// </summary>
        public void Init(Position position, MgPursuitTile[][] tilesMap, MgPursuitTilesCalculator calculator)
        {
            _position = position;
            _tilesMap = tilesMap;
            _calculator = calculator;
            // An X of −1 marks an absent enemy, which is kept inactive.
            if (this._position.X == -1)
            {
                this.gameObject.SetActive(false);
            }
            else
            {
                this.gameObject.SetActive(true);
                this.transform.position = tilesMap[position.X][position.Y].transform.position;
            }
        }
        /// <summary>
        /// Влечбо массив по которому можно двигаться из решетки
        /// </summary>
        public void UpdatUnavalibleTiles(int[][] map)
        {
            _map = map;
        }
        /// <summary>
        /// определяет какие тайлы собрать в путь
        /// </summary>
        public Position Move(float time, Position newPosition)
        {
            List<Position> startBoard = new List<Position>();
            startBoard.Add(_position);
            List<Position> temp = startBoard;
            // Each returned path starts with the current cell at index 0, and its last element is
            // treated as where the path ends.
            List<List<Position>>  allPosibleWay= _calculator.GetWayBFS(temp, 4, _map);
            // Starting mindist at 100 means a path scoring 100 or more is never chosen by
            // distance, and minIter then stays 0.
            int mindist = 100;
            int minIter = 0;
            for (int i = 0; i < allPosibleWay.Count; ++i)
            {
                List<Position> newWay = allPosibleWay[i];
                if (allPosibleWay[i].Count >= 2)
                {

                    Position newPos = allPosibleWay[i][allPosibleWay[i].Count - 1];
                    // The score is |dx| plus |dy| capped by the best score so far. With end (3,5),
                    // target (1,1) and mindist 100 the score is 2 + 4 = 6, but with mindist 3 it
                    // would be 2 + 3 = 5.
                    int dist = Math.Abs(newPos.X - newPosition.X) + Math.Min(mindist, Math.Abs(newPos.Y - newPosition.Y));
                    
                    bool isFindWay = false;
                    //Убегать от игрока или преследовать
                    if ((_position.X <= newPosition.X && newPos.X <= newPosition.X && _position.Y <= newPosition.Y && newPos.Y <= newPosition.Y) 
                        || (_position.X >= newPosition.X && newPos.X >= newPosition.X && _position.Y >= newPosition.Y && newPos.Y >= newPosition.Y))
                    {
                        // Only the first three cells are checked, and index 0 is the enemy's
                        // current cell.
                        int size = newWay.Count < 3 ? newWay.Count : 3;

                        //Слишком короткий путь погонится в яму
                        for (int j = 0; j < size; ++j)
                        {
                            if (_tilesMap[newWay[j].X][newWay[j].Y].Type == (int)Types.Hole)
                            {
                                isFindWay = true;
                                minIter = i;
                                break;
                            }
                        }
                        

                    }
                    
                    // The first qualifying path that meets a Hole wins at once, and the scan
                    // stops.
                    if (isFindWay)
                    {
                        break;
                    }
                    
                    if (mindist > dist)
                    {
                        mindist = dist;
                        minIter = i;
                    }
                }
            }

            // When there is no path, or the chosen path has fewer than two cells, the enemy stays
            // where it is.
            if (allPosibleWay.Count == 0 || allPosibleWay[minIter].Count < 2)
            {
                return _position;
            }
            List<Position> way = allPosibleWay[minIter];
            // This changes the list the calculator returned: the start cell is dropped and at most
            // two steps are kept.
            way.RemoveAt(0);
            while (way.Count > 2)
            {
                way.RemoveAt(way.Count - 1);
            }
            // Each step gets half of time, so two steps fill it. For time 1 each step takes 0.5 s.
            StartCoroutine(MoveCoroutine(way, time / 2, 0));

            // The result is decided before the animation runs, and any Hole on the kept steps
            // yields (−1, −1).
            for (int i = 0; i < way.Count; ++i)
            {
                if (_tilesMap[way[i].X][way[i].Y].Type == (int)Types.Hole)
                {
                      return new Position(-1, -1);
                }
            }

            return way[way.Count - 1];
        }
        /// <summary>
        /// Движение врага небольшие перемещения отдельных тайлов.
        /// </summary>
        private IEnumerator MoveCoroutine(List<Position> way, float time, int iteration = 0)
        {
            if (iteration >= way.Count)
            {
                yield break;
            }

            Position pos = way[iteration];
            // _position moves to each step as its tween begins, not when it ends.
            _position = pos;
            MgPursuitTile newTile = _tilesMap[pos.X][pos.Y];
            gameObject.transform.DOLocalMove(newTile.transform.localPosition, time).SetEase(Ease.Linear).OnComplete(() =>
            {
                if (newTile.Type == (int)Types.Hole)
                {
                    OnFall?.Invoke(this);  
                    gameObject.GetComponent<CanvasGroup>().DOFade(0, 0.2f).OnComplete(() =>
                    {
                        gameObject.SetActive(false);
                    });
                
                }
                else
                {
                    // The next step starts only when the current tween completes, which keeps
                    // steps in order; a Hole ends the chain.
                    StartCoroutine(MoveCoroutine(way, time, iteration + 1));
                }
            });
            // The coroutine itself ends after one frame, because the sequencing lives in the tween
            // callbacks.
            yield return null;
        }

    }
}
