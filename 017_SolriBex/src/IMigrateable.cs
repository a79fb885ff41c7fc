using UnityEngine;

/// <summary>
/// A component that Migrator copies onto a new rig and that then rebinds its own references to
/// the same-named objects under target.
/// </summary>
public interface IMigrateable
{
    void Migrate(Transform target);
}
