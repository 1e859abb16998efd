/*
 * Follows a target on the XZ plane each physics step. It eases toward the target, aims half a unit
 * ahead in the held input direction, and clamps the result to the map bounds. Zoom, shake and the
 * return-to-player move each run as coroutines. Zoom changes the orthographic size of both cameras
 * together, and shake jitters the main camera's local position. The return move takes over from
 * the follow by setting isCutScene and turning clamp off until it ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zentabex
{
    public class CameraController : MonoBehaviour
    {
        protected PlayManager pm;

        public Camera mainCamera;
        public Camera fxCamera;
        public Transform target;

        public Vector2 minBoundary;
        public Vector2 maxBoundary;
        public float basicCameraSize;

        private bool isCameraZooming = false;
        private Transform camTransform;
        private int shakeCount = 0;
        private Vector3 camOriginalPosition;
        public float smoothing = 5f;
        public bool clamp;
        public bool isCutScene; // focus won't work when its playing
        public Coroutine zoomCoroutine;

        private void Awake()
        {
            pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
            camTransform = mainCamera.transform;

            mainCamera.orthographicSize = basicCameraSize;
            fxCamera.orthographicSize = basicCameraSize;

            clamp = true;
        }

        void FixedUpdate()
        {
            if (target != null)
            {
                if (isCutScene != true)
                {
                    Vector3 targetPosition = target.position;
                    // While input is held, the aim point shifts 0.5 units along the held
                    // direction. For a target at (3,0,3), holding Right aims at (3.5,0,3).
                    if (pm.im.isHolding)
                    {
                        if (pm.im.direction == Direction.Up)
                        {
                            targetPosition = targetPosition + new Vector3(0f, 0f, .5f);
                        }
                        else if(pm.im.direction == Direction.Right)
                        {
                            targetPosition = targetPosition + new Vector3(.5f, 0f, 0f);
                        }

                        else if (pm.im.direction == Direction.Down)
                        {
                            targetPosition = targetPosition + new Vector3(0f, 0f, -.5f);
                        }
                        else if (pm.im.direction == Direction.Left)
                        {
                            targetPosition = targetPosition + new Vector3(-.5f, 0f, 0f);
                        }
                    }

                    // Lerp by smoothing * fixedDeltaTime covers a fixed fraction of the remaining
                    // gap each step. With smoothing 5 and a 0.02 step it closes 10% per step, so
                    // the rig eases in instead of snapping.
                    Vector3 smoothedPosition = Vector3.Lerp(transform.position, targetPosition, smoothing * Time.fixedDeltaTime);

                    if (clamp)
                    {
                        // Y is forced to 0, and boundary.y limits the world Z axis because the map
                        // lies on the XZ plane.
                        transform.position = new Vector3(Mathf.Clamp(smoothedPosition.x, minBoundary.x, maxBoundary.x), 0, Mathf.Clamp(smoothedPosition.z, minBoundary.y, maxBoundary.y));
                    }
                    else
                    {
                        transform.position = new Vector3(smoothedPosition.x, 0, smoothedPosition.z);
                    }
                }
            }
        }

        public void SetTarget(Transform _target)
        {
            target = _target;
        }

        public void SetCameraBounds(Map map)
        {
            // Fixed insets keep the view inside the map edges. On a 40 by 40 map, X is held to
            // 1..38 and Z to 14..27.
            minBoundary = new Vector2(1, 14);
            maxBoundary = new Vector2(map.width - 2, map.height - 13);
        }


        public void SetCameraBounds(int minBlockX, int maxBlockX, int minBlockY, int maxBlockY)
        {
            minBoundary = new Vector2(minBlockX, minBlockY);
            maxBoundary = new Vector2(maxBlockX, maxBlockY);
        }

        public void SetCameraPosition(Vector3 position)
        {
            transform.position = position;
        }

        // When camera is at specific block
        public void SetCameraPosition(MapNode grid)
        {
            // Converts the grid cell to a world position through the map manager, then places the
            // rig there at once with no smoothing.
            SetCameraPosition(pm.mm.GetPositionFromMapNode(grid));
        }

        public void Zoom(float endCameraSize, float duration)
        {
            // A running zoom is stopped first so that two coroutines never compete over
            // orthographicSize. The new zoom starts from whatever size the stopped one had
            // reached.
            if (isCameraZooming == true)
            {
                StopCoroutine(zoomCoroutine);
            }

            zoomCoroutine = StartCoroutine(ZoomCo(endCameraSize, duration));
        }

        private IEnumerator ZoomCo(float endCameraSize, float duration)
        {
            float startCameraSize = mainCamera.orthographicSize;

            isCameraZooming = true;

            float percent = 0;

            while (percent < 1)
            {
                // percent grows by deltaTime/duration each frame, so a 0.5 second zoom ends after
                // about 0.5 seconds of frames. Lerp clamps the overshoot on the last frame to
                // exactly endCameraSize.
                percent += Time.deltaTime * (1 / duration);
                mainCamera.orthographicSize = Mathf.Lerp(startCameraSize, endCameraSize, percent);
                // The effects camera copies the main camera's size so both layers stay aligned.
                fxCamera.orthographicSize = mainCamera.orthographicSize;
                yield return null;
            }

            isCameraZooming = false;
        }

        public void Shake(float shakeAmount, float duration)
        {
            StartCoroutine(ShakeCo(shakeAmount, duration));
        }

        /// <summary>
        /// Moves camTransform's local position, not this rig, so the shake adds on top of the
        /// follow in FixedUpdate and ends at its starting offset. A shake that starts while another
        /// runs keeps the offset the first one recorded.
        /// </summary>
        private IEnumerator ShakeCo(float shakeAmount, float duration)
        {
            if (shakeCount++ == 0) camOriginalPosition = camTransform.localPosition;
            float percent = 0;

            while (percent < 1)
            {
                percent += Time.deltaTime * (1 / duration);
                camTransform.localPosition = camOriginalPosition + Random.insideUnitSphere * shakeAmount;
                yield return null;
            }
            camTransform.localPosition = camOriginalPosition;
            // Once the count is back to zero, the next shake records a fresh resting offset.
            shakeCount--;
        }

        public void ContinueGame()
        {
            UnfocusCameraToPlayer();
        }

        public void GameOver()
        {
            Zoom(basicCameraSize, 1f);
        }

        public void UnfocusCameraToPlayer()
        {
            StartCoroutine(UnfocusCameraToPlayerCo());
        }

        private IEnumerator UnfocusCameraToPlayerCo()
        {
            // With clamp off and isCutScene blocking the follow in FixedUpdate, only this
            // coroutine moves the rig. The destination is still clamped to the bounds, so the one
            // second glide ends inside them.
            clamp = false;
            isCutScene = true;
            float duration = 1f;

            Vector3 currentCameraPosition = transform.position;
            Vector3 targetCameraPosition = new Vector3(Mathf.Clamp(target.position.x, minBoundary.x, maxBoundary.x), 0f,
                Mathf.Clamp(target.position.z, minBoundary.y, maxBoundary.y));

            float percent = 0;

            while (percent < 1)
            {
                percent += Time.deltaTime * (1 / duration);
                transform.position = Vector3.Lerp(currentCameraPosition, targetCameraPosition, percent);
                yield return null;
            }

            // Following resumes only after the glide finishes, and clamping comes back with it.
            isCutScene = false;
            clamp = true;
        }

        public void HoldZoomIn()
        {
            // Holding zooms in by one unit of orthographic size over 0.1 seconds and
            // ReleaseZoomOut reverses it. Because both go through Zoom, either one cancels the
            // other.
            Zoom(basicCameraSize - 1f, 0.1f);
        }

        public void ReleaseZoomOut()
        {
            Zoom(basicCameraSize, 0.1f);
        }
    }
}
