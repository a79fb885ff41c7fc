// Stand-in for Better UI's (TheraBytes) sizer, transition and material-data types: the project names them only, in its BetterUi interfaces.
namespace TheraBytes.BetterUi
{
    public class MarginSizeModifier
    {
    }

    public class FloatSizeModifier
    {
    }

    public class Transitions
    {
    }

    public class VertexMaterialData
    {
    }
}
