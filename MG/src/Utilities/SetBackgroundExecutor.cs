/*
 * Task executor that puts the sprite from its data onto a UI image given at construction.
 * Execution is a load followed by an immediate completion callback, so it finishes synchronously.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Utilities
{
    internal sealed class SetBackgroundExecutor : ATaskExecutor<SetBackgroundExecutor.Data>
    {
        private Image _backgroundImage;
        
        public SetBackgroundExecutor(Image backgroundImage)
        {
            _backgroundImage = backgroundImage;
        }

        protected override void Execute(Data data, Action onComplete)
        {
            Load(data);
            
            // Completing inside Execute makes the queue move on to its next task from within this
            // call.
            onComplete();
        }
        
        protected override void Load(Data data)
        {
            _backgroundImage.sprite = data.Sprite;
        }

        public class Data : ATaskData
        {
            public Sprite Sprite;
        }
    }
}
