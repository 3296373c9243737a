/*
 * Limits UI raycast hits to the shape of a Collider2D on the same object. The collider is turned
 * into a local-space mesh once, either at Start or, while the active zone is transitioning, when
 * that zone raises OnOpen, and the collider may then be destroyed. Until then, or when no collider
 * exists, the full rectangle accepts hits. After that, the local hit point is rescaled from the
 * current rect size to the size recorded at init and tested against the mesh.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Utilities
{
    public class UIRaycastHandlerCollider2D : MonoBehaviour, ICanvasRaycastFilter
    {
        [SerializeField] private bool _autoDestroyCollider = true;

        private Vector2 _cachedSize;

        private Mesh _cachedMesh;

        private void Start()
        {
            var activeZone = PlayerInfo.Instance.ActiveZone as ZZController;
            if (activeZone != null && activeZone.IsTransitioning)
            {
                activeZone.OnOpen.AddListener(OnZoneOpen);
                return;
            }

            Init();
        }

        private void OnZoneOpen()
        {
            PlayerInfo.Instance.ActiveZone.OnOpen.RemoveListener(OnZoneOpen);
            Init();
        }

        private void Init()
        {
            _cachedSize = (transform as RectTransform).rect.size;
            _cachedMesh = GetMeshFromCollider();
        }

        private Mesh GetMeshFromCollider()
        {
            var collider = GetComponent<Collider2D>();

            if(collider == null)
            {
                Log.Error(Log.LogType.All, "Not found collider component!", gameObject);
                return null;
            }

            var oldEnabledState = collider.enabled;

            //to make sure that mesh data is the lastest one
            collider.enabled = false;
            collider.enabled = true;

            // The bool is passed as CreateMesh's first argument, so the mesh uses the attached
            // Rigidbody2D's position whenever one exists.
            var isConvex = GetComponent<Rigidbody2D>() != null;

            var mesh = collider.CreateMesh(isConvex, false);

            // CreateMesh yields world-space vertices. Converting them to this transform's local
            // space makes them comparable with the local hit point.
            MeshToLocalPositions(mesh);

            collider.enabled = oldEnabledState;
            if (_autoDestroyCollider)
            {
                // Destroy is deferred to the end of the frame, and the mesh already built stays
                // cached.
                Destroy(collider);
            }

            return mesh;
        }

        private void MeshToLocalPositions(Mesh mesh)
        {
            var worldPositions = new System.Collections.Generic.List<Vector3>(mesh.vertexCount);
            var localPositions = new System.Collections.Generic.List<Vector3>(mesh.vertexCount);
            mesh.GetVertices(worldPositions);

            foreach(var worldPos in worldPositions)
            {
                localPositions.Add(transform.InverseTransformPoint(worldPos));
            }
            mesh.SetVertices(localPositions);
        }

        public bool IsRaycastLocationValid(Vector2 screenPos, Camera eventCamera)
        {
            var rectTransform = transform as RectTransform;
            var localPos = Vector2.zero;
            var isValid = RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPos, eventCamera, out localPos);

            if (isValid)
            {
                if (_cachedMesh == null)
                {
                    return isValid;
                }

                // Actual rect size, whatever the anchors.
                var rectSize = rectTransform.rect.size;

                // This compensates for resizing after init: with a cached size of 200x100 and a
                // current size of 400x100, local point (100, 20) becomes (50, 20).
                var sizingAdaptedPos = localPos * (_cachedSize / rectSize);
                
                isValid = _cachedMesh.IsContainsPoint(sizingAdaptedPos);
            }

            return isValid;
        }
    }
}
