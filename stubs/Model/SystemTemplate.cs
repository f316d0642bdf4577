// Stand-in for the SystemDesk host: the System with its mappings, instance references and constraints.
using System.Linq;
using torneTec.SystemDesk.DomainModel.AUTOSAR.GenericStructure.GeneralTemplateClasses;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Datatype;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.PortInterface;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.DataMapping;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.ECUResourceMapping;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.Fibex.FibexCore;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.SignalPaths;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.SWmapping;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.SystemSignal;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.VariableDataPrototypeInSystemInstanceRefSubtypes;
using torneTec.SystemDesk.DomainModel.EntityFoundation.Core;
using torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors;

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate
{
    public interface ISystem : IPackageableElement
    {
        ValueDescriptor<string> Category { get; }
        IBaseElement RootAutosar { get; }
        IListDescriptor<IFibexElementRefConditional> FibexElements { get; }
        IListDescriptor<IRootSwCompositionPrototype> RootSoftwareCompositions { get; }
        IListDescriptor<ISystemMapping> Mappings { get; }
        IPortInterfaceMappingSet CreatePortInterfaceMappingSetForSystemExtract();
    }

    public interface IRootSwCompositionPrototype : IReferrable
    {
        IARPropertyDescriptor<ICompositionSwComponentType> SoftwareCompositionTref { get; }
    }

    public class RootSwCompositionPrototype : ReferrableEntity, IRootSwCompositionPrototype
    {
        public IARPropertyDescriptor<ICompositionSwComponentType> SoftwareCompositionTref => D<RefDescriptor<ICompositionSwComponentType>>();
    }

    public interface ISystemMapping : IReferrable
    {
        IListDescriptor<ISwcToEcuMapping> SwMappings { get; }
        IListDescriptor<ISwcToImplMapping> SwImplMappings { get; }
        IListDescriptor<IECUMapping> EcuResourceMappings { get; }
        IListDescriptor<IEcuResourceEstimation> ResourceEstimations { get; }
        IDataMappingsDescriptor DataMappings { get; }
        IListDescriptor<IMappingConstraint> MappingConstraints { get; }
        IListDescriptor<ISignalPathConstraint> SignalPathConstraints { get; }
    }

    public interface IDataMappingsDescriptor : IListDescriptor<IDataMapping>
    {
        ISenderReceiverToSignalMapping AddNewSenderReceiverToSignalMapping(bool withDefaults);
        ISenderReceiverToSignalGroupMapping AddNewSenderReceiverToSignalGroupMapping(bool withDefaults);
    }

    public class DataMappingsDescriptor : ChildList<IDataMapping>, IDataMappingsDescriptor
    {
        public ISenderReceiverToSignalMapping AddNewSenderReceiverToSignalMapping(bool withDefaults) => AddNew<ISenderReceiverToSignalMapping>();
        public ISenderReceiverToSignalGroupMapping AddNewSenderReceiverToSignalGroupMapping(bool withDefaults) => AddNew<ISenderReceiverToSignalGroupMapping>();
    }

    /// <summary>Common part of the instance references into a root composition.</summary>
    public abstract class InSystemInstanceRef : Entity
    {
        public IARPropertyDescriptor<IRootSwCompositionPrototype> ContextCompositionRef => D<RefDescriptor<IRootSwCompositionPrototype>>();
        public IARListDescriptor<ISwComponentPrototype> ContextComponentRef => D<RefList<ISwComponentPrototype>>();
    }

    public interface IInSystemInstanceRef : IBaseElement
    {
        IARPropertyDescriptor<IRootSwCompositionPrototype> ContextCompositionRef { get; }
        IARListDescriptor<ISwComponentPrototype> ContextComponentRef { get; }
    }

    public interface IComponentInSystemInstanceRef : IInSystemInstanceRef
    {
        IARPropertyDescriptor<ISwComponentPrototype> TargetComponentRef { get; }
    }

    public class ComponentInSystemInstanceRef : InSystemInstanceRef, IComponentInSystemInstanceRef
    {
        public IARPropertyDescriptor<ISwComponentPrototype> TargetComponentRef => D<RefDescriptor<ISwComponentPrototype>>();
    }

    public interface IOperationInSystemInstanceRef : IInSystemInstanceRef
    {
        IARPropertyDescriptor<IPortPrototype> ContextPortRef { get; }
        IARPropertyDescriptor<IReferrable> TargetOperationRef { get; }
    }

    public class OperationInSystemInstanceRef : InSystemInstanceRef, IOperationInSystemInstanceRef
    {
        public IARPropertyDescriptor<IPortPrototype> ContextPortRef => D<RefDescriptor<IPortPrototype>>();
        public IARPropertyDescriptor<IReferrable> TargetOperationRef => D<RefDescriptor<IReferrable>>();
    }

    public interface IVariableDataPrototypeInSystemInstanceRef : IInSystemInstanceRef
    {
        IARPropertyDescriptor<IContextPortRef> ContextPortRef { get; }
        IARPropertyDescriptor<IVariableDataPrototype> TargetDataPrototypeRef { get; }
    }

    public class VariableDataPrototypeInSystemInstanceRef : InSystemInstanceRef, IVariableDataPrototypeInSystemInstanceRef
    {
        public IARPropertyDescriptor<IContextPortRef> ContextPortRef => D<RefDescriptor<IContextPortRef>>();
        public IARPropertyDescriptor<IVariableDataPrototype> TargetDataPrototypeRef => D<RefDescriptor<IVariableDataPrototype>>();
    }

    public interface IPortGroupInSystemInstanceRef : IInSystemInstanceRef
    {
        IARPropertyDescriptor<IPortGroup> TargetRef { get; }
    }

    public class PortGroupInSystemInstanceRef : InSystemInstanceRef, IPortGroupInSystemInstanceRef
    {
        public IARPropertyDescriptor<IPortGroup> TargetRef => D<RefDescriptor<IPortGroup>>();
    }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.VariableDataPrototypeInSystemInstanceRefSubtypes
{
    /// <summary>What the context port of a data element instance reference may be.</summary>
    public interface IContextPortRef : IPortPrototype { }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.SWmapping
{
    public interface ISwcToEcuMapping : IReferrable
    {
        IARPropertyDescriptor<IEcuInstance> EcuInstanceRef { get; }
        IListDescriptor<IComponentInSystemInstanceRef> ComponentIrefs { get; }
    }

    public class SwcToEcuMapping : ReferrableEntity, ISwcToEcuMapping
    {
        public IARPropertyDescriptor<IEcuInstance> EcuInstanceRef => D<RefDescriptor<IEcuInstance>>();
        public IListDescriptor<IComponentInSystemInstanceRef> ComponentIrefs => D<ChildList<IComponentInSystemInstanceRef>>();
    }

    public interface ISwcToImplMapping : IReferrable
    {
        IListDescriptor<IComponentInSystemInstanceRef> ComponentIrefs { get; }
    }

    public class SwcToImplMapping : ReferrableEntity, ISwcToImplMapping
    {
        public IListDescriptor<IComponentInSystemInstanceRef> ComponentIrefs => D<ChildList<IComponentInSystemInstanceRef>>();
    }

    public interface IEcuResourceEstimation : IBaseElement
    {
        IARPropertyDescriptor<IEcuInstance> EcuInstanceRef { get; }
        IARListDescriptor<ISwcToEcuMapping> SwCompToEcuMappingRefs { get; }
    }

    public interface IMappingConstraint : IBaseElement
    {
    }

    public interface IComponentClustering : IMappingConstraint
    {
        IListDescriptor<IComponentInSystemInstanceRef> ClusteredComponentIrefs { get; }
    }

    public class ComponentClustering : ReferrableEntity, IComponentClustering
    {
        public IListDescriptor<IComponentInSystemInstanceRef> ClusteredComponentIrefs => D<ChildList<IComponentInSystemInstanceRef>>();
    }

    public interface IComponentSeparation : IMappingConstraint
    {
        IListDescriptor<IComponentInSystemInstanceRef> SeparatedComponentIrefs { get; }
    }

    public class ComponentSeparation : ReferrableEntity, IComponentSeparation
    {
        public IListDescriptor<IComponentInSystemInstanceRef> SeparatedComponentIrefs => D<ChildList<IComponentInSystemInstanceRef>>();
    }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.ECUResourceMapping
{
    public interface IECUMapping : IReferrable
    {
        IARPropertyDescriptor<IEcuInstance> EcuInstanceRef { get; }
    }

    public class ECUMapping : ReferrableEntity, IECUMapping
    {
        public IARPropertyDescriptor<IEcuInstance> EcuInstanceRef => D<RefDescriptor<IEcuInstance>>();
    }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.SystemSignal
{
    public interface ISystemSignal : IPackageableElement { }

    public class SystemSignal : PackageableElement, ISystemSignal { }

    public interface ISystemSignalGroup : IPackageableElement { }

    public class SystemSignalGroup : PackageableElement, ISystemSignalGroup { }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.DataMapping
{
    public interface IDataMapping : IBaseElement
    {
    }

    public interface ISenderReceiverToSignalMapping : IDataMapping
    {
        ChildDescriptor<IVariableDataPrototypeInSystemInstanceRef> DataElementIref { get; }
        IARPropertyDescriptor<ISystemSignal> SystemSignalRef { get; }
    }

    public class SenderReceiverToSignalMapping : Entity, ISenderReceiverToSignalMapping
    {
        public ChildDescriptor<IVariableDataPrototypeInSystemInstanceRef> DataElementIref => D<ChildDescriptor<IVariableDataPrototypeInSystemInstanceRef>>();
        public IARPropertyDescriptor<ISystemSignal> SystemSignalRef => D<RefDescriptor<ISystemSignal>>();
    }

    public interface ISenderReceiverToSignalGroupMapping : IDataMapping
    {
        ChildDescriptor<IVariableDataPrototypeInSystemInstanceRef> DataElementIref { get; }
        IARPropertyDescriptor<ISystemSignalGroup> SignalGroupRef { get; }
    }

    public class SenderReceiverToSignalGroupMapping : Entity, ISenderReceiverToSignalGroupMapping
    {
        public ChildDescriptor<IVariableDataPrototypeInSystemInstanceRef> DataElementIref => D<ChildDescriptor<IVariableDataPrototypeInSystemInstanceRef>>();
        public IARPropertyDescriptor<ISystemSignalGroup> SignalGroupRef => D<RefDescriptor<ISystemSignalGroup>>();
    }

    public interface IClientServerToSignalMapping : IDataMapping
    {
        IPropertyDescriptor<IOperationInSystemInstanceRef> ClientServerOperationIref { get; }
    }

    public class ClientServerToSignalMapping : Entity, IClientServerToSignalMapping
    {
        public IPropertyDescriptor<IOperationInSystemInstanceRef> ClientServerOperationIref => D<ChildDescriptor<IOperationInSystemInstanceRef>>();
    }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.SignalPaths
{
    public interface ISignalPathConstraint : IBaseElement
    {
    }

    public interface ISwcToSwcOperationArguments : IBaseElement
    {
        IListDescriptor<IOperationInSystemInstanceRef> OperationIrefs { get; }
    }

    public class SwcToSwcOperationArguments : Entity, ISwcToSwcOperationArguments
    {
        public IListDescriptor<IOperationInSystemInstanceRef> OperationIrefs => D<ChildList<IOperationInSystemInstanceRef>>();
    }

    public interface ISwcToSwcSignal : IBaseElement
    {
        IListDescriptor<IVariableDataPrototypeInSystemInstanceRef> DataElementIrefs { get; }
    }

    public class SwcToSwcSignal : Entity, ISwcToSwcSignal
    {
        public IListDescriptor<IVariableDataPrototypeInSystemInstanceRef> DataElementIrefs => D<ChildList<IVariableDataPrototypeInSystemInstanceRef>>();
    }

    /// <summary>Common part of the common and forbidden signal paths.</summary>
    public abstract class SignalPath : Entity, ISignalPathConstraint
    {
        public IListDescriptor<ISwcToSwcOperationArguments> Operations => D<ChildList<ISwcToSwcOperationArguments>>();
        public IListDescriptor<ISwcToSwcSignal> Signals => D<ChildList<ISwcToSwcSignal>>();
    }

    public interface ICommonSignalPath : ISignalPathConstraint
    {
        IListDescriptor<ISwcToSwcOperationArguments> Operations { get; }
        IListDescriptor<ISwcToSwcSignal> Signals { get; }
    }

    public class CommonSignalPath : SignalPath, ICommonSignalPath { }

    public interface IForbiddenSignalPath : ISignalPathConstraint
    {
        IListDescriptor<ISwcToSwcOperationArguments> Operations { get; }
        IListDescriptor<ISwcToSwcSignal> Signals { get; }
    }

    public class ForbiddenSignalPath : SignalPath, IForbiddenSignalPath { }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.System
{
    public class System : PackageableElement, ISystem
    {
        public ValueDescriptor<string> Category => D<ValueDescriptor<string>>();
        public IListDescriptor<IFibexElementRefConditional> FibexElements => D<ChildList<IFibexElementRefConditional>>();
        public IListDescriptor<IRootSwCompositionPrototype> RootSoftwareCompositions => D<ChildList<IRootSwCompositionPrototype>>();
        public IListDescriptor<ISystemMapping> Mappings => D<ChildList<ISystemMapping>>();

        /// <summary>Creates a new, uniquely named mapping set in the package of this System.</summary>
        public IPortInterfaceMappingSet CreatePortInterfaceMappingSetForSystemExtract() =>
            ((ChildList<IPackageableElement>)OwningPackage.Elements).AddNew<IPortInterfaceMappingSet>();
    }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.SystemMapping
{
    public class SystemMapping : ReferrableEntity, ISystemMapping
    {
        public IListDescriptor<ISwcToEcuMapping> SwMappings => D<ChildList<ISwcToEcuMapping>>();
        public IListDescriptor<ISwcToImplMapping> SwImplMappings => D<ChildList<ISwcToImplMapping>>();
        public IListDescriptor<IECUMapping> EcuResourceMappings => D<ChildList<IECUMapping>>();
        public IListDescriptor<IEcuResourceEstimation> ResourceEstimations => D<ChildList<IEcuResourceEstimation>>();
        public IDataMappingsDescriptor DataMappings => D<DataMappingsDescriptor>();
        public IListDescriptor<IMappingConstraint> MappingConstraints => D<ChildList<IMappingConstraint>>();
        public IListDescriptor<ISignalPathConstraint> SignalPathConstraints => D<ChildList<ISignalPathConstraint>>();
    }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.SystemMapping.EcuResource
{
    public class EcuResourceEstimation : Entity, IEcuResourceEstimation
    {
        public IARPropertyDescriptor<IEcuInstance> EcuInstanceRef => D<RefDescriptor<IEcuInstance>>();
        public IARListDescriptor<ISwcToEcuMapping> SwCompToEcuMappingRefs => D<RefList<ISwcToEcuMapping>>();
    }
}
