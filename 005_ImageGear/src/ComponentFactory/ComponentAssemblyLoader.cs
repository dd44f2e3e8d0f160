using System;
using System.Reflection;
using ImageGear.Web;

namespace ComponentFactory
{
    /// <summary>
    /// Finds the image component class in a loaded assembly and makes one instance of it.
    /// </summary>
    internal sealed class ComponentAssemblyLoader
    {
        private readonly Assembly m_assembly;
        private Type m_componentType;
        private IImageComponent m_instance;

        /// <summary>
        /// Creates a loader for the given assembly; nothing is searched until Load is called.
        /// </summary>
        /// <param name="assembly">The assembly that holds the component.</param>
        internal ComponentAssemblyLoader(Assembly assembly)
        {
            m_assembly = assembly;
        }

        /// <summary>
        /// The component made by Initialize, or null before it.
        /// </summary>
        internal IImageComponent Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Looks for the first public, concrete class of the assembly that implements
        /// <see cref="IImageComponent"/> and has a public constructor without parameters.
        /// </summary>
        /// <returns>True when such a class was found.</returns>
        internal bool Load()
        {
            m_componentType = null;
            if (m_assembly == null)
                return false;

            foreach (Type type in m_assembly.GetExportedTypes())
            {
                if (type.IsClass && !type.IsAbstract && typeof(IImageComponent).IsAssignableFrom(type)
                    && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    m_componentType = type;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Makes the instance of the class found by Load.
        /// </summary>
        internal void Initialize()
        {
            if (m_componentType == null)
                throw new InvalidOperationException("No image component class was found in " + m_assembly.FullName + ".");
            m_instance = (IImageComponent)Activator.CreateInstance(m_componentType);
        }
    }
}
