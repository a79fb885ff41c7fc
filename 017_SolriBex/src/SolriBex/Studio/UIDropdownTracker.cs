/*
 * Turns a TMP_Dropdown's open and close into events. Awake finds the dropdown, and OnEnable starts
 * a coroutine that raises true on both the C# and Unity events when the list opens and false when
 * it closes. OnDisable stops the coroutine.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using MEC;

namespace SolriBex.Studio
{
    public class UIDropdownTracker : MonoBehaviour
    {
        public Action<bool> OnSelected;
        public UnityEvent<bool> onSelected;
        
        // private fields
        private TMP_Dropdown _dropdown;
        private CoroutineHandle _handle;

        private void Awake()
        {
            _dropdown = GetComponent<TMP_Dropdown>();
        }
        
        private void OnEnable()
        {
            _handle = Timing.RunCoroutine(DropdownRoutine().CancelWith(gameObject));
        }
        
        private void OnDisable()
        {
            Timing.KillCoroutines(_handle);
        }
        
        private IEnumerator<float> DropdownRoutine()
        {
            // Unity's null check ends the loop if the dropdown is missing or destroyed. If no
            // TMP_Dropdown sits on this object, no event is ever raised.
            while (_dropdown != null)
            {
                
                yield return Timing.WaitUntilTrue(() => _dropdown.IsExpanded);
                OnSelected?.Invoke(true);
                onSelected?.Invoke(true);
                
                // The second wait makes true and false strictly alternate. A listener never sees
                // two opens in a row.
                yield return Timing.WaitUntilTrue(() => !_dropdown.IsExpanded);
                OnSelected?.Invoke(false);
                onSelected?.Invoke(false);
            }
        }
    }
}
