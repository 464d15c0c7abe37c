/*
 * Exposes one flag telling whether a source doc set should be cloned.
 */
namespace IXVEVO.Jarvis.DocProvider
{
    public interface IDocTransformerServiceInstanceDelegate
    {
        bool ShouldCloneSourceDocSet { get; }
    }
}
