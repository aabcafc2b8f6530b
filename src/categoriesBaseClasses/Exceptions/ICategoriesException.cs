/*
 * Declares one read-only member, SourceObject, returning the model IObject an implementer relates
 * to.
 */
namespace categories.Exceptions {
    public interface ICategoriesException {
        telrara.Objects.IObject SourceObject { get; }
    }
}
