// Stand-in for the platform's service client helper (JALNORELServiceLibrary): instead of opening a
// channel to the data service, Use hands the call to the local stand-in DataSourceManagerService.
using System;

namespace JALNORELServiceLibrary
{
    public static class ServiceHelper<T>
    {
        public static TResult Use<TResult>(Func<T, TResult> call)
        {
            var service = (T)(object)new DataSourceManagerService();
            return call(service);
        }
    }
}
