using System;

namespace Plugin.Beacon
{
    public static class CrossBeaconManager
    {
        private static IBeaconManager instance = null;

        public static IBeaconManager Instance
        {
            get { return instance ?? (instanceLoad.Value); }
            set { instance = value; }
        }

		private static readonly Lazy<IBeaconManager> instanceLoad = new Lazy<IBeaconManager>(() =>
		{
#if NET_STANDARD
			return null;
#elif __ANDROID__ || ANDROID
			return new BeaconManagerImpl();
#else
			return null;
#endif
		});
    }
}
