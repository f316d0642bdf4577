// Stand-in for the SystemDesk host: FIBEX elements (ECUs, clusters, channels, triggerings, frames, PDUs, signals, gateways, NM).
using System.Collections.Generic;
using System.Linq;
using torneTec.SystemDesk.DomainModel.AUTOSAR.GenericStructure.GeneralTemplateClasses;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.Fibex.FibexCore;
using torneTec.SystemDesk.DomainModel.EntityFoundation.Core;
using torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors;

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.Fibex.FibexCore
{
    /// <summary>
    /// Model element classes whose properties are typed as ChildList for elements they own and as
    /// RefDescriptor or RefList for elements they refer to. Owned elements are connectors, ports,
    /// channels, triggerings, NM ECUs, clusters and nodes; referred elements are frames, PDUs,
    /// signals, signal groups, ports and ECUs. CanCluster's GetPhysicalChannels filters its own
    /// child channel list with OfType, so a type that no channel has gives an empty sequence.
    /// Clusters, channels, frame triggerings, connectors and NM clusters and nodes have only CAN
    /// concrete classes.
    /// </summary>
    public interface IFibexElement : IPackageableElement { }

    public abstract class FibexElement : PackageableElement, IFibexElement { }

    /// <summary>An entry of a System's FIBEX elements.</summary>
    public interface IFibexElementRefConditional : IBaseElement
    {
        IARPropertyDescriptor<IFibexElement> FibexElementRef { get; }
    }

    public class FibexElementRefConditional : Entity, IFibexElementRefConditional
    {
        public IARPropertyDescriptor<IFibexElement> FibexElementRef => D<RefDescriptor<IFibexElement>>();
    }

    public interface IEcuInstance : IFibexElement
    {
        IListDescriptor<ICommunicationConnector> Connectors { get; }
    }

    public class EcuInstance : FibexElement, IEcuInstance
    {
        public IListDescriptor<ICommunicationConnector> Connectors => D<ChildList<ICommunicationConnector>>();
    }

    public interface ICommunicationConnector : IReferrable
    {
        IListDescriptor<ICommConnectorPort> EcuCommPortInstances { get; }
    }

    public class CanCommunicationConnector : ReferrableEntity, ICommunicationConnector
    {
        public IListDescriptor<ICommConnectorPort> EcuCommPortInstances => D<ChildList<ICommConnectorPort>>();
    }

    public interface ICommConnectorPort : IReferrable { }

    public abstract class CommConnectorPort : ReferrableEntity, ICommConnectorPort { }

    public class FramePort : CommConnectorPort { }

    public class IPduPort : CommConnectorPort { }

    public class ISignalPort : CommConnectorPort { }

    public interface ICommunicationCluster : IFibexElement
    {
        IEnumerable<T> GetPhysicalChannels<T>() where T : IPhysicalChannel;
    }

    public class CanCluster : FibexElement, ICommunicationCluster
    {
        public IListDescriptor<IPhysicalChannel> PhysicalChannels => D<ChildList<IPhysicalChannel>>();
        public IEnumerable<T> GetPhysicalChannels<T>() where T : IPhysicalChannel => PhysicalChannels.OfType<T>();
    }

    public interface IPhysicalChannel : IReferrable
    {
        IListDescriptor<ICommunicationConnectorRefConditional> CommConnectors { get; }
        IListDescriptor<IISignalTriggering> ISignalTriggerings { get; }
        IListDescriptor<IPduTriggering> PduTriggerings { get; }
        IListDescriptor<IFrameTriggering> FrameTriggerings { get; }
    }

    public class CanPhysicalChannel : ReferrableEntity, IPhysicalChannel
    {
        public IListDescriptor<ICommunicationConnectorRefConditional> CommConnectors => D<ChildList<ICommunicationConnectorRefConditional>>();
        public IListDescriptor<IISignalTriggering> ISignalTriggerings => D<ChildList<IISignalTriggering>>();
        public IListDescriptor<IPduTriggering> PduTriggerings => D<ChildList<IPduTriggering>>();
        public IListDescriptor<IFrameTriggering> FrameTriggerings => D<ChildList<IFrameTriggering>>();
    }

    public interface ICommunicationConnectorRefConditional : IBaseElement
    {
        IARPropertyDescriptor<ICommunicationConnector> CommunicationConnectorRef { get; }
    }

    public class CommunicationConnectorRefConditional : Entity, ICommunicationConnectorRefConditional
    {
        public IARPropertyDescriptor<ICommunicationConnector> CommunicationConnectorRef => D<RefDescriptor<ICommunicationConnector>>();
    }

    public interface IISignalTriggering : IReferrable
    {
        IARListDescriptor<ICommConnectorPort> ISignalPortRefs { get; }
        IARPropertyDescriptor<IISignal> ISignalRef { get; }
        IARPropertyDescriptor<IISignalGroup> ISignalGroupRef { get; }
    }

    public class ISignalTriggering : ReferrableEntity, IISignalTriggering
    {
        public IARListDescriptor<ICommConnectorPort> ISignalPortRefs => D<RefList<ICommConnectorPort>>();
        public IARPropertyDescriptor<IISignal> ISignalRef => D<RefDescriptor<IISignal>>();
        public IARPropertyDescriptor<IISignalGroup> ISignalGroupRef => D<RefDescriptor<IISignalGroup>>();
    }

    public interface IPduTriggering : IReferrable
    {
        IARListDescriptor<ICommConnectorPort> IPduPortRefs { get; }
        IARPropertyDescriptor<I_Pdu> IPduRef { get; }
    }

    public class PduTriggering : ReferrableEntity, IPduTriggering
    {
        public IARListDescriptor<ICommConnectorPort> IPduPortRefs => D<RefList<ICommConnectorPort>>();
        public IARPropertyDescriptor<I_Pdu> IPduRef => D<RefDescriptor<I_Pdu>>();
    }

    public interface IFrameTriggering : IReferrable
    {
        IARListDescriptor<ICommConnectorPort> FramePortRefs { get; }
        IARPropertyDescriptor<IFrame> FrameRef { get; }
    }

    public class CanFrameTriggering : ReferrableEntity, IFrameTriggering
    {
        public IARListDescriptor<ICommConnectorPort> FramePortRefs => D<RefList<ICommConnectorPort>>();
        public IARPropertyDescriptor<IFrame> FrameRef => D<RefDescriptor<IFrame>>();
    }

    public interface IFrame : IFibexElement { }

    public class CanFrame : FibexElement, IFrame { }

    /// <summary>A PDU (I-PDU).</summary>
    public interface I_Pdu : IFibexElement { }

    public class ISignalIPdu : FibexElement, I_Pdu { }

    public interface IISignal : IFibexElement { }

    public class ISignal : FibexElement, IISignal { }

    public interface IISignalGroup : IFibexElement
    {
        IARListDescriptor<IISignal> ISignalRefs { get; }
    }

    public class ISignalGroup : FibexElement, IISignalGroup
    {
        public IARListDescriptor<IISignal> ISignalRefs => D<RefList<IISignal>>();
    }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.Fibex.Fibex4Multiplatform
{
    public interface IGateway : IFibexElement
    {
        IARPropertyDescriptor<IEcuInstance> EcuRef { get; }
    }

    public class Gateway : FibexElement, IGateway
    {
        public IARPropertyDescriptor<IEcuInstance> EcuRef => D<RefDescriptor<IEcuInstance>>();
    }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.NetworkManagement
{
    public interface INmConfig : IFibexElement
    {
        IListDescriptor<INmEcu> NmIfEcus { get; }
        IListDescriptor<INmCluster> NmClusters { get; }
    }

    public class NmConfig : FibexElement, INmConfig
    {
        public IListDescriptor<INmEcu> NmIfEcus => D<ChildList<INmEcu>>();
        public IListDescriptor<INmCluster> NmClusters => D<ChildList<INmCluster>>();
    }

    public interface INmEcu : IReferrable
    {
        IARPropertyDescriptor<IEcuInstance> EcuInstanceRef { get; }
    }

    public class NmEcu : ReferrableEntity, INmEcu
    {
        public IARPropertyDescriptor<IEcuInstance> EcuInstanceRef => D<RefDescriptor<IEcuInstance>>();
    }

    public interface INmCluster : IReferrable
    {
        IListDescriptor<INmNode> NmNodes { get; }
    }

    public class CanNmCluster : ReferrableEntity, INmCluster
    {
        public IListDescriptor<INmNode> NmNodes => D<ChildList<INmNode>>();
    }

    public interface INmNode : IReferrable
    {
        IARPropertyDescriptor<INmEcu> NmIfEcuRef { get; }
    }

    public class CanNmNode : ReferrableEntity, INmNode
    {
        public IARPropertyDescriptor<INmEcu> NmIfEcuRef => D<RefDescriptor<INmEcu>>();
    }
}
