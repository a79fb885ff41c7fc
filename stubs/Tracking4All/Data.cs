// Stand-in for Tracking4All: the provider contracts and the tracked data types the project names (the repo's 017 Tracking4All folder holds the rest of its interfaces and enums).
namespace Tracking4All
{
    /// <summary>Raised when a provider has new data for its group; dataCount is the number of entries it holds.</summary>
    public delegate void GroupUpdated(int dataCount);

    /// <summary>A source of tracked data of one kind, indexed by an enum.</summary>
    public interface IProvider<INDEXER, DATA> where INDEXER : System.Enum
    {
    }

    /// <summary>A provider whose data are joints of a body or hand.</summary>
    public interface IJointProvider<INDEXER, DATA> : IProvider<INDEXER, DATA> where INDEXER : System.Enum
    {
    }

    /// <summary>A tracked landmark in world space.</summary>
    public struct Landmark
    {
    }

    /// <summary>A tracked landmark in image space (0..1).</summary>
    public struct NormalizedLandmark
    {
    }

    /// <summary>A joint of the tracked body.</summary>
    public struct PoseJoint
    {
    }

    /// <summary>A joint of a tracked hand.</summary>
    public struct HandJoint
    {
    }
}

namespace Tracking4All.Enum
{
    /// <summary>Which parts of an avatar follow the tracking.</summary>
    [System.Flags]
    public enum TrackedParts
    {
        None = 0,
        Body = 1,
        Face = 2,
        Hands = 4,
    }
}
