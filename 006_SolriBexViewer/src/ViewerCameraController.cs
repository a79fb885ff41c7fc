/*
 * Turns mouse and keyboard input into vertical-move and Y-rotation amounts and passes them to
 * subscribers through two callbacks, without moving anything itself. Each frame, Update ignores
 * input while the pointer is over UI; otherwise it computes both amounts, then stores the mouse
 * position so the next middle-drag delta is measured from it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SolriBex.Viewer
{
    public class ViewerCameraController : MonoBehaviour
    {
        public System.Action<float> OnIncrementPositionY;
        public System.Action<float> OnRotateY;

        [SerializeField] private float rotationSpeed = 5;
        [SerializeField] private float mouseMoveCoef = 0.01f;
        [SerializeField] private float mouseRotationSpeed = 400;

        private Vector2 mouseLastPosition;

        private void Update()
        {
            if (IsCursorOnUI()) return;

            CameraPositionY();
            CameraRotationY();

            mouseLastPosition = Input.mousePosition;
        }

        public void State(bool state)
        {
            this.enabled = state;
        }

        private void CameraPositionY()
        {
            if (Input.GetMouseButton(2)) // Middle button
                OnIncrementPositionY((Input.mousePosition.y - mouseLastPosition.y) * -mouseMoveCoef);
        }

        private void CameraRotationY()
        {
            // Negated here and again at the callback, so subscribers get the positive value:
            // Horizontal 1, speed 5, deltaTime 0.02 gives -0.1 here and 0.1 sent.
            float rotY = Input.GetAxis("Horizontal") * rotationSpeed * Time.deltaTime * -1;

            if (Input.GetMouseButton(0)) // Left button
            {
                float mouseChangeX = Input.GetAxis("Mouse X");
                rotY += mouseChangeX * mouseRotationSpeed * Time.deltaTime * -1;
            }

            // Subscribers are only called on frames with rotation input.
            if (rotY != 0)
                OnRotateY(-rotY);
        }

        private bool IsCursorOnUI()
        {
            if (EventSystem.current == null) return false;

            List<RaycastResult> results = new List<RaycastResult>();

            PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);

            // The first touch takes precedence over the mouse position.
            if (Input.touchCount > 0)
                eventDataCurrentPosition.position = Input.GetTouch(0).position;
            else
                eventDataCurrentPosition.position = Input.mousePosition;

            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

            // Any UI raycast hit counts.
            return results.Count > 0;
        }
    }
}
