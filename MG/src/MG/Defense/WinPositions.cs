/*
 * Holds fixed lookup data in a ScriptableObject: a four-level table of DOTPOSITION pairs and a
 * table of integers, both filled in the constructor, with no methods that read or change them.
 * Combinations has three sets, each of five groups, each of four pairs. SkipCellIndexes has three
 * lists of five integers, the same top-level count. In every pair the first value is LEFT, RIGHT,
 * EQUAL or ALMOSTOREQUAL, and the second value is UP, DOWN or EQUAL.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MG.Defense
{
    /// <summary>
    /// Unity does not serialize nested generic lists, so an instance's contents come from running
    /// the constructor, not from values saved in an asset.
    /// </summary>
    public class WinPositions : ScriptableObject
    {
        /// <summary>
        /// Indexed as Combinations[set][group][slot][part], with set 0-2, group 0-4, slot 0-3 and
        /// part 0-1; for example, Combinations[0][2][1] is {ALMOSTOREQUAL, UP} and
        /// Combinations[1][2][0] is {LEFT, EQUAL}.
        /// </summary>
        public List<List<List<List<DOTPOSITION>>>> Combinations;

        /// <summary>
        /// Indexed as SkipCellIndexes[set][i], with set 0-2 and i 0-4; for example,
        /// SkipCellIndexes[1][2] is 46 and SkipCellIndexes[2][0] is 3.
        /// </summary>
        public List<List<int>> SkipCellIndexes;

        /// <summary>
        /// Each constructor call allocates new lists, so instances never share these tables, and
        /// editing one instance's public lists leaves other instances unchanged. Because both
        /// fields are public, either can still be replaced or mutated after construction.
        /// </summary>
        public WinPositions()
        {
            // Set 0 uses ALMOSTOREQUAL in part 0 but never uses EQUAL.
            Combinations = new List<List<List<List<DOTPOSITION>>>>()
            {
                new List<List<List<DOTPOSITION>>>()
                {
                    // Group 0 of set 0 has UP throughout, and only slot 2 differs, with RIGHT
                    // where the other slots have LEFT.
                    new List<List<DOTPOSITION>>()
                    {
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.UP
                        }
                    },


                    new List<List<DOTPOSITION>>()
                    {
                        new List<DOTPOSITION>()
                        {
                            // Group 1 of set 0 has RIGHT throughout, and only slot 2 differs, with
                            // UP where the other slots have DOWN.
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.DOWN
                        }
                    },

                    new List<List<DOTPOSITION>>()
                    {
                        new List<DOTPOSITION>()
                        {
                            // Group 2 of set 0 has no uniform part: part 0 runs RIGHT,
                            // ALMOSTOREQUAL, RIGHT, LEFT and part 1 runs UP, UP, DOWN, UP.
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.ALMOSTOREQUAL,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.UP
                        }
                    },

                    new List<List<DOTPOSITION>>()
                    {
                        new List<DOTPOSITION>()
                        {
                            // Group 3 of set 0 has LEFT throughout, with part 1 alternating UP and
                            // DOWN across the four slots.
                            DOTPOSITION.LEFT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.DOWN
                        }
                    },

                    new List<List<DOTPOSITION>>()
                    {
                        new List<DOTPOSITION>()
                        {
                            // Group 4 of set 0 has DOWN throughout, with part 0 running RIGHT,
                            // LEFT, ALMOSTOREQUAL, RIGHT.
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.ALMOSTOREQUAL,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.DOWN
                        }
                    }
                },

                new List<List<List<DOTPOSITION>>>()
                {
                    new List<List<DOTPOSITION>>()
                    {
                        // Set 1 is the only set that uses both ALMOSTOREQUAL and EQUAL, and the
                        // only set where EQUAL appears in part 1.
                        new List<DOTPOSITION>()
                        {
                            // Group 0 of set 1 is group 0 of set 0 with left and right swapped: UP
                            // throughout, with RIGHT in every slot except slot 2, which has LEFT.
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.UP
                        }
                    },

                    new List<List<DOTPOSITION>>()
                    {
                        new List<DOTPOSITION>()
                        {
                            // Group 1 of set 1 has DOWN throughout, with part 0 alternating RIGHT
                            // and LEFT.
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.DOWN
                        }
                    },

                    new List<List<DOTPOSITION>>()
                    {
                        new List<DOTPOSITION>()
                        {
                            // Group 2 of set 1 opens with {LEFT, EQUAL}, and its remaining slots
                            // are {ALMOSTOREQUAL, UP}, {LEFT, DOWN} and {LEFT, UP}.
                            DOTPOSITION.LEFT,
                            DOTPOSITION.EQUAL
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.ALMOSTOREQUAL,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.UP
                        }
                    },

                    new List<List<DOTPOSITION>>()
                    {
                        new List<DOTPOSITION>()
                        {
                            // Group 3 of set 1 has RIGHT throughout, with part 1 running UP, DOWN,
                            // UP, EQUAL.
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.EQUAL
                        }
                    },

                    new List<List<DOTPOSITION>>()
                    {
                        new List<DOTPOSITION>()
                        {
                            // Group 4 of set 1 has part 0 running LEFT, LEFT, ALMOSTOREQUAL, LEFT,
                            // and part 1 is DOWN in every slot except slot 1, which has UP.
                            DOTPOSITION.LEFT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.ALMOSTOREQUAL,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.DOWN
                        }
                    }
                },

                new List<List<List<DOTPOSITION>>>()
                {
                    new List<List<DOTPOSITION>>()
                    {
                        // Set 2 uses EQUAL, only in part 0, and never uses ALMOSTOREQUAL.
                        new List<DOTPOSITION>()
                        {
                            // Group 0 of set 2 has RIGHT throughout, with DOWN only in slot 2 and
                            // UP in every other slot.
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.UP
                        }
                    },

                    new List<List<DOTPOSITION>>()
                    {
                        new List<DOTPOSITION>()
                        {
                            // Group 1 of set 2 has part 0 running LEFT, EQUAL, RIGHT, LEFT, and
                            // part 1 is DOWN in every slot except slot 0, which has UP.
                            DOTPOSITION.LEFT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.EQUAL,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.DOWN
                        }
                    },

                    new List<List<DOTPOSITION>>()
                    {
                        new List<DOTPOSITION>()
                        {
                            // Group 2 of set 2 has DOWN throughout, with RIGHT in every slot
                            // except slot 2, which has LEFT.
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.DOWN
                        }
                    },

                    new List<List<DOTPOSITION>>()
                    {
                        new List<DOTPOSITION>()
                        {
                            // Group 3 of set 2 has UP throughout, with part 0 running RIGHT, LEFT,
                            // EQUAL, LEFT.
                            DOTPOSITION.RIGHT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.EQUAL,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.UP
                        }
                    },

                    new List<List<DOTPOSITION>>()
                    {
                        new List<DOTPOSITION>()
                        {
                            // Group 4 of set 2 has LEFT throughout, with part 1 running DOWN, UP,
                            // UP, DOWN.
                            DOTPOSITION.LEFT,
                            DOTPOSITION.DOWN
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.UP
                        },
                        new List<DOTPOSITION>()
                        {
                            DOTPOSITION.LEFT,
                            DOTPOSITION.DOWN
                        }
                    }
                }
            };

            // The target-typed new builds the outer List<List<int>> from three inner lists, the
            // same count as the top level of Combinations. This class itself reads neither table.
            SkipCellIndexes = new()
            {
                new List<int>()
                {
                    // The values keep this listed order rather than being sorted, and none repeats
                    // within its own list. The lists overlap, though: 70 is in lists 0 and 1, and
                    // 3 is in lists 0 and 2.
                    33,
                    27,
                    62,
                    3,
                    70,
                },
                new List<int>()
                {
                    23,
                    29,
                    46,
                    5,
                    70,
                },
                new List<int>()
                {
                    3,
                    61,
                    47,
                    18,
                    34,
                }
            };
        }
    }
}
