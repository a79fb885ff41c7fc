/*
 * An empty MonoBehaviour that can be attached to GameObjects.
 */
using UnityEngine;
using Newtonsoft.Json;
using static UnityEngine.ParticleSystem;

public class EmotionRuleGenerator : MonoBehaviour
{



}
