/*
 * Reads an exception's HResult by reflection, searching both public and non-public instance
 * properties.
 */
using System;
using System.Linq;

namespace ZenraTra.General
{
    public static class ExceptionExtensions
    {
        public static int HResultPublic(this Exception exception)
        {
            // First() throws InvalidOperationException when the runtime type has no property named
            // exactly HResult.
            var hresultPropertyInfo = exception.GetType()
                .GetProperties(System.Reflection.BindingFlags.NonPublic
                               | System.Reflection.BindingFlags.Public
                               | System.Reflection.BindingFlags.Instance)
                               .Where(z => z.Name.Equals("HResult")).First();
            return (int)hresultPropertyInfo.GetValue(exception, null);
        }
    }
}
