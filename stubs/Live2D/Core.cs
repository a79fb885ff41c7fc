// Stand-in for the Live2D Cubism SDK core (Live2D.Cubism.Core): the model and its parameters and drawables; values are held, nothing is drawn.
using System;
using UnityEngine;

namespace Live2D.Cubism.Core
{
    /// <summary>A Cubism model: the object whose child objects carry its parameters and drawables.</summary>
    public class CubismModel : MonoBehaviour
    {
        /// <summary>The model's parameters, in hierarchy order; those of a model nested inside belong to that model.</summary>
        public CubismParameter[] Parameters => Array.FindAll(GetComponentsInChildren<CubismParameter>(true), p => p.GetComponentInParent<CubismModel>(true) == this);
    }

    /// <summary>One parameter of a model (an eye opening, a mouth form...), with its range and current value.</summary>
    public class CubismParameter : MonoBehaviour
    {
        [SerializeField] private string id;
        [SerializeField] private float minimumValue;
        [SerializeField] private float maximumValue = 1f;
        [SerializeField] private float value;

        /// <summary>The parameter's id; unset, it is the object's name.</summary>
        public string Id
        {
            get => string.IsNullOrEmpty(id) ? name : id;
            set => id = value;
        }

        public float MinimumValue
        {
            get => minimumValue;
            set => minimumValue = value;
        }

        public float MaximumValue
        {
            get => maximumValue;
            set => maximumValue = value;
        }

        public float Value
        {
            get => value;
            set => this.value = value;
        }
    }

    /// <summary>One art mesh of a model.</summary>
    public class CubismDrawable : MonoBehaviour
    {
    }

    public static class CubismParameterExtensionMethods
    {
        /// <summary>The parameter with that id, or null.</summary>
        public static CubismParameter FindById(this CubismParameter[] self, string id)
        {
            if (self == null) return null;
            foreach (var parameter in self)
            {
                if (parameter != null && parameter.Id == id) return parameter;
            }
            return null;
        }
    }
}

namespace Live2D.Cubism.Core.Unmanaged
{
    /// <summary>Where the SDK binds its native core library; the stand-in has no native part, and the project calls nothing here.</summary>
    public static class CubismCoreDll
    {
    }
}

namespace Live2D.Cubism.Models
{
    /// <summary>Where the SDK keeps its model-building helpers; the project imports the namespace but calls nothing here.</summary>
    public static class CubismModels
    {
    }
}
