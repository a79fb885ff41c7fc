/*
 * Holds one editable string as an asset; the loader reads key text from it.
 */
using UnityEngine;
using System.Security.Cryptography;

[CreateAssetMenu(fileName = "StringContainer", menuName = "SolriBex/StringContainer", order = 0)]
public class StringContainer : ScriptableObject
{
    public string value;
}
