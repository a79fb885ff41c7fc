/*
 * Collects a report description plus a contact type and account ID, then raises OnReportSubmitted
 * with a ReportData and hides itself through the inherited menu animation. A MEC coroutine tied to
 * this GameObject watches the contact dropdown whenever it is open.
 */
#nullable enable
using SolriBex.Studio.Domain;
using ZalroVia;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UIReportMenu : UIResponsiveMenu
    {
        public Action<ReportData> OnReportSubmitted;

        [SerializeField] private TMP_InputField descriptionInput;
        [SerializeField] private TMP_InputField accountIdInput;
        [SerializeField] private TMP_Dropdown contactDropdown;
        [SerializeField] private Button submitButton;
        [SerializeField] private Button closeButton;

        [SerializeField] private List<string> options;

        private string _currentSelection;

        private void Awake()
        {
            contactDropdown.onValueChanged.AddListener(OnOptionSelected);

            // CancelWith ties the coroutine's lifetime to this GameObject, so the polling loop
            // does not outlive the menu.
            MEC.Timing.RunCoroutine(DropdownRoutine().CancelWith(gameObject));
            
            submitButton.onClick.AddListener(OnSubmitReport);
            closeButton.onClick.AddListener(() =>
            {
                HideMenu();
            });
        }

        private void UpdateDropdownOptions()
        {

        }

        private void OnOptionSelected(int index)
        {
            _currentSelection = options[index];
        }

        /// <summary>
        /// The contact string joins the dropdown caption and the account text, so caption "Email"
        /// and account "abc" give "[Email] abc". If a check fails, the menu stays open and only a
        /// warning is logged.
        /// </summary>
        private void OnSubmitReport()
        {
            ReportData report = new()
            {
                Description = descriptionInput.text,
                Contact = $"[{contactDropdown.captionText.text}] {accountIdInput.text}"
            };

            if (string.IsNullOrEmpty(report.Description) || string.IsNullOrEmpty(report.Contact))
            {
                Debug.LogWarning("Please fill in all fields before submitting the report.");
                return;
            }

            OnReportSubmitted?.Invoke(report);
            HideMenu();
        }

        /// <summary>
        /// Each time the list opens, the item for the currently selected option is hidden, leaving
        /// only the other choices pickable. The routine then waits for the list to close and
        /// repeats. Indexing the child toggles by value assumes they appear in option order.
        /// </summary>
        System.Collections.Generic.IEnumerator<float> DropdownRoutine()
        {
            while(contactDropdown != null)
            {
                yield return MEC.Timing.WaitUntilTrue(() => contactDropdown.IsExpanded);

                var toggles = contactDropdown.GetComponentsInChildren<Toggle>();
                toggles[contactDropdown.value].gameObject.SetActive(false);


                yield return MEC.Timing.WaitUntilTrue(() => !contactDropdown.IsExpanded);
            }
        }
    }
}
