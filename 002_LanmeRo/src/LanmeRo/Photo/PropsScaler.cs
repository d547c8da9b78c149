/*
 * Shows feedback objects for TimeBeforeDisable seconds when the component starts and again after
 * each photo is taken. While a touch that began inside a vertical band is held, it also enables
 * EnableObjects and hides whichever DisableObjects were active. The band lies between the y
 * positions of the two ExcludeZone objects. When every finger lifts, it hides EnableObjects again
 * and re-enables exactly the objects it hid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace LanmeRo.Photo
{
    public class PropsScaler : MonoBehaviour
    {
        #region variables
        public GameObject[] EnableObjects;
        public GameObject[] EnableObjectsOnStart;
        public GameObject[] DisableObjects;
        public GameObject[] ExcludeZone;
        public float TimeBeforeDisable;

        private List<GameObject> _disableObjects;
        private bool _isTouch;

        #endregion variables

        #region engine methods
        private void Start()
        {
            _disableObjects = new List<GameObject>();
            _isTouch = false;

            ActiveObjectsOnStart();

            // Re-shows the start feedback after every photo; OnDestroy removes the handler, so the
            // static event stops calling a destroyed component.
            PhotoScreen.OnTakePhoto += ActiveObjectsOnStart;
        }

        private void Update()
        {
            UpdateTouch();
        }

        private void OnDestroy()
        {
            PhotoScreen.OnTakePhoto -= ActiveObjectsOnStart;
        }
        #endregion engine methods

        #region private methods
        /// <summary>
        /// Detects the start and end of touching: begin fires when touches appear and none is
        /// tracked, end fires when all fingers lift. A first touch outside the band leaves _isTouch
        /// false, so the check repeats every frame.
        /// </summary>
        private void UpdateTouch()
        {
            if (Input.touchCount > 0 && _isTouch == false)
            {
                OnBeginTouch(Input.GetTouch(0).position);
            }

            if (Input.touchCount == 0 && _isTouch == true)
            {
                OnEndTouch();
            }
        }
        #endregion private methods

        #region public methods
        public void ActiveObjectsOnStart()
        {
            foreach (var objectToActive in EnableObjectsOnStart)
            {
                objectToActive.SetActive(true);
            }

            // Each call starts its own timer, so the objects are hidden when the earliest
            // still-running timer expires.
            StartCoroutine(WaitForDisableFeedback());
        }

        private IEnumerator WaitForDisableFeedback()
        {
            yield return new WaitForSeconds(TimeBeforeDisable);

            foreach (GameObject ob in EnableObjectsOnStart)
            {
                ob.SetActive(false);
            }
        }

        private void OnBeginTouch(Vector2 pos)
        {
            // ExcludeZone[0] gives the lower y bound and ExcludeZone[1] the upper; touches outside
            // that band are ignored.
            if (pos.y >= ExcludeZone[0].transform.position.y &&
                pos.y <= ExcludeZone[1].transform.position.y)
            {
                _isTouch = true;

                foreach (var objectToActive in EnableObjects)
                {
                    objectToActive.SetActive(true);
                }

                // Records only the objects this touch actually hid, so OnEndTouch does not turn on
                // ones that were already off.
                _disableObjects.Clear();
                foreach (var objectToDisable in DisableObjects)
                {
                    if (objectToDisable.activeSelf)
                    {
                        objectToDisable.SetActive(false);
                        _disableObjects.Add(objectToDisable);
                    }
                }
            }
        }

        private void OnEndTouch()
        {
            _isTouch = false;

            foreach (var objectToActive in EnableObjects)
            {
                objectToActive.SetActive(false);
            }

            foreach (var objectToEnable in _disableObjects)
            {
                objectToEnable.SetActive(true);
            }
        }
        #endregion public methods
    }
}
