/*
 * While the TMP input field is focused, moves its selection caret from under parentSource to
 * parentTarget and centres it there.
 */
using TMPro;
using UnityEngine;

public class ChatCaretMover : MonoBehaviour
{
    private TMP_SelectionCaret Caret;

    public TMP_InputField inputField;
    public Transform parentSource;
    public Transform parentTarget;

    private bool caretMoved;
    public bool keepMoving = true;
    void Update()
    {
        if (!inputField.isFocused)
            return;

        if (caretMoved && !keepMoving)
            return;

        // The caret is searched for on each focused frame until found, and it is moved on the next
        // frame. With keepMoving false the move happens once; otherwise it repeats every focused
        // frame.
        if (!Caret)
        {
            Caret = parentSource.GetComponentInChildren<TMP_SelectionCaret>();
        }
        else
        {
            Caret.transform.parent = parentTarget;
            Caret.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            Caret.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            Caret.rectTransform.localPosition = Vector3.zero;
            caretMoved = true;
        }
    }
}
