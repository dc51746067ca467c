// Stand-in for the LINQ to GameObject package (not the real package): src/ only imports the namespace
// and calls none of its traversal methods.
namespace Unity.Linq
{
    /// <summary>Holds the package's GameObject extension methods; src/ uses none.</summary>
    public static class GameObjectExtensions
    {
    }
}
