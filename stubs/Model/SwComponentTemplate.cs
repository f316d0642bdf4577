// Stand-in for the SystemDesk host: software component types, prototypes, ports, connectors and port interfaces.
using torneTec.SystemDesk.DomainModel.AUTOSAR.GenericStructure.GeneralTemplateClasses;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components.PPortPrototypeSubtypes;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components.PRPortPrototypeSubtypes;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components.RPortPrototypeSubtypes;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components.SwComponentTypeDescriptors;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition.DelegationSwConnectorDescriptors;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition.DelegationSwConnectorSubtypes;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition.PPortInCompositionInstanceRefSubtypes;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition.RPortInCompositionInstanceRefSubtypes;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition.SwComponentPrototypeSubtypes;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Datatype;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.PortInterface;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.VariableDataPrototypeInSystemInstanceRefSubtypes;
using torneTec.SystemDesk.DomainModel.EntityFoundation.Core;
using torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors;

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components
{
    public interface ISwComponentType : IPackageableElement
    {
        IPortsDescriptor Ports { get; }
    }

    public abstract class SwComponentType : PackageableElement, ISwComponentType, ITypeTref
    {
        public IPortsDescriptor Ports => D<PortsDescriptor>();
        public IListDescriptor<IPortGroup> PortGroups => D<ChildList<IPortGroup>>();
    }

    /// <summary>An atomic software component type.</summary>
    public class ApplicationSwComponentType : SwComponentType
    {
    }

    public interface IPortPrototype : IReferrable
    {
    }

    public interface IPPortPrototype : IPortPrototype
    {
        IARPropertyDescriptor<IProvidedInterfaceTref> ProvidedInterfaceTref { get; }
    }

    public interface IRPortPrototype : IPortPrototype
    {
        IARPropertyDescriptor<IRequiredInterfaceTref> RequiredInterfaceTref { get; }
    }

    public interface IPRPortPrototype : IPortPrototype
    {
        IARPropertyDescriptor<IProvidedRequiredInterfaceTref> ProvidedRequiredInterfaceTref { get; }
    }

    public abstract class PortPrototype : ReferrableEntity, IPortPrototype, IOuterPortRef, IContextPortRef
    {
    }

    public class PPortPrototype : PortPrototype, IPPortPrototype, ITargetPPortRef
    {
        public IARPropertyDescriptor<IProvidedInterfaceTref> ProvidedInterfaceTref => D<RefDescriptor<IProvidedInterfaceTref>>();
    }

    public class RPortPrototype : PortPrototype, IRPortPrototype, ITargetRPortRef
    {
        public IARPropertyDescriptor<IRequiredInterfaceTref> RequiredInterfaceTref => D<RefDescriptor<IRequiredInterfaceTref>>();
    }

    public class PRPortPrototype : PortPrototype, IPRPortPrototype, ITargetPPortRef, ITargetRPortRef
    {
        public IARPropertyDescriptor<IProvidedRequiredInterfaceTref> ProvidedRequiredInterfaceTref => D<RefDescriptor<IProvidedRequiredInterfaceTref>>();
    }

    public interface IPortGroup : IReferrable
    {
        IListDescriptor<IInnerPortGroupInCompositionInstanceRef> InnerGroupIrefs { get; }
    }

    public class PortGroup : ReferrableEntity, IPortGroup
    {
        public IListDescriptor<IInnerPortGroupInCompositionInstanceRef> InnerGroupIrefs => D<ChildList<IInnerPortGroupInCompositionInstanceRef>>();
    }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components.SwComponentTypeDescriptors
{
    public interface IPortsDescriptor : IListDescriptor<IPortPrototype>
    {
        IPPortPrototype AddNewPPortPrototype();
        IRPortPrototype AddNewRPortPrototype();
        IPRPortPrototype AddNewPRPortPrototype();
    }

    public class PortsDescriptor : ChildList<IPortPrototype>, IPortsDescriptor
    {
        public IPPortPrototype AddNewPPortPrototype() => AddNew<IPPortPrototype>();
        public IRPortPrototype AddNewRPortPrototype() => AddNew<IRPortPrototype>();
        public IPRPortPrototype AddNewPRPortPrototype() => AddNew<IPRPortPrototype>();
    }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components.PPortPrototypeSubtypes
{
    /// <summary>What a provided interface reference may point at.</summary>
    public interface IProvidedInterfaceTref : IPortInterface { }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components.RPortPrototypeSubtypes
{
    public interface IRequiredInterfaceTref : IPortInterface { }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components.PRPortPrototypeSubtypes
{
    public interface IProvidedRequiredInterfaceTref : IPortInterface { }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition
{
    public interface ISwComponentPrototype : IReferrable
    {
        IARPropertyDescriptor<ITypeTref> TypeTref { get; }
    }

    public class SwComponentPrototype : ReferrableEntity, ISwComponentPrototype
    {
        public IARPropertyDescriptor<ITypeTref> TypeTref => D<RefDescriptor<ITypeTref>>();
    }

    public interface ICompositionSwComponentType : ISwComponentType
    {
        IListDescriptor<ISwComponentPrototype> Components { get; }
        IConnectorsDescriptor Connectors { get; }
    }

    public class CompositionSwComponentType : SwComponentType, ICompositionSwComponentType
    {
        public IListDescriptor<ISwComponentPrototype> Components => D<ChildList<ISwComponentPrototype>>();
        public IConnectorsDescriptor Connectors => D<ConnectorsDescriptor>();
    }

    public interface IConnectorsDescriptor : IListDescriptor<ISwConnector>
    {
        IDelegationSwConnector AddNewDelegationSwConnector();
    }

    public class ConnectorsDescriptor : ChildList<ISwConnector>, IConnectorsDescriptor
    {
        public IDelegationSwConnector AddNewDelegationSwConnector() => AddNew<IDelegationSwConnector>();
    }

    public interface ISwConnector : IReferrable
    {
        IARPropertyDescriptor<IPortInterfaceMapping> MappingRef { get; }
    }

    public abstract class SwConnector : ReferrableEntity, ISwConnector
    {
        public IARPropertyDescriptor<IPortInterfaceMapping> MappingRef => D<RefDescriptor<IPortInterfaceMapping>>();
    }

    public interface IAssemblySwConnector : ISwConnector
    {
        IPropertyDescriptor<IPPortInCompositionInstanceRef> ProviderIref { get; }
        IPropertyDescriptor<IRPortInCompositionInstanceRef> RequesterIref { get; }
    }

    public class AssemblySwConnector : SwConnector, IAssemblySwConnector
    {
        public IPropertyDescriptor<IPPortInCompositionInstanceRef> ProviderIref => D<ChildDescriptor<IPPortInCompositionInstanceRef>>();
        public IPropertyDescriptor<IRPortInCompositionInstanceRef> RequesterIref => D<ChildDescriptor<IRPortInCompositionInstanceRef>>();
    }

    public interface IDelegationSwConnector : ISwConnector
    {
        IInnerPortIrefDescriptor InnerPortIref { get; }
        IARPropertyDescriptor<IOuterPortRef> OuterPortRef { get; }
    }

    public class DelegationSwConnector : SwConnector, IDelegationSwConnector
    {
        public IInnerPortIrefDescriptor InnerPortIref => D<InnerPortIrefDescriptor>();
        public IARPropertyDescriptor<IOuterPortRef> OuterPortRef => D<RefDescriptor<IOuterPortRef>>();
    }

    public interface IPassThroughSwConnector : ISwConnector
    {
        IARPropertyDescriptor<IPortPrototype> ProvidedOuterPortRef { get; }
        IARPropertyDescriptor<IPortPrototype> RequiredOuterPortRef { get; }
    }

    public class PassThroughSwConnector : SwConnector, IPassThroughSwConnector
    {
        public IARPropertyDescriptor<IPortPrototype> ProvidedOuterPortRef => D<RefDescriptor<IPortPrototype>>();
        public IARPropertyDescriptor<IPortPrototype> RequiredOuterPortRef => D<RefDescriptor<IPortPrototype>>();
    }

    public interface IPortInCompositionTypeInstanceRef : IBaseElement
    {
    }

    public interface IPPortInCompositionInstanceRef : IPortInCompositionTypeInstanceRef
    {
        IARPropertyDescriptor<ISwComponentPrototype> ContextComponentRef { get; }
        IARPropertyDescriptor<ITargetPPortRef> TargetPPortRef { get; }
    }

    public class PPortInCompositionInstanceRef : Entity, IPPortInCompositionInstanceRef
    {
        public IARPropertyDescriptor<ISwComponentPrototype> ContextComponentRef => D<RefDescriptor<ISwComponentPrototype>>();
        public IARPropertyDescriptor<ITargetPPortRef> TargetPPortRef => D<RefDescriptor<ITargetPPortRef>>();
    }

    public interface IRPortInCompositionInstanceRef : IPortInCompositionTypeInstanceRef
    {
        IARPropertyDescriptor<ISwComponentPrototype> ContextComponentRef { get; }
        IARPropertyDescriptor<ITargetRPortRef> TargetRPortRef { get; }
    }

    public class RPortInCompositionInstanceRef : Entity, IRPortInCompositionInstanceRef
    {
        public IARPropertyDescriptor<ISwComponentPrototype> ContextComponentRef => D<RefDescriptor<ISwComponentPrototype>>();
        public IARPropertyDescriptor<ITargetRPortRef> TargetRPortRef => D<RefDescriptor<ITargetRPortRef>>();
    }

    public interface IInnerPortGroupInCompositionInstanceRef : IBaseElement
    {
        IARListDescriptor<ISwComponentPrototype> ContextRef { get; }
        IARPropertyDescriptor<IPortGroup> TargetRef { get; }
    }

    public class InnerPortGroupInCompositionInstanceRef : Entity, IInnerPortGroupInCompositionInstanceRef
    {
        public IARListDescriptor<ISwComponentPrototype> ContextRef => D<RefList<ISwComponentPrototype>>();
        public IARPropertyDescriptor<IPortGroup> TargetRef => D<RefDescriptor<IPortGroup>>();
    }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition.DelegationSwConnectorDescriptors
{
    public interface IInnerPortIrefDescriptor : IPropertyDescriptor<IPortInCompositionTypeInstanceRef>
    {
        IPPortInCompositionInstanceRef SetNewPPortInCompositionInstanceRef();
        IRPortInCompositionInstanceRef SetNewRPortInCompositionInstanceRef();
    }

    public class InnerPortIrefDescriptor : ChildDescriptor<IPortInCompositionTypeInstanceRef>, IInnerPortIrefDescriptor
    {
        public IPPortInCompositionInstanceRef SetNewPPortInCompositionInstanceRef() => SetNew<IPPortInCompositionInstanceRef>();
        public IRPortInCompositionInstanceRef SetNewRPortInCompositionInstanceRef() => SetNew<IRPortInCompositionInstanceRef>();
    }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition.DelegationSwConnectorSubtypes
{
    /// <summary>What the outer port of a delegation connector may be.</summary>
    public interface IOuterPortRef : IPortPrototype { }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition.PPortInCompositionInstanceRefSubtypes
{
    public interface ITargetPPortRef : IPortPrototype { }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition.RPortInCompositionInstanceRefSubtypes
{
    public interface ITargetRPortRef : IPortPrototype { }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition.SwComponentPrototypeSubtypes
{
    /// <summary>What the type of a component prototype may be.</summary>
    public interface ITypeTref : ISwComponentType { }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Datatype
{
    public interface IVariableDataPrototype : IReferrable
    {
    }

    public class VariableDataPrototype : ReferrableEntity, IVariableDataPrototype
    {
    }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.PortInterface
{
    public interface IPortInterface : IPackageableElement
    {
    }

    public interface ISenderReceiverInterface : IPortInterface
    {
        IListDescriptor<IVariableDataPrototype> DataElements { get; }
    }

    public class SenderReceiverInterface : PackageableElement, ISenderReceiverInterface, IProvidedInterfaceTref, IRequiredInterfaceTref, IProvidedRequiredInterfaceTref
    {
        public IListDescriptor<IVariableDataPrototype> DataElements => D<ChildList<IVariableDataPrototype>>();
    }

    public interface IPortInterfaceMapping : IReferrable
    {
    }

    public interface IVariableAndParameterInterfaceMapping : IPortInterfaceMapping
    {
        ChildList<IDataPrototypeMapping> DataMappings { get; }
    }

    public class VariableAndParameterInterfaceMapping : ReferrableEntity, IVariableAndParameterInterfaceMapping
    {
        public ChildList<IDataPrototypeMapping> DataMappings => D<ChildList<IDataPrototypeMapping>>();
    }

    public interface IDataPrototypeMapping : IBaseElement
    {
        IARPropertyDescriptor<IVariableDataPrototype> FirstDataPrototypeRef { get; }
        IARPropertyDescriptor<IVariableDataPrototype> SecondDataPrototypeRef { get; }
    }

    public class DataPrototypeMapping : Entity, IDataPrototypeMapping
    {
        public IARPropertyDescriptor<IVariableDataPrototype> FirstDataPrototypeRef => D<RefDescriptor<IVariableDataPrototype>>();
        public IARPropertyDescriptor<IVariableDataPrototype> SecondDataPrototypeRef => D<RefDescriptor<IVariableDataPrototype>>();
    }

    public interface IPortInterfaceMappingSet : IPackageableElement
    {
        IPortInterfaceMappingsDescriptor PortInterfaceMappings { get; }
    }

    public class PortInterfaceMappingSet : PackageableElement, IPortInterfaceMappingSet
    {
        public IPortInterfaceMappingsDescriptor PortInterfaceMappings => D<PortInterfaceMappingsDescriptor>();
    }

    public interface IPortInterfaceMappingsDescriptor : IListDescriptor<IPortInterfaceMapping>
    {
        IVariableAndParameterInterfaceMapping AddNewVariableAndParameterInterfaceMapping();
    }

    public class PortInterfaceMappingsDescriptor : ChildList<IPortInterfaceMapping>, IPortInterfaceMappingsDescriptor
    {
        public IVariableAndParameterInterfaceMapping AddNewVariableAndParameterInterfaceMapping() => AddNew<IVariableAndParameterInterfaceMapping>();
    }
}
