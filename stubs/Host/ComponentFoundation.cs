// Stand-in for the SystemDesk host: the service registry and the component base classes.

using System;
using System.Collections.Generic;
using torneTec.SystemDesk.Core.MessageHelper;

namespace torneTec.SystemDesk.ComponentFoundation;

public static class ServiceProvider
{
    private static readonly Dictionary<Type, object> Services = new Dictionary<Type, object>
    {
        [typeof(IMessageForwarder)] = new MessageForwarder(),
    };

    public static void Register<T>(T service)
    {
        lock (Services) { Services[typeof(T)] = service; }
    }

    public static T TryGetService<T>()
    {
        lock (Services)
        {
            return Services.TryGetValue(typeof(T), out object service) ? (T)service : default;
        }
    }
}

public abstract class ComponentBase
{
    // Called by the host after it created the component.
    public void Load() => CreateAndPublishParts();

    protected abstract void CreateAndPublishParts();

    protected TPart CreateIncludedComponentPart<TPart, TContract>() where TPart : TContract, new()
    {
        var part = new TPart();
        if (part is IComponentPart componentPart)
        {
            componentPart.SetComponent(this);
        }

        ServiceProvider.Register<TContract>(part);
        return part;
    }
}

// Lets ComponentBase set the component of a part without knowing its generic type.
internal interface IComponentPart
{
    void SetComponent(ComponentBase component);
}

public abstract class ComponentPartBase<TComponent> : IComponentPart where TComponent : ComponentBase
{
    public TComponent Component { get; internal set; }

    void IComponentPart.SetComponent(ComponentBase component) => Component = (TComponent)component;
}
