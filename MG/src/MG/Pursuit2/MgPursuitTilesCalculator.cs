/*
 * Finds reachable cells on a grid with six neighbours per cell, using the tile type map from Init
 * and the board's bounds. GetWayBFS runs a breadth-first walk from the first entry of the list it
 * is given. It appends every cell it enters to that same list and returns the routes where its
 * branches stopped. GetVisibleTiles uses the appended list as its result.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MG.Pursuit2
{
    public class MgPursuitTilesCalculator : MonoBehaviour
    {
        private int[][] _map;
        private MgPursuitBoard _board;

        public void Init(int[][] map, MgPursuitBoard board)
        {
            _map = map;
            _board = board;
        }

        public List<Position> GetVisibleTiles(Position position)
        {
            List<Position> startPosition = new List<Position>();
            startPosition.Add(position);
            // The search's return value is ignored; the result is what the search appended, which
            // holds the start cell twice because it is appended again when expanded.
            GetWayBFS(startPosition, 4);
            return startPosition;
        }

        /// <summary>
        /// Each Request's Way is the route up to, but not including, its Position. A dequeued cell
        /// past the step limit or already visited just ends its route. A type 1 cell is recorded in
        /// the list and ends its route without being entered. For the player, a type 2 cell is
        /// added to its route and ends it. Visited is checked when a cell leaves the queue, so a
        /// cell can be queued several times but is expanded only once.
        /// </summary>
        public List<List<Position>> GetWayBFS(List<Position> position, int maxIterations, int[][] map = null, bool isPlayer = false)
        {
            if (map == null)
            {
                map = _map;
            }
            List<List<Position>> ways = new List<List<Position>>();
            List<Position> wasVisited = new List<Position>();
            List<Request> queue = new List<Request>();
            queue.Add(new Request(position[0], 0, new List<Position>()));
            while (queue.Count != 0)
            {
                var unit = queue[0];
                if (unit.Iteration >= maxIterations || wasVisited.Contains(unit.Position))
                {
                    ways.Add(unit.Way);
                    queue.RemoveAt(0);
                    continue;
                }
                if (map[unit.Position.X][unit.Position.Y] == 1)
                {
                    ways.Add(unit.Way);
                    wasVisited.Add(unit.Position);
                    position.Add(unit.Position);
                    queue.RemoveAt(0);
                    continue;
                }
                if (isPlayer && map[unit.Position.X][unit.Position.Y] == 2)
                {
                    unit.Way.Add(unit.Position);
                    ways.Add(unit.Way);
                    wasVisited.Add(unit.Position);
                    queue.RemoveAt(0);
                    continue;
                }
                wasVisited.Add(unit.Position);
                position.Add(unit.Position);
                List<Position> nearbyPosition = GetAllNearby(unit.Position);

                for (int i = 0; i < nearbyPosition.Count; i++)
                {
                    List<Position> newWay = new List<Position>();
                    newWay.AddRange(unit.Way);
                    newWay.Add(unit.Position);
                    queue.Add(new Request(nearbyPosition[i], unit.Iteration + 1, newWay));
                }
            }
            return ways;
        }

        /// <summary>
        /// The row shift depends on whether the column is odd: (3,2) gives (2,2), (2,3), (3,1),
        /// (3,3), (4,2), (4,3), and (2,2) gives (1,1), (1,2), (2,1), (2,3), (3,1), (3,2), minus any
        /// outside the board.
        /// </summary>
        public List<Position> GetAllNearby(Position position)
        {
            List<Position> resultPositions = new List<Position>();
            for (int i = position.X - 1; i < position.X + 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    int zoomedJ;
                    if (position.X % 2 == 1)
                    {
                        zoomedJ = j;
                        if (i == position.X && j == 0) zoomedJ--;
                    }
                    else
                    {
                        zoomedJ = j - 1;
                        if (i == position.X && j == 1) zoomedJ++;
                    }
                    Position nextPosition = new Position(i, position.Y + zoomedJ);
                    if (nextPosition.X < _board.ColumnsCount && nextPosition.X >= 0 && nextPosition.Y < _board.RowsCount && nextPosition.Y >= 0)
                    {
                        resultPositions.Add(nextPosition);
                    }
                }
            }
            return resultPositions;
        }

        public class Request
        {
            public Position Position;
            public int Iteration;
            public List<Position> Way;

            public Request(Position position, int iteration, List<Position> way)
            {
                Position = position;
                Iteration = iteration;
                Way = way;
            }
        }
    }
}
