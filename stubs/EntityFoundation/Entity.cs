// Stand-in for the SystemDesk host: the model element base (owner, deletion, paths, copies, reflection over descriptors).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;

namespace torneTec.SystemDesk.DomainModel.EntityFoundation.Core
{
    public interface IBaseElement
    {
        IBaseElement Owner { get; }
        bool IsDeleted { get; }
        void Delete();
    }

    /// <summary>Base of every model class; its descriptor-typed public properties are its content.</summary>
    public abstract class Entity : IBaseElement
    {
        internal interface IHasShortName
        {
            ValueDescriptor<string> ShortName { get; }
        }

        static readonly ConcurrentDictionary<Type, PropertyInfo[]> DescriptorProperties = new ConcurrentDictionary<Type, PropertyInfo[]>();
        readonly Dictionary<string, Descriptor> descriptors = new Dictionary<string, Descriptor>();

        internal Descriptor Holder;
        internal Project Project;

        public IBaseElement Owner => Holder?.OwnerElement;
        public bool IsDeleted { get; private set; }

        /// <summary>The outermost element (AUTOSAR or ECU configuration root).</summary>
        public IBaseElement RootAutosar
        {
            get
            {
                Entity e = this;
                while (e.Holder?.OwnerElement != null)
                    e = e.Holder.OwnerElement;
                return e;
            }
        }

        public string AUTOSARPathName
        {
            get
            {
                var names = new List<string>();
                for (Entity e = this; e != null; e = e.Holder?.OwnerElement)
                    if (e is IHasShortName named)
                        names.Insert(0, named.ShortName.Value);
                return "/" + string.Join("/", names);
            }
        }

        public void Delete()
        {
            if (IsDeleted)
                return;
            Holder?.Detach(this);
            MarkDeleted();
        }

        void MarkDeleted()
        {
            IsDeleted = true;
            foreach (var child in Children())
                child.MarkDeleted();
        }

        /// <summary>Returns the descriptor of the calling property, creating it on first use.</summary>
        protected TD D<TD>([CallerMemberName] string name = null) where TD : Descriptor, new()
        {
            if (!descriptors.TryGetValue(name, out var descriptor))
                descriptors[name] = descriptor = new TD { OwnerElement = this, Name = name };
            return (TD)descriptor;
        }

        internal IEnumerable<Descriptor> Descriptors() =>
            DescriptorProperties.GetOrAdd(GetType(), type => type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => typeof(IBaseDescriptor).IsAssignableFrom(p.PropertyType))
                    .OrderBy(p => Depth(p.DeclaringType)).ThenBy(p => p.MetadataToken).ToArray())
                .Select(p => (Descriptor)p.GetValue(this));

        static int Depth(Type type) => type.BaseType == null ? 0 : 1 + Depth(type.BaseType);

        internal IEnumerable<Entity> Children() => Descriptors().SelectMany(d => d.Children);

        internal IEnumerable<Entity> SelfAndDescendants() => new[] { this }.Concat(Children().SelectMany(c => c.SelfAndDescendants()));

        /// <summary>Copies this element and its aggregated descendants; references still point at the originals.</summary>
        internal Entity CloneTree(CloneProtocol protocol)
        {
            var copy = (Entity)Activator.CreateInstance(GetType());
            protocol[this] = copy;
            foreach (var pair in Descriptors().Zip(copy.Descriptors()))
                pair.First.CopyTo(pair.Second, protocol);
            return copy;
        }

        /// <summary>Creates the model class that implements the given model interface (IFoo -> Foo).</summary>
        internal static object CreateFor(Type type)
        {
            if (type.IsInterface)
                type = type.Assembly.GetType(type.Namespace + "." + type.Name.Substring(1))
                    ?? throw new InvalidOperationException("No model class for " + type.Name);
            return Activator.CreateInstance(type);
        }

        /// <summary>The XML tag of a class or property name: EcuInstance -> ECU-INSTANCE.</summary>
        public static string TagOf(Type type) => TagOf(type.Name);

        public override string ToString() => AUTOSARPathName;

        public static string TagOf(string name) => Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", "-").ToUpperInvariant();
    }

    /// <summary>An element with a short name.</summary>
    public abstract class ReferrableEntity : Entity, Entity.IHasShortName
    {
        public ValueDescriptor<string> ShortName => D<ValueDescriptor<string>>();
    }

    public static class ElementNameHelper
    {
        /// <summary>A name based on baseName that no child of parent has yet.</summary>
        public static string CreateNewDefaultName(IBaseElement parent, string typeName, string baseName)
        {
            var taken = new HashSet<string>(((Entity)parent)?.Children().OfType<Entity.IHasShortName>().Select(c => c.ShortName.Value) ?? Enumerable.Empty<string>());
            var name = baseName ?? typeName;
            for (var i = 1; taken.Contains(name); i++)
                name = (baseName ?? typeName) + "_" + i;
            return name;
        }

        /// <summary>The name and path shown for an element in a message.</summary>
        public static void GetMessageInfos(IBaseElement element, out string name, out string path)
        {
            var entity = (Entity)element;
            name = (entity as Entity.IHasShortName)?.ShortName.Value ?? entity?.GetType().Name ?? "";
            path = entity?.AUTOSARPathName ?? "";
            if (entity != null)
                name += " (" + path + ")";
        }
    }

    /// <summary>Extension that copies an element without handing out the clone protocol.</summary>
    public static class EntityCopyExtensions
    {
        public static T DeepCopyForSystemExtract<T>(this T element) where T : class, IBaseElement
        {
            ICloneProtocol protocol = null;
            return element.DeepCopyForSystemExtract(ref protocol);
        }
    }
}

namespace torneTec.SystemDesk.Entities.EntityFoundation.Core
{
    using torneTec.SystemDesk.DomainModel.EntityFoundation.Core;

    /// <summary>Original -> copy of every element of a deep copy.</summary>
    public interface ICloneProtocol : IDictionary
    {
        void ForceUnresolvedORefsToCloneOrOriginal();
    }

    public class CloneProtocol : OrderedDictionary, ICloneProtocol
    {
        /// <summary>Points each reference of the copies whose target was copied at that copy.</summary>
        public void ForceUnresolvedORefsToCloneOrOriginal()
        {
            foreach (var copy in Values.OfType<Entity>().ToArray())
                foreach (var reference in copy.Descriptors().SelectMany(d => d.References))
                    if (reference.Target != null && Contains(reference.Target))
                        reference.Target = (Entity)this[reference.Target];
        }
    }

    public static class CloneExtensions
    {
        /// <summary>Copies the element with its aggregated descendants next to the original.</summary>
        public static T DeepCopyForSystemExtract<T>(this T element, ref ICloneProtocol protocol) where T : class, IBaseElement
        {
            var original = (Entity)(object)element;
            var cloneProtocol = new CloneProtocol();
            var copy = original.CloneTree(cloneProtocol);
            original.Holder.AddEntity(copy);
            protocol = cloneProtocol;
            return (T)(object)copy;
        }
    }

    public static class CloneOutExtensions
    {
        public static T DeepCopyForSystemExtract<T>(this T element, out ICloneProtocol protocol) where T : class, IBaseElement
        {
            protocol = null;
            return element.DeepCopyForSystemExtract(ref protocol);
        }
    }

    public static class TempElementMonitorStatic
    {
        public static IDisposable TempElementCreation() => new Scope(null);
    }
}

namespace torneTec.SystemDesk.DomainModel.EntityFoundation
{
    using System.Linq;
    using torneTec.SystemDesk.DomainModel.EntityFoundation.Core;
    using torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors;

    /// <summary>A loaded model.</summary>
    public class Project
    {
        int delayDepth;

        public Project(string name, IBaseElement root)
        {
            Name.Set(name);
            Root = root;
            ((Entity)root).Project = this;
        }

        public ValueDescriptor<string> Name { get; } = new ValueDescriptor<string>();
        public IBaseElement Root { get; }

        /// <summary>The element with the given AUTOSAR path, or null.</summary>
        public IBaseElement FindByPath(string path) =>
            ((Entity)Root).SelfAndDescendants().FirstOrDefault(e => e is Entity.IHasShortName && e.AUTOSARPathName == path);
        internal bool IsResolveDelayed => delayDepth > 0;

        /// <summary>While open, deleted targets are not reported as deleted.</summary>
        public IDisposable DelayTargetResolve()
        {
            delayDepth++;
            return new Scope(() => delayDepth--);
        }
    }

    public static class ProjectExtensions
    {
        public static Project GetProject(this IBaseElement element) => ((Entity)((Entity)element).RootAutosar).Project;
    }
}
