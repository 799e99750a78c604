using System;

namespace MiroLix.Search.Hotel
{
    /// <summary>
    /// Factory that builds a site search from a class name held as a string.
    /// </summary>
    public static class Hotel
    {
        /**
         * Creates a Search derivative instance.
         * 
         * @param className The name of the class.
         * @param category The category of the class.
         * @return A Search derivative instance.
         */
        public static Search Create(String className, SiteCategory category)
        {
            // The type name must be resolvable by Type.GetType and must have a constructor taking
            // one SiteCategory. A type that is not a Search gives null.
            return Activator.CreateInstance(Type.GetType(className), new Object[] { category }) as Search;
        }
    }
}
