/*
 * Declares an empty MonoBehaviour that can be attached but has no behaviour.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;


public class OBSPluginChecker : MonoBehaviour { }
