using UnityEngine;


namespace Live2D.Cubism.Garage
{
    /// <summary>
    /// Each frame, places _target at the average of this mesh's vertices plus _offset. It also
    /// turns _target about Z to face away from this transform.
    /// </summary>
    public class CubismFollowing : MonoBehaviour
    {
        /// <summary>
        /// Vertices of the mesh that is followed
        /// </summary>
        private Vector3[] _vertices;

        /// <summary>
        /// Transform placed on the mesh
        /// </summary>
        [SerializeField]
        private Transform _target;

        /// <summary>
        /// Offset position of look-at target
        /// </summary>
        [SerializeField]
        private Vector3 _offset;

        [SerializeField]
        private float _rotationOffsetZ;

        private readonly Vector3 _defaultPosition = Vector3.zero;

        /// <summary>
        /// Behaviour.LateUpdate dispatch
        /// </summary>
        private void LateUpdate()
        {
            // Vertices are read every LateUpdate, so the average follows the mesh as it deforms.
            _vertices = GetComponent<MeshFilter>().mesh.vertices;

            var averagePosition = _defaultPosition;

            for (var i=0; i< _vertices.Length; i++)
                averagePosition += _vertices[i];

            // Needs at least one vertex, because a zero count would make the average NaN.
            averagePosition /= _vertices.Length;
            averagePosition = transform.TransformPoint(averagePosition);

            _target.position = averagePosition + _offset;


            var vector = averagePosition - transform.position;
            //To prevent errors
            if (vector != Vector3.zero)
            {
                // The angle is measured in degrees from +X towards the vector. For example,
                // (0,1,0) gives 90, which is then added to _rotationOffsetZ.
                var angle = Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg;
                _target.rotation = Quaternion.Euler(0, 0, angle + _rotationOffsetZ);
            }
        }
    }
}
