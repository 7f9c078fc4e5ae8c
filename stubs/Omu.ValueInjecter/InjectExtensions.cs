// Stand-in for Omu.ValueInjecter (not served by NuGet): only InjectFrom, as DataSourceService
// calls it. Written from its caller; not the library's code.
using System.Linq;

namespace Omu.ValueInjecter
{
    public static class InjectExtensions
    {
        /// <summary>
        /// Copies each readable property of the sources onto the target's writable property of the
        /// same name and type, and returns the target.
        /// </summary>
        public static object InjectFrom(this object target, params object[] sources)
        {
            var targetProperties = target.GetType().GetProperties().Where(p => p.CanWrite).ToList();
            foreach (var source in sources.Where(s => s != null))
            {
                foreach (var property in source.GetType().GetProperties().Where(p => p.CanRead))
                {
                    var match = targetProperties.FirstOrDefault(p => p.Name == property.Name && p.PropertyType == property.PropertyType);
                    if (match != null)
                    {
                        match.SetValue(target, property.GetValue(source));
                    }
                }
            }
            return target;
        }
    }
}
