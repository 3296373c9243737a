/*
 * Limits UI raycast hits on an Image to the polygons of its sprite's physics shape. On enable, it
 * reads each shape once and stores its vertices divided by half the sprite rect size. At raycast
 * time, the local hit point is divided by half the RectTransform size and counts as a hit when it
 * lies inside any stored polygon. If no Image or sprite is found, nothing is cached and the whole
 * rectangle accepts hits.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Utilities
{
    public class UIRaycastHandler : MonoBehaviour, ICanvasRaycastFilter
    {
        private RectTransform _rectTransform;
        private Image _image;
        private List<Vector2>[] _physicShapes;
        private Vector2 _aspectRatio;

        private void OnEnable()
        {
            // Shapes are built only once, so a later sprite change is not picked up, while a
            // failed Init is retried on the next enable.
            if (_image != null)
                return;

            Init();
        }
        private void Start()
        {
            _rectTransform = transform as RectTransform;
        }

        private void Init()
        {
            Image image = GetComponent<Image>();

            if (image == null)
            {
                Log.Error(Log.LogType.TechDesign, "Required image component not found!", this);
                return;
            }

            if (image.sprite == null)
            {
                Log.Error(Log.LogType.TechDesign, "Image component has no sprite!", this);
                return;
            }

            _image = image;

            var physicShapesCount = _image.sprite.GetPhysicsShapeCount();
            // A sprite with no physics shapes gives an empty array, so IsRaycastLocationValid then
            // rejects every point.
            _physicShapes = new List<Vector2>[physicShapesCount];
            for (var i = 0; i < physicShapesCount; i++)
            {
                _physicShapes[i] = GetPhysicsShapeFromSprite(_image, i);
            }
        }

        private List<Vector2> GetPhysicsShapeFromSprite(Image image, int shapeIndex)
        {
            var outList = new List<Vector2>();

            image.sprite.GetPhysicsShape(shapeIndex, outList);

            var size = new Vector2(_image.sprite.rect.width / 2, _image.sprite.rect.height / 2);
            for (var i = 0; i < outList.Count; i++)
            {
                var vertex = outList[i];
                // The division is component-wise: with a 200x100 sprite rect, vertex (50, -25)
                // becomes (0.5, -0.5).
                outList[i] = vertex / size;
            }

            return outList;
        }

        public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, screenPoint, eventCamera,
                out var localPoint))
                return false;

            if (_image == null)
                return true;

            var rect = _rectTransform.rect;
            var halfRectSize = new Vector2(rect.width / 2, rect.height / 2);
            // A 400x200 rect maps local point (100, -50) to (0.5, -0.5), the same scale as the
            // stored vertices whatever the displayed size.
            var localPointNormalized = localPoint / halfRectSize;

            foreach (var t in _physicShapes)
            {
                if (IsPointInPolygon(localPointNormalized, t)) return true;
            }

            return false;
        }

        /// <summary>
        /// Uses an even-odd ray cast. Each edge runs from the previous vertex to the current one,
        /// starting with the edge from the last vertex to the first. Every edge that crosses a
        /// horizontal ray to the right of the point flips inside.
        /// </summary>
        private static bool IsPointInPolygon(Vector2 point, List<Vector2> polygon)
        {
            var polygonLength = polygon.Count;
            var i = 0;
            var inside = false;

            var pointX = point.x;
            var pointY = point.y;
            var lastPoint = polygon[polygonLength - 1];

            float startX;
            float startY;
            var endX = lastPoint.x;
            var endY = lastPoint.y;

            while (i < polygonLength)
            {
                startX = endX;
                startY = endY;
                var endPoint = polygon[i++];
                endX = endPoint.x;
                endY = endPoint.y;
                // The division only runs when the edge straddles pointY, so startY and endY differ
                // and the divisor is never zero.
                inside ^= (endY > pointY ^ startY > pointY) /* ? pointY inside [startY;endY] segment */
                          && (pointX - endX < (pointY - endY) * (startX - endX) / (startY - endY)); /* ? intersect */
            }

            return inside;
        }
    }
}
