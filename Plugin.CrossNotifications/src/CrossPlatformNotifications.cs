/*
 * Exposes one lazily created CrossPlatformNotificationsImplementation as the shared
 * ICrossPlatformNotifications through Current.
 */
using System;
using Plugin.CrossNotifications.Abstractions;

namespace Plugin.CrossNotifications
{
    /// <summary>
    /// Cross Pllatform notifications
    /// </summary>
    public static class CrossPlatformNotifications
    {
        /// <summary>
        /// Gets the current implementation.
        /// </summary>
        /// <value>The current implementation.</value>
        public static ICrossPlatformNotifications Current
        {
            get
            {
                ICrossPlatformNotifications ret = _impl.Value;
                // Current throws NotImplementedException when the lazy value is null rather than
                // returning null.
                if (ret == null)
                {
                    throw NotImplementedInReferenceAssembly();
                }
                return ret;
            }
        }



        /// <summary>
        /// Factory for _impl; with PublicationOnly, several threads may each run it on first
        /// access, but only the first result is stored and returned to all of them.
        /// </summary>
        static ICrossPlatformNotifications CreateLocalNotificationsImplementation()
        {
            return new CrossPlatformNotificationsImplementation();
        }

        internal static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException("This is PCL, check project reference order " );
        }

        /// <summary>
        /// The _impl
        /// </summary>
        static Lazy<ICrossPlatformNotifications> _impl = new Lazy<ICrossPlatformNotifications>(() => CreateLocalNotificationsImplementation(), System.Threading.LazyThreadSafetyMode.PublicationOnly);
    }
}
