/*
 * Cheat-panel page that holds serialized Button references, one per field named after a keyboard
 * key or combination, from _f1 through _f12 to _tilde. All thirty-one are set in the Unity
 * inspector, and the class declares no methods.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Cheater
{
    public class CheaterTabsPageHotkeys : ACheaterTabsPageBase
    {
        [SerializeField]
        private Button _f1;
        [SerializeField]
        private Button _f2;
        [SerializeField]
        private Button _f3;
        [SerializeField]
        private Button _f4;
        [SerializeField]
        private Button _f5;
        [SerializeField]
        private Button _f6;
        [SerializeField]
        private Button _f7;
        [SerializeField]
        private Button _f8;
        [SerializeField]
        private Button _f9;
        [SerializeField]
        private Button _f10;
        [SerializeField]
        private Button _f11;
        [SerializeField]
        private Button _f12;
        [SerializeField]
        private Button _x;
        [SerializeField]
        private Button _numpadMultiply;
        [SerializeField]
        private Button _numpadDivide;
        [SerializeField]
        private Button _insert;
        [SerializeField]
        private Button _u;
        [SerializeField]
        private Button _t;
        [SerializeField]
        private Button _i;
        [SerializeField]
        private Button _v;
        [SerializeField]
        private Button _s;
        [SerializeField]
        private Button _h;
        [SerializeField]
        private Button _space;
        [SerializeField]
        private Button _altEnter;
        [SerializeField]
        private Button _tab;
        /// <summary>
        /// Digit keys use an underscore prefix because a C# identifier cannot begin with a digit.
        /// </summary>
        [SerializeField]
        private Button _3;
        [SerializeField]
        private Button _4;
        [SerializeField]
        private Button _5;
        [SerializeField]
        private Button _6;
        [SerializeField]
        private Button _7;
        [SerializeField]
        private Button _tilde;

    }
}
