using UnityEngine;

[DisallowMultipleComponent]
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T Reference;

    /// <summary>
    /// If some states turn out to not be unique it might mean that any place might have changed
    /// from what you presumed it to be.<br></br>
    /// Might be sign of a necessary refactor or change in design.
    /// </summary>
    public static T Instance
    {
        get
        {
            // Unity's null check also treats a destroyed instance as missing, so a fresh search
            // runs afterwards.
            if (Reference == null)
            {
                // Includes inactive objects, unlike HasReference, so the two can disagree when the
                // only instance is inactive.
                var tempRef = FindObjectOfType<T>(true);
                Reference = tempRef;

                if (tempRef == null)
                {
                    throw new MissingReferenceException("The singleton reference to a " + typeof(T).Name + " does not found!");
                }
            }

            return Reference;
        }
    }

    public static bool HasReference
    {
        get
        {
            if (Reference == null)
            {
                var tempRef = FindObjectOfType<T>();
                Reference = tempRef;
                // Returns false instead of throwing, and searches again on every call while none
                // exists.
                return tempRef != null;
            }

            return true;
        }
    }
}
