using System.Collections.Generic;
using System.Linq;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors;

namespace torneTec.SystemDesk.Components.SystemExtract.Internal.Composition
{
    /// <summary>
    /// Provides extension methods for the root software composition of a system.
    /// </summary>
    internal static class CompositionExtensions
    {
        /// <summary>
        /// Gets the type reference of the system's root software composition, or null when the system has none.
        /// </summary>
        public static IARPropertyDescriptor<ICompositionSwComponentType> GetRootSoftwareCompositionTref(this ISystem system)
        {
            return system.RootSoftwareCompositions.FirstOrDefault()?.SoftwareCompositionTref;
        }

        /// <summary>
        /// Checks whether the referenced composition contains itself through the types of its component prototypes,
        /// at any depth.
        /// </summary>
        public static bool CheckIsCirculary(this IARPropertyDescriptor<ICompositionSwComponentType> compositionTref)
        {
            var root = compositionTref.Value;
            var visited = new HashSet<ICompositionSwComponentType>();
            var pending = new Stack<ICompositionSwComponentType>();
            if (root != null)
            {
                pending.Push(root);
            }
            while (pending.Count > 0)
            {
                foreach (var swc in pending.Pop().Components)
                {
                    if (swc.TypeTref.Value is ICompositionSwComponentType type)
                    {
                        if (type == root)
                        {
                            return true;
                        }
                        // Each composition is descended into once, so a cycle that does not pass
                        // through the root ends the search instead of looping.
                        if (visited.Add(type))
                        {
                            pending.Push(type);
                        }
                    }
                }
            }
            return false;
        }
    }
}
