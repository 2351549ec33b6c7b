/*
 * Declares a deep copy whose flag says whether connections are copied too.
 */
namespace GameModel.Canonic {
    internal interface IDeepCopyable<T> {
        T CreateDeepCopy(bool copyWithConnections);
    }
}
