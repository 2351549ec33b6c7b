/*
 * Declares a parameterless deep copy for drawing types, returning the type argument.
 */
namespace GameModel.Drawing {
    public interface IDeepCopyable<T> {
        T CreateDeepCopy();
    }
}
