// Stand-in for UIEffect's ParameterTexture (Coffee.UIExtensions): the project names the type only, in IParameterTexture.
namespace Coffee.UIExtensions
{
    public class ParameterTexture
    {
    }
}
