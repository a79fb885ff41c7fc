/*
 * Shows one of three status panels for a character build (in progress, complete or error) by
 * switching their GameObjects so at most one is active, and None hides all three. Init resets the
 * widget to None. The show/hide button forwards to OnShowProgressToggle, which the owner must
 * assign before that button is pressed.
 */
using System;
using UnityEngine;

namespace SolriBex.Viewer
{
    public class UICharacterBuilderProgressWidget: MonoBehaviour
    {
        [Header("=== UI ===")]
        [SerializeField] private GameObject goInProgress;
        [SerializeField] private GameObject goComplete;
        [SerializeField] private GameObject goError;

        public Action OnShowProgressToggle;

        public void Init()
        {
            SetStatus(Status.None);
        }

        public void SetStatusInProgress()
        {
            SetStatus(Status.InProgress);
        }

        public void SetStatusComplete()
        {
            SetStatus(Status.Complete);
        }

        public void SetStatusError()
        {
            SetStatus(Status.Error);
        }

        /// <summary>
        /// Each panel's flag is compared with the requested status, so a switch never needs to
        /// clear the previous state first.
        /// </summary>
        private void SetStatus(Status status)
        {
            goInProgress.SetActive(status == Status.InProgress);
            goComplete.SetActive(status == Status.Complete);
            goError.SetActive(status == Status.Error);
        }

        public void BtnShowHideProgress()
        {
            OnShowProgressToggle();
        }

        private enum Status
        {
            None,
            InProgress,
            Complete,
            Error
        }
    }
}
