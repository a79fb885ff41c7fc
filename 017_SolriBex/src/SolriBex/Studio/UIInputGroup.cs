using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    /// <summary>
    /// A row of single-character OTP boxes that moves focus as the user types or deletes and
    /// reports when every box is filled.
    /// </summary>
    public class UIInputGroup : MonoBehaviour
    {
        public Action<string> OnPasted;
        public Action<bool> OnInputValid;
        
        [SerializeField] 
        private UIInputOTP[] inputOtps;
        [SerializeField]
        private TMPro.TextMeshProUGUI label;

        /// <summary>
        /// Joins the boxes in inspector order, e.g. "1","2","3" gives "123".
        /// </summary>
        public string OTP =>
            inputOtps.Aggregate("", (current, input) => current + input.ToString());
        
        private void Start()
        {
            foreach (var input in inputOtps)
            {
                input.InputField.onValueChanged.AddListener(_ =>
                {
                    // Valid only when no box is blank; whitespace counts as blank. Added before the
                    // move, so a paste's auto-submit comes after this and is not undone by it.
                    bool anyEmpty = inputOtps.Any(x => string.IsNullOrWhiteSpace(x.ToString()));
                    OnInputValid?.Invoke(!anyEmpty);
                });
                
                input.InputField.onValueChanged.AddListener(_ =>
                {
                    MoveToNextField(input.InputField);
                });
            }
        }

        private void MoveToNextField(TMP_InputField currentField)
        {
            // Move to the field at the given offset if available
            void MoveTo(int nextIndex)
            {
                try
                {
                    // An offset past either end throws and is swallowed, so typing in the last box
                    // or clearing the first leaves focus where it is.
                    for (var i = 0; i < inputOtps.Length; i++)
                    {
                        if (inputOtps[i].InputField == currentField)
                        {
                            inputOtps[i + nextIndex].InputField.Select();
                            break;
                        }
                    }
                }
                catch (IndexOutOfRangeException){} // nothing to handle
            }

            // Check if the currentField has a value
            if (currentField.text.Length > 0)
            {
                // pasted
                if (currentField.text.Length > 1)
                {
                    // More than one character in a box is taken as a paste and handled from the
                    // clipboard instead of moving focus.
                    HandlePaste(currentField);
                    return;
                }

                // Move to the next field if available
                MoveTo(1);
            }
            else
            {
                // Move to the previous field if available
                MoveTo(-1);
            }
        }

        private void HandlePaste(TMP_InputField currentField)
        {
            var pastedValue = GUIUtility.systemCopyBuffer;
                
            // Handle paste event
            if (pastedValue.Length == inputOtps.Length)
            {
                for (var i = 0; i < inputOtps.Length; i++)
                {
                    // Each write fires onValueChanged again, but one character never counts as a
                    // paste, so this does not recurse.
                    inputOtps[i].InputField.text = pastedValue[i].ToString();
                }

                // sync
                inputOtps[^1].InputField.Select();
                
                // Listeners may submit right away, so the boxes are filled and marked valid
                // before this fires.
                OnInputValid?.Invoke(true);
                OnPasted?.Invoke(pastedValue);
            }
        }

        public void SetBorderError(bool error)
        {
            foreach(var input in inputOtps)
                input.SetBorderError(error);
        }

        public void SetInteractable(bool isInteractable)
        {
            foreach(var input in inputOtps)
                input.InputField.interactable = isInteractable;
        }

        public void ResetInputGroup()
        {
            foreach (var input in inputOtps)
            {
                input.InputField.text = "";
                input.SetBorderError(false);
            }
        }
    }
}
