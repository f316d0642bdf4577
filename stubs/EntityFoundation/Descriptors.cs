// Stand-in for the SystemDesk host: property descriptors of the entity model (values, aggregations, references).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using torneTec.SystemDesk.DomainModel.EntityFoundation;
using torneTec.SystemDesk.DomainModel.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;

namespace torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors
{
    public interface IBaseDescriptor
    {
        string GetGuiPropertyName { get; }
    }

    public interface IPropertyDescriptor<out T> : IBaseDescriptor
    {
        T Value { get; }
    }

    public interface IARPropertyDescriptor : IBaseDescriptor
    {
        object GetValue { get; }
        ObjectReferenceState AUTOSARReference { get; }
    }

    public interface IARPropertyDescriptor<T> : IARPropertyDescriptor, IPropertyDescriptor<T>
    {
        void Set(T value);
        bool TrySet(T value);
        TV ValueAs<TV>();
    }

    public interface IListDescriptor<T> : IBaseDescriptor, IList<T>
    {
    }

    public interface IARListDescriptor : IBaseDescriptor
    {
        IEnumerable<ObjectReferenceState> AUTOSARReferences { get; }
    }

    public interface IARListDescriptor<T> : IARListDescriptor, IListDescriptor<T>
    {
    }

    public enum ORTargetAccessErrorKind { None, NotSet, NotFound, Deleted }

    public class ExportInformation
    {
        public string Dest { get; internal set; }
    }

    /// <summary>What a reference currently points at, and what is wrong with it.</summary>
    public class ObjectReferenceState
    {
        public ORTargetAccessErrorKind AccessError { get; internal set; }
        public IBaseElement Target { get; internal set; }
        public string MessageText { get; internal set; }
        public ExportInformation ExportInformation { get; } = new ExportInformation();
    }

    /// <summary>Base of all descriptors: knows its owner element and its property name.</summary>
    public abstract class Descriptor : IBaseDescriptor
    {
        public Entity OwnerElement { get; internal set; }
        public string Name { get; internal set; }
        public string GetGuiPropertyName => Name;

        internal virtual IEnumerable<Entity> Children => Enumerable.Empty<Entity>();
        internal virtual IEnumerable<Reference> References => Enumerable.Empty<Reference>();
        internal virtual void Detach(Entity child) { }
        internal virtual void AddEntity(Entity child) => throw new NotSupportedException(Name + " holds no elements");
        internal virtual void AddReference(Reference reference) => throw new NotSupportedException(Name + " holds no references");
        internal abstract void CopyTo(Descriptor target, CloneProtocol protocol);

        internal void Attach(Entity child)
        {
            if (child.Holder != null && !child.IsDeleted)
                child.Holder.Detach(child);
            child.Holder = this;
        }
    }

    public class ValueDescriptor<T> : Descriptor
    {
        public T Value { get; private set; }
        public void Set(T value) => Value = value;
        internal override void CopyTo(Descriptor target, CloneProtocol protocol) => ((ValueDescriptor<T>)target).Set(Value);
    }

    /// <summary>A single aggregated child.</summary>
    public class ChildDescriptor<T> : Descriptor, IPropertyDescriptor<T> where T : class
    {
        Entity child;
        public T Value => child as T;
        internal override IEnumerable<Entity> Children => child == null ? Enumerable.Empty<Entity>() : new[] { child };

        public void Set(T value)
        {
            child?.Delete();
            child = value as Entity;
            if (child != null)
                Attach(child);
        }

        public T SetNew(bool withDefaults = false) => SetNew<T>();

        protected TC SetNew<TC>() where TC : class
        {
            var created = Entity.CreateFor(typeof(TC));
            Set((T)created);
            return (TC)created;
        }

        internal override void AddEntity(Entity e) => Set((T)(object)e);

        internal override void Detach(Entity e)
        {
            if (child == e)
                child = null;
        }

        internal override void CopyTo(Descriptor target, CloneProtocol protocol)
        {
            if (child != null)
                ((ChildDescriptor<T>)target).Set((T)(object)child.CloneTree(protocol));
        }
    }

    /// <summary>List operations shared by aggregation and reference lists.</summary>
    public abstract class ListDescriptor<T> : Descriptor, IListDescriptor<T> where T : class
    {
        protected abstract List<T> View { get; }
        public abstract void Insert(int index, T item);
        public abstract void RemoveAt(int index);

        public T this[int index] { get => View[index]; set { RemoveAt(index); Insert(index, value); } }
        public int Count => View.Count;
        public bool IsReadOnly => false;
        public void Add(T item) => Insert(Count, item);
        public void Clear() { while (Count > 0) RemoveAt(Count - 1); }
        public bool Contains(T item) => View.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => View.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => View.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public int IndexOf(T item) => View.IndexOf(item);

        public bool Remove(T item)
        {
            var index = item == null ? -1 : IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }
    }

    /// <summary>An aggregation list: removing an element deletes it.</summary>
    public class ChildList<T> : ListDescriptor<T> where T : class
    {
        readonly List<Entity> items = new List<Entity>();
        protected override List<T> View => items.Cast<T>().ToList();
        internal override IEnumerable<Entity> Children => items.ToArray();

        public override void Insert(int index, T item)
        {
            var entity = (Entity)(object)item;
            Attach(entity);
            items.Insert(Math.Min(index, items.Count), entity);
        }

        public override void RemoveAt(int index) => items[index].Delete();

        internal override void Detach(Entity child) => items.Remove(child);
        internal override void AddEntity(Entity child) => Add((T)(object)child);

        /// <summary>Creates an element of the given class with a default short name unique among its siblings.</summary>
        public TC AddNew<TC>() where TC : class
        {
            var created = Entity.CreateFor(typeof(TC));
            if (created is Entity.IHasShortName named)
                named.ShortName.Set(ElementNameHelper.CreateNewDefaultName(OwnerElement, created.GetType().Name, created.GetType().Name));
            Add((T)created);
            return (TC)created;
        }

        public T AddNew() => AddNew<T>();

        internal override void CopyTo(Descriptor target, CloneProtocol protocol)
        {
            foreach (var child in items.ToArray())
                ((ChildList<T>)target).Add((T)(object)child.CloneTree(protocol));
        }
    }

    /// <summary>One reference slot: a target, or the path and DEST read on load that did not resolve.</summary>
    public class Reference
    {
        internal Entity Target;
        internal string Path;
        internal string Dest;

        internal void Set(object target)
        {
            Target = target as Entity;
            Path = null;
            Dest = null;
        }

        internal ObjectReferenceState State
        {
            get
            {
                var state = new ObjectReferenceState { Target = Target };
                if (Target != null)
                {
                    state.ExportInformation.Dest = Entity.TagOf(Target.GetType());
                    if (Target.IsDeleted && !Target.GetProject().IsResolveDelayed)
                    {
                        state.AccessError = ORTargetAccessErrorKind.Deleted;
                        state.MessageText = $"The target '{Target.AUTOSARPathName}' was deleted";
                    }
                }
                else if (Path == null)
                {
                    state.AccessError = ORTargetAccessErrorKind.NotSet;
                    state.MessageText = "The reference is not set";
                }
                else
                {
                    state.ExportInformation.Dest = Dest;
                    state.AccessError = ORTargetAccessErrorKind.NotFound;
                    state.MessageText = $"The target '{Path}' ({Dest}) was not found";
                }
                return state;
            }
        }

        internal Reference CopyRef() => new Reference { Target = Target, Path = Path, Dest = Dest };
    }

    public class RefDescriptor<T> : Descriptor, IARPropertyDescriptor<T> where T : class
    {
        internal Reference Reference = new Reference();
        internal override IEnumerable<Reference> References => new[] { Reference };
        internal override void AddReference(Reference reference) => Reference = reference;

        public T Value => Reference.Target as T;
        public object GetValue => Reference.Target;
        public ObjectReferenceState AUTOSARReference => Reference.State;
        public void Set(T value) => Reference.Set(value);

        public bool TrySet(T value)
        {
            Set(value);
            return true;
        }

        public TV ValueAs<TV>() => Reference.Target is TV value ? value : default;

        internal override void CopyTo(Descriptor target, CloneProtocol protocol) => ((RefDescriptor<T>)target).Reference = Reference.CopyRef();
    }

    public class RefList<T> : ListDescriptor<T>, IARListDescriptor<T> where T : class
    {
        internal readonly List<Reference> Slots = new List<Reference>();
        protected override List<T> View => Slots.Select(slot => slot.Target as T).ToList();
        internal override IEnumerable<Reference> References => Slots;
        internal override void AddReference(Reference reference) => Slots.Add(reference);
        public IEnumerable<ObjectReferenceState> AUTOSARReferences => Slots.Select(slot => slot.State).ToList();

        public override void Insert(int index, T item)
        {
            var slot = new Reference();
            slot.Set(item);
            Slots.Insert(index, slot);
        }

        public override void RemoveAt(int index) => Slots.RemoveAt(index);

        internal override void CopyTo(Descriptor target, CloneProtocol protocol) =>
            ((RefList<T>)target).Slots.AddRange(Slots.Select(slot => slot.CopyRef()));
    }
}
