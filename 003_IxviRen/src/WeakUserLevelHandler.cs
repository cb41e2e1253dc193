using System;

namespace IxviRen
{
    /// <summary>
    /// A user-level handler that holds its listener weakly: the user-level manager's event does not
    /// keep a descriptor file or page reachable, so their finalizers can unsubscribe.
    /// </summary>
    internal static class WeakUserLevelHandler
    {
        public static UserLevelManager.UserLevelChangedDelegate For<T>(T listener, Action<T, object, UserLevel> handle) where T : class
        {
            WeakReference weak = new WeakReference(listener);
            return (o, newLevel) =>
            {
                T target = weak.Target as T;
                if (target != null)
                    handle(target, o, newLevel);
            };
        }
    }
}
