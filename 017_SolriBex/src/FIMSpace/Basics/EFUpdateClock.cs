namespace FIMSpace.Basics
{
    /// <summary>
    /// Used to determine when the component should update its transformations.
    /// </summary>
    public enum EFUpdateClock
    {
        Update,
        /// <summary>
        /// LateUpdate runs after every Update; FixedUpdate follows the physics timestep.
        /// </summary>
        LateUpdate,
        FixedUpdate
    }
}
