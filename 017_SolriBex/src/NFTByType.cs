/*
 * Serializable pairing of a type name with its trait strings.
 */
using System.Collections.Generic;

[System.Serializable]
public class NFTByType
{
    public string type;
    public List<string> traits;
}
