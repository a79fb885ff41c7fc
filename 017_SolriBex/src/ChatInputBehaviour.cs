/*
 * Makes Shift+Enter insert a newline in a TMP input field while plain Enter submits, by setting
 * lineType each frame the field is focused.
 */
using TMPro;
using UnityEngine;

public class ChatInputBehaviour : MonoBehaviour
{
    private TMP_InputField inputField;

    private bool active;

    void Start()
    {
        inputField = GetComponent<TMP_InputField>();

        // With no TMP_InputField on this object, active stays false and Update does nothing.
        if(inputField)
        {
            active = true;
        }
    }

    void Update()
    {
        if (!active)
            return;

        if(inputField.isFocused)
        {
            if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                inputField.lineType = TMP_InputField.LineType.MultiLineNewline;
            }
            else {
                inputField.lineType = TMP_InputField.LineType.MultiLineSubmit;
            }
        }
    }
}
