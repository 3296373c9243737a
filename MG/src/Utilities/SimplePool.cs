/*
 * Recycles components by keeping released ones in a stack and calling the supplied factory only
 * when the stack is empty. Items handed out by Pop are activated, and items stored by Push are
 * deactivated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utilities
{
    public class SimplePool<T> where T : Component
    {
        private Func<T> _createNewFunc;
        private Stack<T> _items;

        public SimplePool(Func<T> createNewFunc)
        {
            _createNewFunc = createNewFunc;
            _items = new Stack<T>();
        }

        public void Push(T item)
        {
            item.gameObject.SetActive(false);
            _items.Push(item);
        }

        public T Pop()
        {
            // The stack is LIFO, so the most recently pushed item is reused first. A freshly
            // created item is activated the same way as a reused one.
            if (!_items.TryPop(out var item))
            {
                item = _createNewFunc.Invoke();
            }

            item.gameObject.SetActive(true);
            return item;
        }

        public void Clear() 
        {
            while (_items.TryPop(out var item))
            {
                UnityEngine.Object.Destroy(item);
            }
        }
    }
}
