/*
 * Moves the object in a flat circle around its parent's position, at its own height. Setup must
 * run after the object is positioned under its parent; it fixes the orbit centre, the radius and
 * the start angle, and starts the animation at a random point. Each Update then advances the angle
 * by speed degrees per second and places the object on the circle, facing along it.
 */
using UnityEngine;

namespace SolriBex.Art.Butterfly
{
    public class ButterflyObject : MonoBehaviour
    {
        [SerializeField] private Animator animator;

        private Vector3 orbitPoint;
        private float speed;
        private float angle;
        private float distance;
        private float radians;
        private Vector3 forward;
        private Vector3 right;
        private Vector3 offset;

        public void Setup()
        {
            orbitPoint = transform.parent.position;
            // The centre takes the butterfly's own height, so the orbit stays horizontal and the
            // distance is purely horizontal.
            orbitPoint.y = transform.position.y;

            distance = Vector3.Distance(orbitPoint, transform.position);
            Vector3 dir = transform.position - orbitPoint;

            Vector3 origin = Vector3.right;
            Vector3 end = Vector3.forward;
            float originDot = Vector3.Dot(dir, origin);
            float endDot = Vector3.Dot(dir, end);

            // Atan2(z, x) gives the angle in the XZ plane from +X toward +Z; for an offset of
            // (0,0,2) that is 90° with a distance of 2, which the cos/sin in Update maps back to
            // the same point.
            angle = Mathf.Atan2(endDot, originDot) * Mathf.Rad2Deg;
            // A random normalized start time keeps butterflies from flapping in step.
            animator.Play("az_special_butterfly", 0, Random.Range(0, 1f));
        }

        public void SetSpeed(float speed)
        {
            this.speed = speed;
        }

        private void Update()
        {
            angle += speed * Time.deltaTime;
            radians = angle * Mathf.Deg2Rad;

            forward = Vector3.forward;
            right = Vector3.right;

            offset = (right * Mathf.Cos(radians) + forward * Mathf.Sin(radians)) * distance;
            transform.position = orbitPoint + offset;
            transform.LookAt(orbitPoint);
            // LookAt points the object at the centre; the extra 90° yaw turns it sideways, so it
            // faces along the circle.
            transform.rotation *= Quaternion.Euler(0, 90, 0);
        }
    }
}
