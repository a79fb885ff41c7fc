using System;
using System.Reflection;
using UnityEngine;

public class Migrator : MonoBehaviour
{

    /// <summary>
    /// Copies every component except Transform from this object onto target. Afterwards,
    /// IMigrateable components run their own Migrate.
    /// </summary>
    public void MigrateAllComponents(Transform target)
    {
        // Get all components on the GameObject (including Transform)
        Component[] allComponents = transform.GetComponents<Component>();



        // Iterate through all components and migrate them
        foreach (Component component in allComponents)
        {
            // Missing-script entries come back as null and are skipped.
            if (component == null)
                continue;
            if (component is Transform)
                continue;

            CloneComponent(component, target);

            // If the component implements IMigrateable, call Migrate
            if (component is IMigrateable migrateableComponent)
            {
                Debug.Log($"Migrating component {component.GetType().Name} using IMigrateable.");
                migrateableComponent.Migrate(target);
            }
        }
    }

    private void CloneComponent(Component original, Transform target)
    {
        Type componentType = original.GetType();


        // Add a component of the same type to the target
        Component clonedComponent = target.gameObject.AddComponent(componentType);

        // Copy all public fields
        FieldInfo[] fields = componentType.GetFields();
        // GetFields without flags returns only public fields, so private serialized fields are not
        // copied; static ones are skipped below.
        foreach (FieldInfo field in fields)
        {
            if (field.IsStatic)
                continue;

            // Reference-type values such as lists are copied by reference and end up shared
            // between original and clone.
            field.SetValue(clonedComponent, field.GetValue(original));
        }

        // Copy all public properties
        PropertyInfo[] properties = componentType.GetProperties();
        foreach (PropertyInfo property in properties)
        {
            // Public settable properties such as 'tag' are copied, which also changes target's
            // GameObject.
            if (!property.CanWrite || !property.CanRead)
                continue;

            // Setting 'name' on a component renames the whole GameObject, so it is skipped.
            if (property.Name == "name")
                continue;

            // Failures are swallowed so one property that throws does not stop the rest of the
            // copy.
            try
            {
                property.SetValue(clonedComponent, property.GetValue(original, null), null);
            }
            catch
            {
                // Ignore properties that cannot be set (like read-only properties)
            }
        }

        Debug.Log($"Component {componentType.Name} copied from {original.gameObject.name} to {target.gameObject.name}.");
    }
}
